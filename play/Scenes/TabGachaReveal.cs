using UnityEngine;
using UnityEngine.UI;

namespace Play
{
	public static partial class Scenes
	{
		/// <summary>
		/// tabgacha_reveal: the drafted wrestlers face down, a layout per count (layout&lt;n&gt; holds wrestler1..n,
		/// each a silhouette and a glow per tier), the agent, and the reveal of the chosen one (its tier's
		/// background, name, tier and alignment, full body, and the duplicate's stat gains).
		/// </summary>
		static void TabGachaReveal()
		{
			var go = new GameObject("Canvas(tabgacha_reveal)");
			go.AddComponent<Canvas>();
			var stinger = go.AddComponent<GachaStinger>();
			stinger.screenHelper = Helper(go, ScreenHelper.Action.Custom);
			stinger.screenHelper.screenTitle = "DRAFT";

			var selection = Child(go, "selection");
			stinger.selectionPanel = selection.AddComponent<RectTransform>();
			stinger.agentContainer = Child(selection, "agent").AddComponent<RectTransform>();
			stinger.agentAnimator = stinger.agentContainer.gameObject.AddComponent<Animator>();
			stinger.selectionLayouts = new RectTransform[5];
			var layouts = new GachaWrestler[5][];
			for (int n = 1; n <= 5; n++)
			{
				stinger.selectionLayouts[n - 1] = Child(selection, "layout" + n, false).AddComponent<RectTransform>();
				layouts[n - 1] = new GachaWrestler[n];
				for (int i = 0; i < n; i++)
					layouts[n - 1][i] = FaceDown(stinger.selectionLayouts[n - 1].gameObject, "wrestler" + (i + 1));
			}
			stinger.unrevealedWrestlersLayout1 = layouts[0];
			stinger.unrevealedWrestlersLayout2 = layouts[1];
			stinger.unrevealedWrestlersLayout3 = layouts[2];
			stinger.unrevealedWrestlersLayout4 = layouts[3];
			stinger.unrevealedWrestlersLayout5 = layouts[4];

			var reveal = Child(go, "reveal");
			stinger.revealPanel = reveal.AddComponent<RectTransform>();
			stinger.backgrounds = TierObjects(reveal, "tier");
			stinger.handsFront = new[] { Child(reveal, "handsFront") };
			stinger.handsBack = new[] { Child(reveal, "handsBack") };
			stinger.wrestlerInfo = WrestlerInfo(reveal);
			stinger.fullBodyWrestler = FullBody(reveal);
			stinger.duplicatedWrestlerPanel = Duplicate(reveal);
		}

		static GachaWrestler FaceDown(GameObject parent, string name)
		{
			var slot = Child(parent, name).AddComponent<GachaWrestler>();
			slot.animator = slot.gameObject.AddComponent<Animator>();
			slot.maleSilhouette = Child(slot.gameObject, "maleSilhouette");
			slot.femaleSilhouette = Child(slot.gameObject, "femaleSilhouette");
			slot.tierGlowsMale = TierObjects(slot.gameObject, "maleGlowTier");
			slot.tierGlowsFemale = TierObjects(slot.gameObject, "femaleGlowTier");
			return slot;
		}

		/// <summary>An object per tier (1 to 5), named &lt;name&gt;&lt;tier&gt;; the code shows the one of the wrestler's tier.</summary>
		static GameObject[] TierObjects(GameObject parent, string name)
		{
			var objects = new GameObject[5];
			for (int i = 0; i < objects.Length; i++)
				objects[i] = Child(parent, name + (i + 1), false);
			return objects;
		}

		/// <summary>A wrestler's name with its tier and alignment panel.</summary>
		static GachaStingerWrestlerInfo WrestlerInfo(GameObject parent)
		{
			var info = Child(parent, "wrestlerInfo").AddComponent<GachaStingerWrestlerInfo>();
			info.wrestlername = Child(info.gameObject, "name").AddComponent<Text>();
			info.tierAlignmentPanel = Child(info.gameObject, "tierAlignment").AddComponent<TierAlignmentPanel>();
			info.tierAlignmentPanel.alignmentIcons = Sprites(3);
			return info;
		}

		static FullBodyWrestler FullBody(GameObject parent)
		{
			var body = Child(parent, "fullBody").AddComponent<FullBodyWrestler>();
			body.fullBodyImage = Child(body.gameObject, "image").AddComponent<RectTransform>().gameObject.AddComponent<Image>();
			return body;
		}

		/// <summary>The duplicate's stat gains, hidden until the reveal shows them: a counting number per stat.</summary>
		static DuplicatedWrestler Duplicate(GameObject parent)
		{
			var dupe = Child(parent, "duplicate", false).AddComponent<DuplicatedWrestler>();
			dupe.power = StatCounter(dupe.gameObject, "power", "POWER ");
			dupe.health = StatCounter(dupe.gameObject, "health", "HEALTH ");
			dupe.attack = StatCounter(dupe.gameObject, "attack", "ATTACK ");
			dupe.range = StatCounter(dupe.gameObject, "range", "RANGE ");
			dupe.maxLevel = StatCounter(dupe.gameObject, "maxLevel", "MAX LEVEL ");
			return dupe;
		}

		static AnimatedCounter StatCounter(GameObject parent, string name, string prefix)
		{
			var counter = Child(parent, name).AddComponent<AnimatedCounter>();
			counter.counter = counter.gameObject.AddComponent<Text>();
			counter.prefix = prefix;
			return counter;
		}
	}
}
