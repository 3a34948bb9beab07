/*
 * Store button for a gold pack sold through an in-app purchase SKU. Its texts come from the SKU
 * and are then replaced by those of the first store item whose sku matches. That item also decides
 * the promotion and discount labels. The icon is chosen by row index, and a click passes the SKU
 * back to the callback.
 */
using UnityEngine;
using UnityEngine.UI;

public class BuyGoldButton : MonoBehaviour 
{
	public delegate void OnBuyGold (Brameren.IAP.SKU sku);
	public Text title;
	public Image icon;
	public Text description;
	public Text amount;
	public StoreLabel promotionLabel;
	public StoreLabel discountLabel;
	
	OnBuyGold onBuyGold;
	Brameren.IAP.SKU buySku;
    
    public void Setup (Brameren.IAP.SKU sku, int index, OnBuyGold callback)
	{
        onBuyGold = callback;
		buySku = sku;
		TextDef.Apply(title, sku.title);
		TextDef.Apply(description, sku.description);
		// A price of "0" shows BUY instead of a price.
		TextDef.Apply(amount, sku.price == "0" ? "BUY" : sku.price);

        StoreItemDef item = null;
        for (int i = 0; i < MetaGame.meta.storeItems.Count; i++)
        {
            // Linear search: the first matching item wins, and later duplicates are ignored.
            if (MetaGame.meta.storeItems[i].sku == sku.sku)
            {
                item = MetaGame.meta.storeItems[i];
                break;
            }
        }

        if (item != null)
        {
            TextDef.Apply(title, item.name);
            TextDef.Apply(description, item.description);
        }

        // Without a matching store item, both labels stay hidden.
        promotionLabel.gameObject.SetActive(false);
        if (item != null && item.promotionLabel != null)
        {
            promotionLabel.gameObject.SetActive(true);
            promotionLabel.Setup(TextDef.Get("store", item.promotionLabel.text), item.promotionLabel.background);
        }

        discountLabel.gameObject.SetActive(false);
        if (item != null && item.discountLabel != null)
        {
            discountLabel.gameObject.SetActive(true);
            string discText = string.Format(TextDef.Get("store", "discount"), item.discountLabel.text);
            discountLabel.Setup(discText, item.discountLabel.background);
        }

        // Row index 0 loads icon_gold_0 from a Resources folder.
        icon.sprite = Resources.Load<Sprite> (string.Format ("icon_gold_{0}", index));
	}

	public void OnClick ()
	{
		onBuyGold (buySku);
	}
}
