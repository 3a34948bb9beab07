/*
 * Shows the active wrestler's consumable icon and forwards presses to the listener. A pickup sets
 * a pending flag, and the next SetConsumable lights the activation effect only if that consumable
 * has a nonzero chairs or hearts chance; otherwise the flag is dropped.
 */
using UnityEngine;
using UnityEngine.UI;

public class TrayConsumable : MonoBehaviour
{
	public Image icon;
	public GameObject activationEffect;

	public delegate void PressedCallback(ConsumableDef def);
	public PressedCallback onPressed;

	private ConsumableDef consumable;
	private bool showActivationEffect = false;

	public void SetConsumable(ConsumableDef def)
	{
		consumable = def;
		// The effect is hidden first, so it reappears only when the pending flag qualifies.
		activationEffect.SetActive(false);
		icon.sprite = consumable.hudTraySprite;

		if(showActivationEffect && (consumable.chairsChance > 0 || consumable.heartsChance > 0))
		{
			ShowActivationEffect();
		}
		else
		{
			showActivationEffect = false;
		}
	}

	public void OnPickupAdded(Wrestler w)
	{
		showActivationEffect = true;
	}

	public void ShowActivationEffect()
	{
		activationEffect.SetActive(true);
		showActivationEffect = false;
	}

	
	public void OnPress()
	{
		if(onPressed != null)
		{
			onPressed(consumable);
		}
	}
	
	public void OnHold()
	{
		OnPress();
	}
}
