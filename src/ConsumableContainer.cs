/*
 * Displays a consumable's name, description and icon, skipping any of those fields left
 * unassigned. When pressed, it passes the same definition to onPressed.
 */
using UnityEngine;
using UnityEngine.UI;

public class ConsumableContainer : MonoBehaviour 
{
	public delegate void PressedCallback(ConsumableDef def);

	public Text consumableName;
	public Text description;
	public Image icon;

	private ConsumableDef def;
	/// <summary>
	/// Public so the owner can assign it; while it is null, presses do nothing.
	/// </summary>
	public PressedCallback onPressed;

	public void SetConsumable(ConsumableDef def)
	{
		this.def = def;
		if (consumableName != null)
		{
			consumableName.text = def.nameEN.ToUpper();
		}
		if (description != null)
		{
			description.text = def.GetDescription();
		}
		if (icon != null)
		{
			icon.sprite = def.sprite;
		}
	}

	public void OnPressed()
	{
		if (onPressed != null)
		{
			onPressed(def);
		}
	}
}
