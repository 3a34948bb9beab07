/*
 * Store button for a locker item. It fills price, currency, name and description from the store
 * item, loads the icon by key, and passes the item to the confirm callback on click.
 */
using UnityEngine;
using UnityEngine.UI;

public class BtnBuyLocker : MonoBehaviour 
{
	public delegate void Confirm (StoreItemDef def);
	public Image currencyIcon;
	public Text label;
	public Text price;
	public Text info;
	public Image skuIcon;

	public Sprite cash;
	public Sprite gold;

	Confirm confirm;
	StoreItemDef item;

	public void Setup (StoreItemDef sid, Confirm callback)
	{
		item = sid;
		confirm = callback;
		currencyIcon.sprite = sid.currency == "gold" ? gold : cash;
		TextDef.Apply (label, sid.name);
		TextDef.Apply (price, sid.cost.ToString ());
		TextDef.Apply (info, sid.description);

		// Loads a sprite named icon_locker_ plus the key from a Resources folder; if no such
		// sprite exists, the icon stays empty.
		skuIcon.sprite = Resources.Load<Sprite> (string.Format ("icon_locker_{0}", sid.key));

		confirm = callback;
	}

	public void OnClick ()
	{
		UIAudio.instance.buttonPress.Play ();
		if(confirm != null)
			confirm (item);
	}
}
