using UnityEngine;

public class ShowSecondAbilityDescription : MonoBehaviour {

	public TutorialHelper followupHelper;

	public void ShowAbility()
	{
		Wrestler wrestler = Match.instance.activeWrestler;
		// Picks another wrestler from the active wrestler's team and shows that wrestler's first
		// ability.
		Wrestler target = wrestler.team.AnyWrestler(true, w => w != wrestler);
		var ability = target.GetAbilities()[0];

		// Called on OneShotDismiss events.
		System.Action callback = delegate ()
		{
			// Show the follow-up tutorial once the tooltip is dismissed.
			TutorialScreen.Show(followupHelper);
		};

		// Subscribed before the tooltip is shown, so its dismissal is not missed.
		Match.instance.toolTips.onDismissOneShot += callback;
		Match.instance.toolTips.ShowToolTip(ability, target.def);
	}
}
