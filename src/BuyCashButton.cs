/*
 * Store button for a cash pack: shows the store item's texts and cost and picks its icon by row
 * index. Promotion and discount labels appear only when the item defines them, and a click hands
 * the item to the callback.
 */
using UnityEngine;
using UnityEngine.UI;

public class BuyCashButton : MonoBehaviour 
{
	public delegate void OnBuyCash (StoreItemDef def);
	public Text title;
	public Image icon;
	public Text description;
	public Text amount;
	public StoreLabel promotionLabel;
	public StoreLabel discountLabel;
	
	OnBuyCash onBuyCash;
	StoreItemDef storeItemDef;

	public void Setup (StoreItemDef def, int index, OnBuyCash callback)
	{
		onBuyCash = callback;
		storeItemDef = def;
		TextDef.Apply (title, def.name);
		TextDef.Apply (description, def.description);
		TextDef.Apply (amount, def.cost.ToString ());
		// Icons are looked up by position, so the row at index 0 uses icon_cash_0.
		icon.sprite = Resources.Load<Sprite> (string.Format ("icon_cash_{0}", index));

		// Hidden first, so a reused button does not keep a label from an earlier item.
		promotionLabel.gameObject.SetActive(false);
		if (def.promotionLabel != null)
		{
			promotionLabel.gameObject.SetActive(true);
			promotionLabel.Setup(TextDef.Get("store", def.promotionLabel.text), def.promotionLabel.background);
		}

		discountLabel.gameObject.SetActive(false);
		if (def.discountLabel != null)
		{
			discountLabel.gameObject.SetActive(true);
			string discText = string.Format(TextDef.Get("store", "discount"), def.discountLabel.text);
			discountLabel.Setup(discText, def.discountLabel.background);
		}
    }

    public void OnClick ()
	{
		// The callback must be set through Setup before any click.
		onBuyCash (storeItemDef);
	}
}
