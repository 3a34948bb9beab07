/*
 * Keeps the HUD tray in step with the match's active wrestler. On each change it swaps the
 * portrait and background, assigns ability slots, moves the charge listener, and shows the
 * consumable slot only when the wrestler's card has a consumable. Ability and consumable presses
 * either toggle the countdown attack or show a tooltip. Awake makes every subscription, so it must
 * run before the match raises these events.
 */
using UnityEngine;
using UnityEngine.UI;

public class Tray : MonoBehaviour
{
	public Match match;
	public TrayAbility[] trayAbilities;
	public TrayConsumable trayConsumable;
	public ToolTips toolTips;

	public Image currentWrestlerBackground;
	public Image currentWrestlerMug;
	public Text currentRoundText;
	public Sprite bgEnemySprite;
	public Sprite bgPlayerSprite;

	public AudioSequence countdownActivated;
	public AudioSequence countdownDeactivated;

	private TrayAbility countdownTrayAbility = null;
	
	void Awake()
	{	
		for (int i = 0; i < trayAbilities.Length; i++)
		{
			trayAbilities[i].onPressed += OnAbilityPressed;
		}
		
		trayConsumable.onPressed += OnConsumablePressed;
		
		match.onPickupsAddedForWrestlerTurn += trayConsumable.OnPickupAdded;

		match.onActiveWrestlerChanged += (Wrestler newW, Wrestler oldW) =>
		{
			// The charge listener moves off the previous wrestler so that only the active one's
			// charge refreshes the tray.
			if (oldW)
			{
				oldW.chargeChanged -= ChargeChanged;
			}

			currentWrestlerMug.gameObject.SetActive(true);
			currentWrestlerMug.sprite = newW.def.GetSprite(WrestlerSpriteType.Puck);
			currentWrestlerBackground.sprite = newW.isAI || newW.isRemote ? bgEnemySprite : bgPlayerSprite;

			// Reset on every change; if no ability is a countdown one it stays null, and
			// OnCountdownPressed needs it set.
			countdownTrayAbility = null;

			// update abilities
			AbilityDef[] abilities = newW.GetAbilities();
			// Slots beyond the ability count are hidden: with three slots and two abilities, slot
			// 2 is turned off. If several abilities are countdown ones, the last one found is
			// kept.
			for (int i = 0; i < trayAbilities.Length; i++)
			{
				if (i < abilities.Length)
				{
					trayAbilities[i].gameObject.SetActive(true);
					AbilityDef ability = abilities[i];
					trayAbilities[i].ability = ability;

					// find the countdown ability
					if (ability.abilityPrefab.IsCountdownAbility())
					{
						countdownTrayAbility = trayAbilities[i];
					}
				}
				else
				{
					trayAbilities[i].gameObject.SetActive(false);
				}
			}

			if (newW.hasCountdownAttack)
			{
				newW.chargeChanged += ChargeChanged;
			}

			SetCountdown();

			// disable the consumable option if there is no cookie
			trayConsumable.gameObject.SetActive(newW.card != null && newW.card.consumable != null);

			// hide tooltips on wrestler change
			toolTips.gameObject.SetActive(false);

			// updated the cookie
    		if (newW.card != null && newW.card.consumable != null)
    		{
    			trayConsumable.SetConsumable(newW.card.consumable);
    		}
		};

		match.onSetupComplete += () =>
		{
			// roundNumber is zero-based, so index 0 in a three-round bout shows "1/3".
			currentRoundText.text = string.Format("{0}/{1}",
			    SingletonComponent<BoutProgress>.instance.roundNumber + 1,
				SingletonComponent<BoutProgress>.instance.boutDef.rounds.Count
			);
		};
	}
	
	private void ChargeChanged(int value)
	{
		SetCountdown();
	}

	private void SetCountdown()
	{
		Wrestler activeWrestler = match.activeWrestler;
		AbilityDef[] abilities = activeWrestler.GetAbilities();
		// The loop runs over abilities rather than slots, so abilities must not outnumber
		// trayAbilities, and hidden slots keep their previous state.
		for (int i = 0; i < abilities.Length; i++)
		{
			trayAbilities[i].SetCountdown(match.activeWrestler);
		}
	}

	public void OnConsumablePressed(ConsumableDef def)
	{
		Wrestler w = match.activeWrestler;
		if (w && !w.flung)
		{
			toolTips.ShowToolTip(def, w.card != null ? w.card.def : null);
		}
	}

	public void OnAbilityPressed(AbilityDef def, bool isAbilityActivation)
	{
		Wrestler w = match.activeWrestler;
		// The countdown toggles only for an active, unflung wrestler with a countdown attack that
		// need not skip its go, and only on an activation press; OnHold passes false and so always
		// falls through to the tooltip.
		if (w && w.isActive && w.hasCountdownAttack && !w.flung && !w.MustSkipGo() && isAbilityActivation)
		{
			OnCountdownPressed();
		}
		else if (w && !w.flung)
		{
			toolTips.ShowToolTip(def, w.def);
		}
	}

	public void OnCountdownPressed()
	{
		Wrestler w = match.activeWrestler;

		w.TogglePlayerCountdown(false);

		if (w.usingCountdown)
		{
			if(countdownActivated)
				countdownActivated.Play(w);
		}
		else
		{
			if(countdownDeactivated)
				countdownDeactivated.Play(w);
		}

		// The countdown slot's selected animation stays on only while the countdown is not in use.
		countdownTrayAbility.EnableAnimation(!w.usingCountdown);
	}
}
