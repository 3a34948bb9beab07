/*
 * Confirmation dialog for applying a consumable to a wrestler: it formats the question from both
 * names, passes it with the two callbacks to the base confirmation setup, then shows the wrestler
 * and the consumable icon.
 */
using UnityEngine;
using UnityEngine.UI;

public class ConfirmConsumableDialog : TabStoreConfirmation
{
	public WrestlerContainer wrestlerContainer;
	public Image consumableIcon;
	/// <summary>
	/// Placeholder {0} takes the wrestler's name and {1} the consumable's name.
	/// </summary>
	public string description = "Do you want to boost <color=#0000FF>{0}</color> with <color=#0000FF>{1}</color>? ";

	public void SetupConfirmation(ConsumableDef def, WrestlerCard w, Callback accept, Callback cancel){
		string d = string.Format(description, w.def.nameEn, def.nameEN);
		SetupConfirmation(null, d, null, accept, cancel);
		wrestlerContainer.SetWrestler(w, false);
		consumableIcon.sprite = def.sprite;
	}
}
