/*
 * Serves as a purchase confirmation panel. SetupConfirmation fills whichever icon, info and price
 * elements are assigned, re-enables the buttons and stores the confirm and cancel callbacks that
 * OnConfirm and OnCancel later invoke. Show and Hide toggle the panel's GameObject.
 */
using UnityEngine;
using UnityEngine.UI;

public class TabStoreConfirmation : MonoBehaviour {
	public Image icon;
	public Text currencyText;
	public Text purchasePrice;
	public Button[] buttons;

	public delegate void Callback();
	private Callback confirmCallback, cancelCallback;

	public void Show() {
		gameObject.SetActive (true);
	}

	public void Hide() {
		gameObject.SetActive (false);
	}

	public void SetupConfirmation(Sprite sprite, string info, string price, Callback confirm, Callback cancel) {
		// Re-enabling on every setup means an earlier EnableButtons(false) does not carry over
		// into the next confirmation.
		EnableButtons (true);

		if(icon != null && sprite != null) {
			icon.sprite = sprite;
			icon.SetNativeSize();
		}
		
		if (currencyText != null) {
			currencyText.text = info;
		}
		
		if (purchasePrice != null) {
			purchasePrice.text = price;
		}
		
		// Each setup replaces both callbacks; passing null makes the matching handler do nothing.
		confirmCallback = confirm;
		cancelCallback = cancel;
	}
	
	public void OnConfirm() {
		if (confirmCallback != null) {
			confirmCallback();
		}
	}
	
	public void OnCancel() {
		if (cancelCallback != null) {
			cancelCallback();
		}
	}

    public void EnableButtons(bool enable)
    {
        if (buttons == null) return;

        for (int i = 0, max = buttons.Length; i < max; i++)
        {
            buttons[i].interactable = enable;
        }
    }
}
