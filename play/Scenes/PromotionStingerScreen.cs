using UnityEngine;

namespace Play
{
	public static partial class Scenes
	{
		/// <summary>
		/// tabpromotionstinger (screen): the promotion reveal, the old wrestler turning into the new one,
		/// its name, tier and alignment; the duplicates panel and the new ability start hidden.
		/// </summary>
		static void PromotionStingerScreen()
		{
			var go = new GameObject("Canvas(tabpromotionstinger)");
			var helper = Helper(go, ScreenHelper.Action.Custom);
			var stinger = go.AddComponent<PromotionStinger>();
			stinger.screenHelper = helper;
			stinger.canvas = go.AddComponent<Canvas>();
			stinger.wrestlerInfo = Child(go, "wrestlerInfo").AddComponent<GachaStingerWrestlerInfo>();
			stinger.wrestlerInfo.tierAlignmentPanel = TierPanel(stinger.wrestlerInfo.gameObject);
			stinger.duplicatedWrestlerPanel = Hidden<DuplicatedWrestler>(go, "duplicatedWrestlerPanel");
			stinger.abilityContainer = Hidden<AbilityContainer>(go, "abilityContainer");
		}
	}
}
