/*
 * Button for one currency pack that shows the texts and icon the caller supplies, and returns its
 * pack index to the confirm callback when clicked.
 */
using UnityEngine;
using UnityEngine.UI;

class BtnBuyCurrency : MonoBehaviour 
{
	public delegate void Confirm(int index);

	public Image currencyIcon;
	public Text label;
	public Text price;
	public Text info;
	public Button button;
		
	Confirm confirm;
	int index;

	public void SetUpButton (Sprite icon, string lab, string pri, string inf, int idx, Confirm callback)
	{
		currencyIcon.sprite = icon;
		TextDef.Apply (label, lab);
		TextDef.Apply (price, pri);
		TextDef.Apply (info, inf);
		confirm = callback;
		// The index is only handed back; this class does not read it.
		index = idx;
	}

	public void OnClick ()
	{
		UIAudio.instance.buttonPress.Play ();
		if(confirm != null)
			confirm (index);
	}
}
