/*
 * Shows its popup after 5 seconds of real time once enabled, and again 15 seconds after each
 * dismissal.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

internal class ConnectionError : MonoBehaviour {

	public Text status;
	public GameObject popup;

	private void OnEnable () {
		popup.SetActive(false);
		StartCoroutine(ShowPopup(5f));
	}

	IEnumerator ShowPopup(float t){
		// Real time keeps the wait running even when the time scale is zero; the loop yields once
		// per frame until t seconds have passed.
		float time = Time.realtimeSinceStartup;
		while(Time.realtimeSinceStartup - time < t){
			yield return false;
		}
		popup.SetActive(true);
	}

	public void OnPopupDismissed(){
		popup.SetActive(false);
		StartCoroutine(ShowPopup(15f));
	}
}
