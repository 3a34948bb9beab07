using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One ability slot in the tray; reports presses with whether the press should activate the
/// countdown.
/// </summary>
public class TrayAbility : MonoBehaviour
{
	public Button button;
	public AbilityDef ability {
		get {
			return _ability;
		}
		set {
			_ability = value;
			// Setting the ability also resets the slot's countdown visuals, so it must not be set
			// to null.
			abilityImage.sprite = _ability.GetSprite (true); 

			// invisible countdown slot if not using countdown attack on slot.
			bool isCountdown = ability.abilityPrefab.IsCountdownAbility ();
			countdownRoot.SetActive (isCountdown);

			if (!isCountdown) {
				isAbilityActivation = false;
			}
		}
	}

	public Image abilityImage;
	public Image flasher;
	public Image selectedFrame;
	public Animation selectedAnimation;
	public Text countdownText;
	public GameObject countdownRoot;

	public delegate void PressedCallback(AbilityDef def, bool isAbilityActivation);
	public PressedCallback onPressed;

	private bool isAbilityActivation = false;
	private AbilityDef _ability;
	
	void Awake()
	{
		EnableAnimation(false);
	}

	public void EnableAnimation(bool active)
	{
		flasher.gameObject.SetActive(active);
		selectedFrame.gameObject.SetActive(active);

		if (!active)
		{
			// Rewinding and sampling puts the frame back to its first pose before the animation
			// stops.
			selectedAnimation.Rewind();
			selectedAnimation.Sample();
		}

		selectedAnimation.enabled = active;
	}

	public void SetCountdown(Wrestler activeWrestler)
	{
        isAbilityActivation = false;

		if (!_ability.abilityPrefab.IsCountdownAbility())
		{
			EnableAnimation(false);
			countdownRoot.SetActive(false);
		}
		// ready to roll!
		else if (activeWrestler.charge <= 0 && !(activeWrestler.isAI || activeWrestler.isRemote) && !activeWrestler.flung)
		{
			isAbilityActivation = true;
			countdownRoot.SetActive(false);
			EnableAnimation(true);
		}
		else
		{
			countdownRoot.SetActive(true);
			countdownText.text = activeWrestler.charge.ToString();
			EnableAnimation(false);
		}
	}
	
	public void OnPress()
	{
		if (onPressed != null)
		{
			onPressed(ability, isAbilityActivation);
		}
	}
	
	// if we want change this to be a hold we don't want to show the countdown ability activation through hold, just the tooltip
	public void OnHold()
	{
		if (onPressed != null)
		{
			onPressed(ability, false);
		}
	}
	
	
	void LateUpdate()
	{
		// hack since the rotating continually rebatches inside a canvas
		// this 'force' mesh modification is fine to keep it sorted
		Color c = selectedFrame.color;
		// Changing the colour and setting it back marks the graphic dirty so the canvas rebuilds
		// it every frame.
		selectedFrame.color = Color.black;
		selectedFrame.color = c;

		c = flasher.color;
		flasher.color = Color.black;
		flasher.color = c;
	}
}
