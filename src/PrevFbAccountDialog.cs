/*
 * Opens the PrevFbAccountFound dialog through the screen manager and stores the caller's callback
 * on its component. Closing it, including with the back key, hides the dialog and reports false,
 * while the switch button reports true. It holds the shared back-disable counter while enabled.
 */
using UnityEngine;

class PrevFbAccountDialog : MonoBehaviour
{
	public delegate void OnCloseCallback(bool switchAccounts);

	OnCloseCallback onClose;

	void OnEnable()
	{
		ScreenHelper.disableBackCount++;
	}
	void OnDisable()
	{
		ScreenHelper.disableBackCount--;
	}

	void Update()
	{
		if (Input.GetKeyUp(KeyCode.Escape))
			OnClose();
	}

	public static void Show(OnCloseCallback callback=null)
	{
		var dialog = ScreenManager.instance.ShowDialog("PrevFbAccountFound");
		var d = dialog.GetComponent<PrevFbAccountDialog>();
		d.onClose = callback;
	}

	public void OnClose()
	{
		ScreenManager.instance.HideDialog("PrevFbAccountFound");
		if (onClose != null) onClose(false);
	}

	public void OnSwitch()
	{
		ScreenManager.instance.HideDialog("PrevFbAccountFound");
		if (onClose != null) onClose(true);
	}
}
