/*
 * Shows a wrestler's abilities and reveals the more-to-unlock panel while tier is below maxTier,
 * refreshing on SetWrestler when active or else on OnEnable.
 */
using UnityEngine;

public class InfoCardTabAbilities : InfoCardTab
{
	public AbilityContainer[] abilityContainers;

	public RectTransform moreToUnlockContainer;

	public override void SetWrestler(WrestlerCard w)
	{
		base.SetWrestler(w);
		if (base.gameObject.activeSelf)
		{
			UpdateUI(currentWrestler);
		}
	}

	private void OnEnable()
	{
		if (currentWrestler != null)
		{
			UpdateUI(currentWrestler);
		}
	}

	private void UpdateUI(WrestlerCard w)
	{
		AbilityContainer.SetAbilities(abilityContainers, w.def, false, null);
		moreToUnlockContainer.gameObject.SetActive(w.def.tier < w.def.maxTier);
	}
}
