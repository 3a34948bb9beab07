using UnityEngine;

namespace Play
{
	public static partial class Scenes
	{
		/// <summary>
		/// tabwrestler_reveal: the wrestler a sponsor gift gave (its tier's background, name, tier and
		/// alignment, full body, the duplicate's stat gains) and "tap to continue" once the reveal has run.
		/// </summary>
		static void TabWrestlerReveal()
		{
			var go = new GameObject("Canvas(tabwrestler_reveal)");
			go.AddComponent<Canvas>();
			Helper(go, ScreenHelper.Action.Back).screenTitle = "SPONSOR GIFT";
			var reveal = go.AddComponent<WrestlerReveal>();
			var panel = Child(go, "reveal");
			reveal.revealPanel = panel.AddComponent<RectTransform>();
			reveal.backgrounds = TierObjects(panel, "tier");
			reveal.handsFront = new[] { Child(panel, "handsFront") };
			reveal.handsBack = new[] { Child(panel, "handsBack") };
			reveal.wrestlerInfo = WrestlerInfo(panel);
			reveal.fullBodyWrestler = FullBody(panel);
			reveal.duplicatedWrestlerPanel = Duplicate(panel);
			reveal.tapToContinue = Child(go, "tapToContinue", false);
			Child(reveal.tapToContinue, "text").AddComponent<UnityEngine.UI.Text>().text = "TAP TO CONTINUE";
		}
	}
}
