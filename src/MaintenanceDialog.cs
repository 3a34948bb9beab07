/*
 * Maintenance notice that quits the application on Escape. It shows a popup after 30 seconds, then
 * again 15 seconds after each dismissal, and blocks back navigation through the shared counter
 * while enabled.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

class MaintenanceDialog : MonoBehaviour {

    public Text status;
    public GameObject popup;

    void OnEnable() {
        popup.SetActive(false);
        StartCoroutine(ShowPopup(30f));
        ++ScreenHelper.disableBackCount;
    }

    void OnDisable() {
        --ScreenHelper.disableBackCount;
    }

    void Update() {
        if (Input.GetKeyUp(KeyCode.Escape)) {
            Debug.Log("MaintenanceDialog: quitting...");
            Application.Quit();
        }
    }

    /// <summary>
    /// Measures real time since startup, so the wait ignores time scale; it checks once per frame.
    /// </summary>
    IEnumerator ShowPopup(float t) {
        float time = Time.realtimeSinceStartup;
        while (Time.realtimeSinceStartup - time < t) {
            yield return false;
        }
        popup.SetActive(true);
    }

    public void OnPopupDismissed() {
        popup.SetActive(false);
        StartCoroutine(ShowPopup(15f));
    }
}
