/*
 * Blocks the back action while shown, opens the upgrade page when the popup is dismissed, and
 * quits the app on Escape.
 */
using UnityEngine;

class ForceUpgradeDialog : MonoBehaviour
{
	void OnEnable()
	{
		ScreenHelper.disableBackCount++;
	}

	void OnDisable()
	{
		ScreenHelper.disableBackCount--;
	}

	public void OnPopupDismissed()
	{
		Application.OpenURL("http://upgrade.example/app");
	}

	void Update()
	{
		if (Input.GetKeyUp(KeyCode.Escape))
		{
			Debug.Log("ForceUpgradeDialog: quitting...");
			Application.Quit();
		}
	}
}
