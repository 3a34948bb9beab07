/*
 * Store button for a consumable pack. It fills the icon, the name with amount, the price, currency
 * and description from the store item. Promotion and discount labels appear only when defined, and
 * a click passes the item to the confirm callback.
 */
using UnityEngine;
using UnityEngine.UI;

class BtnBuyConsumable : MonoBehaviour 
{
	public delegate void Confirm (StoreItemDef def);
	public Image icon;
	public Text label;
	public Image currencyIcon;
	public Text price;
	public Text info;
	
	public Sprite cash;
	public Sprite gold;

	public StoreLabel promotionLabel;
	public StoreLabel discountLabel;

	Confirm confirm;
	StoreItemDef item;
	
	public void Setup (StoreItemDef sid, Confirm callback)
	{
		item = sid;
		confirm = callback;

		// The item key must name an entry in the consumable table; the icon comes from that entry,
		// not from the store item.
		ConsumableDef cdef = MetaGame.meta.consumables [item.key];
		icon.sprite = cdef.sprite;
		// An amount of 3 adds " x3" after the upper-cased name.
		TextDef.Apply (label, item.name.ToUpper() + string.Format (" x{0}", item.amount));
		// Only the currency "gold" shows the gold sprite; any other value shows cash.
		currencyIcon.sprite = item.currency == "gold" ? gold : cash;
		TextDef.Apply (price, item.cost.ToString ());
		TextDef.Apply (info, item.description);

		promotionLabel.gameObject.SetActive(false);
		if (item.promotionLabel != null)
		{
			promotionLabel.gameObject.SetActive(true);
			promotionLabel.Setup(TextDef.Get("store", item.promotionLabel.text), item.promotionLabel.background);
		}

		discountLabel.gameObject.SetActive(false);
		if (item.discountLabel != null)
		{
			discountLabel.gameObject.SetActive(true);
			// The localized "discount" string is a format whose placeholder takes the label text.
			string discText = string.Format(TextDef.Get("store", "discount"), item.discountLabel.text);
			discountLabel.Setup(discText, item.discountLabel.background);
		}
	}

	public void OnClick ()
	{
		UIAudio.instance.buttonPress.Play ();
		if (confirm != null)
			confirm (item);
	}
}
