/*
 * Offers a free or paid comeback during a match. OnEnable shows the cost, the currency and the
 * free-continue state from the meta and player data. OnAccept requests a comeback through
 * MakeAComeback when a free continue is left or the player can afford it. Success resumes the
 * match through Match.instance; failure or Escape dismisses the continue.
 */
using UnityEngine;
using UnityEngine.UI;

public class ContinueGameDialog : MonoBehaviour 
{
	public AudioSequence storeButtonAudio;
	public InsufficientFunds insufficientFunds;
	public PopupDialog errorPopup;
	public GameObject playerHeader;
	public GameObject inProgress;
	public Image		currencyIcon;
	public Text			cost;
	public Sprite		gold;
	public Sprite		cash;
	public Text messageText;
	public GameObject free;
	public Button giveUpButton;
	public Text giveUpText;

	void Update() {
		// Escape is ignored while any popup holding the back-disable counter, such as the purchase
		// confirmation or the currency store, is open.
		if (ScreenHelper.disableBackCount == 0 && Input.GetKeyUp(KeyCode.Escape)) {
			gameObject.SetActive(false);
			OnDismiss();
		}
	}

	void OnEnable() {
		bool cash = MetaGame.meta.comebackCurrency == "cash";
		currencyIcon.sprite = cash ? this.cash : this.gold;
		TextDef.Apply( cost, MetaGame.meta.comebackCost.ToString() );
		playerHeader.SetActive(true);
		if (free != null)
		{
			// With free continues left, the free marker shows, the cost, icon and message hide,
			// and give-up is disabled and greyed; with none left, the reverse applies.
			free.SetActive(MetaGame.player.freeContinues > 0);
		}
		if (giveUpButton != null)
		{
			giveUpButton.interactable = MetaGame.player.freeContinues == 0;
			giveUpText.color = MetaGame.player.freeContinues == 0 ? Color.white : Color.grey;
		}
		if (messageText != null)
		{
			messageText.gameObject.SetActive(MetaGame.player.freeContinues == 0);
		}
		currencyIcon.gameObject.SetActive(MetaGame.player.freeContinues == 0);
		cost.gameObject.SetActive(MetaGame.player.freeContinues == 0);
	}

	public void OnAccept() {
		bool cash = MetaGame.meta.comebackCurrency == "cash";
		// The currency check receives the negated cash flag and runs only when no free continue is
		// left.
		if (MetaGame.player.freeContinues > 0 || MetaGame.player.HasSufficientCurrency(MetaGame.meta.comebackCost, !cash)) {
			inProgress.SetActive(true);
			// The in-progress object covers the wait and is hidden again whatever the result.
			MetaGame.meta.MakeAComeback(delegate(bool success) {
				inProgress.SetActive(false);
				if (success) {
					OnCombackSuccess();
					return;
				}
				// A failed comeback ends as a dismissal once the error popup is closed.
				errorPopup.Show("Error", "Error making a comeback.", delegate {
					errorPopup.Hide();
					OnDismiss();
				});
			});
		} else {
			// Both insufficient-funds outcomes reactivate this dialog and rerun OnEnable, so the
			// cost and free-continue display are refreshed.
			insufficientFunds.Show(cash, delegate {
				gameObject.SetActive(true);
				OnEnable();
			}, delegate {
				gameObject.SetActive(true);
				OnEnable();
			});
		}
	}

	public void OnCombackSuccess() {
		playerHeader.SetActive(false);
		gameObject.SetActive(false);
		Match.instance.OnContinue();
	}

	public void OnDismiss() {
		playerHeader.SetActive(false);
		Match.instance.OnDismissContinue();
	}
}
