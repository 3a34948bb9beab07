/*
 * One row in a consumable list. Setup fills the icon, name, description and owned count and
 * decides whether the use button works. Later the row either reports a use press through the
 * stored delegate or sends the player to the consumable store tab.
 */
using UnityEngine;
using UnityEngine.UI;

internal class ConsumableBtn : MonoBehaviour
{
	public delegate void OnSelectConsumable( ConsumableDef def, bool isTutorial );

	public Image icon;
	public Text displayName;
	public Text description;
    public Text have;
	public Sprite normalButtonBackground;
	public Sprite disabledButtonBackground;
	public Button useButton;
	public Text useBtnText;
	public GameObject buyMore;

	private bool _isTutorial = false;

	private ConsumableDef cDef;
	private OnSelectConsumable onSelect;

	public void Setup(ConsumableDef cd, int haveAmount, bool canBuyMore, bool isTutorial, OnSelectConsumable osc)	{
		cDef = cd;
		onSelect = osc;
		_isTutorial = isTutorial;

		icon.sprite = cDef.sprite;
		TextDef.Apply(displayName, cDef.nameEN.ToUpper() );
		TextDef.Apply (description, cDef.GetDescription( ));

		// In tutorial mode the button reads FREE, keeps its current interactable state, and the
		// buy-more link is left untouched.
		if( _isTutorial ) {
			useBtnText.text = "FREE";
			TextDef.Apply( have, string.Format("{0}", haveAmount) );
		}
		else {
			// A zero count is shown in grey and disables the use button; a positive count does not
			// re-enable it here.
			TextDef.Apply( have, string.Format( haveAmount > 0 ? "{0}" : "<color=#BFBFBF>{0}</color>", haveAmount) );
			buyMore.SetActive( canBuyMore );
			if( haveAmount == 0) {
				useButton.image.sprite = disabledButtonBackground;
				useButton.interactable = false;
			}
		}

		// Runs last so that the sprite and label colour follow the interactable state set above.
		UpdateUseButton( );
	}

	public bool isTutorial {
		get { return _isTutorial; }
	}

	public void BuyMore() {
		UIAudio.instance.buttonPress.Play( null, null );
		// The consumable id is written to the static store key before the buy-consumables tab
		// opens.
		TabStoreBuyConsumables.skuKey = cDef.id;
		ScreenManager.instance.ShowTab( "store_buyconsumables", null, false, true );
	}


	public void OnSelect() {
		UIAudio.instance.buttonPress.Play( null, null );
		// Invoked without a null check, so Setup must have run first.
		onSelect( cDef, _isTutorial );
	}

	private void UpdateUseButton() {
		useButton.image.sprite = (useButton.interactable) ? normalButtonBackground : disabledButtonBackground;
		useBtnText.color = (useButton.interactable) ? Color.white : useButton.colors.disabledColor;
	}
}
