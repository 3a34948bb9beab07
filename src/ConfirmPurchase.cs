/*
 * Purchase confirmation popup. Show fills the title, currency icon, amount and info text, stores
 * the accept and cancel callbacks and activates the object. Accept, cancel or Escape deactivate it
 * before running the matching callback, and while active it raises the shared back-disable
 * counter.
 */
using UnityEngine;
using UnityEngine.UI;

public class ConfirmPurchase : MonoBehaviour 
{
	public delegate void Callback();

	public Text title;
	public Image currencyIcon;
	public Text currencyAmount;
	public Sprite cash;
	public Sprite gold;
	public Text info;
	public WrestlerCard wrestlerCard;

	private bool isCash;
	private Callback acceptCallback;
	private Callback cancelCallback;

	/// <summary>
	/// The counter, lowered again in OnDisable, lets screens such as the continue dialog ignore
	/// Escape while this popup is open.
	/// </summary>
	private void OnEnable() {
		ScreenHelper.disableBackCount++;
	}

	private void OnDisable() {
		ScreenHelper.disableBackCount--;
	}

	private void Update() {
		if( Input.GetKeyUp( KeyCode.Escape ) && !TutorialScreen.TutorialBlockingBackButton() ) {
			OnCancel();
		}
	}

	public void Show(bool c, int amount, string itemTitle, string purchaseInfo, Callback accept, Callback cancel = null) {
		isCash = c;
		TextDef.Apply( title, itemTitle );
		currencyIcon.sprite = isCash ? cash : gold;
		TextDef.Apply( currencyAmount, amount.ToString( ) );
		info.gameObject.SetActive( true );
		TextDef.Apply( info, purchaseInfo );
		acceptCallback = accept;
		cancelCallback = cancel;
		gameObject.SetActive(true);
	}

	public void Hide() {
		gameObject.SetActive(false);
	}

	public void OnAccept() {
		// Deactivating before the callback lets that callback call Show again and reopen the popup
		// with new values.
		gameObject.SetActive(false);
		if (acceptCallback != null) {
			acceptCallback();
		}
	}

	public void OnCancel() {
		gameObject.SetActive(false);
		if (cancelCallback != null) {
			cancelCallback();
		}
	}
}
