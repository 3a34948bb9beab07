/*
 * Reusable modal dialog with either a two-button layout (accept and deny) or a one-button layout
 * (continue), chosen by which Show overload is called. Show stores the callbacks, and the button
 * handlers or the back key call them later; Hide never calls them. While enabled it raises the
 * shared back-disable counter, so other screens can ignore the back key.
 */
using UnityEngine;
using UnityEngine.UI;

public class PopupDialog : MonoBehaviour
{
	public delegate void Callback();

	public Text titleText;
	public Text message;
	public Button[] buttons;

	public GameObject buttonGroup1;
	public GameObject buttonGroup2;

	public Image optionalBackground;

	Callback acceptCallback;
	Callback denyCallback;

	void OnEnable()
	{
		// Paired with the decrement in OnDisable, so the shared counter stays balanced however
		// many dialogs are open at once.
		ScreenHelper.disableBackCount++;
	}
	void OnDisable()
	{
		ScreenHelper.disableBackCount--;
	}

	void Update()
	{
		// the "escape key" is the "back button" on android
		if (Input.GetKeyUp(KeyCode.Escape) && !TutorialScreen.TutorialBlockingBackButton())
		{
			gameObject.SetActive(false);
			// A one-button dialog has no deny callback, so the back key counts as pressing
			// continue.
			if (denyCallback != null) OnDeny();
			else OnAccept();
		}
	}

	public void Show(string title, string m, Callback onAccept, Callback onDeny)
	{
		EnableButtons(true);
		
		if (titleText != null)
			TextDef.Apply(titleText, title);

		// An empty message leaves the previous text in place.
		if (!string.IsNullOrEmpty(m) && message != null)
			TextDef.Apply(message, m);

		gameObject.SetActive(true);
		acceptCallback = onAccept;
		denyCallback = onDeny;

		if (buttonGroup1 != null)
			buttonGroup1.SetActive(false);

		if (buttonGroup2 != null)
			buttonGroup2.SetActive(true);
		
		if (optionalBackground != null)
			optionalBackground.gameObject.SetActive(true);
	}
	public void Show(string title, string m, Callback onContinue)
	{
		gameObject.SetActive(true);
		
		if (titleText != null)
			TextDef.Apply(titleText, title);
		
		if (m != null)
			TextDef.Apply(message, m);
		
		gameObject.SetActive(true);
		acceptCallback = onContinue;
		// Cleared so that a deny callback left by an earlier two-button Show is not run by the
		// back key.
		denyCallback = null;
		
		if (buttonGroup1 != null)
			buttonGroup1.SetActive(true);
		
		if (buttonGroup2 != null)
			buttonGroup2.SetActive(false);
		
		if (optionalBackground != null)
			optionalBackground.gameObject.SetActive(true);
	}

	public void Hide()
	{
		gameObject.SetActive(false);

		if (optionalBackground != null)
			optionalBackground.gameObject.SetActive(false);
	}

	public void OnRightButton()
	{
		OnAccept();
	}
	public void OnLeftButton()
	{
		OnDeny();
	}

	public void OnAccept()
	{
		if (acceptCallback != null)
			acceptCallback();
	}
	public void OnDeny()
	{
		if (denyCallback != null)
			denyCallback();
	}

	public void EnableButtons(bool enable)
	{
		if (buttons == null) return;
		for (int i=0; i < buttons.Length; i++)
		{
			buttons[i].interactable = enable;
		}
	}
}
