/*
 * Builds the end-of-round canvas around an EorSequence and fills its fields directly: result and
 * match texts, cash and gold counters, a rank XP panel, three per-slot wrestler panels and three
 * dialogs. Counter, XPPanel and EorDialog build the repeated pieces; each creates a named child,
 * adds the component, wires its texts and returns it. The dialogs and each MVP badge are created
 * with Child's false argument, the form these scenes use for hidden parts. A tap area forwards
 * clicks to the sequence's OnTap.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Play
{
	public static partial class Scenes
	{
		/// <summary>
		/// tabeor: the end-of-round screen (a screen, so its canvas is "Canvas(tabeor)"): EorSequence with its
		/// counters (cash, gold), the player's rank panel, a panel per squad slot (fans, XP, level) and the
		/// rank-up, level-up and belt dialogs, hidden until the sequence shows them.
		/// </summary>
		static void TabEor()
		{
			var go = new GameObject("Canvas(tabeor)");
			go.AddComponent<Canvas>();
			var eor = go.AddComponent<EorSequence>();
			eor.screenHelper = go.AddComponent<ScreenHelper>();
			eor.screenHelper.backButtonAction = ScreenHelper.Action.Custom;
			eor.resultHeader = Child(go, "Result").AddComponent<Text>();
			eor.matchName = Child(go, "MatchName").AddComponent<Text>();
			eor.cash = Counter(go, "Cash", "CASH +");
			eor.gold = Counter(go, "Gold", "GOLD +");
			eor.rankPanel = XPPanel(go, "Rank");
			// The array length and the loop bound are both 3, and slot i is named Wrestler(i+1),
			// so index 0 is Wrestler1 and index 2 is Wrestler3.
			eor.eorWrestlers = new EorWrestler[3];
			for (int i = 0; i < 3; i++)
			{
				var w = Child(go, "Wrestler" + (i + 1));
				var panel = eor.eorWrestlers[i] = w.AddComponent<EorWrestler>();
				panel.fans = Counter(w, "Fans", "FANS +");
				panel.xpPanel = XPPanel(w, "XP");
				panel.mvp = Child(w, "MVP", false).AddComponent<Image>();
				// The MVP label text is set here in code, on a child of the hidden badge image.
				Child(panel.mvp.gameObject, "MVPText").AddComponent<Text>().text = "MVP";
				panel.wrestlerContainer = Child(w, "Wrestler").AddComponent<WrestlerContainer>();
			}
			eor.rankupDialog = EorDialog<RankUpDialog>(go, "RankUpDialog");
			eor.rankupDialog.rankValue = Child(eor.rankupDialog.gameObject, "Rank").AddComponent<Text>();
			eor.rankupDialog.rewardValue = Child(eor.rankupDialog.gameObject, "Reward").AddComponent<Text>();
			eor.wrestlerLevelUpDialog = EorDialog<WrestlerLevelUpDialog>(go, "WrestlerLevelUpDialog");
			eor.wrestlerLevelUpDialog.level = Child(eor.wrestlerLevelUpDialog.gameObject, "Level").AddComponent<Text>();
			eor.wrestlerLevelUpDialog.wrestlerContainer = Child(eor.wrestlerLevelUpDialog.gameObject, "Wrestler").AddComponent<WrestlerContainer>();
			eor.beltDialog = EorDialog<BeltDialog>(go, "BeltDialog");
			eor.tapArea = Child(go, "TapArea").AddComponent<Button>();
			// The listener is added at build time, so a tap on TapArea calls eor.OnTap.
			eor.tapArea.onClick.AddListener(eor.OnTap);
		}

		static AnimatedCounter Counter(GameObject parent, string name, string prefix)
		{
			var counter = Child(parent, name).AddComponent<AnimatedCounter>();
			// The Text shares the counter's GameObject, and the prefix, such as "CASH +", is
			// stored on the counter.
			counter.counter = counter.gameObject.AddComponent<Text>();
			counter.prefix = prefix;
			return counter;
		}

		static EorXPPanel XPPanel(GameObject parent, string name)
		{
			var panel = Child(parent, name).AddComponent<EorXPPanel>();
			panel.level = Child(panel.gameObject, "Level").AddComponent<Text>();
			panel.xp = Child(panel.gameObject, "XP").AddComponent<Text>();
			panel.levelsGained = Child(panel.gameObject, "LevelsGained").AddComponent<Text>();
			panel.xpBar = Child(panel.gameObject, "Bar").AddComponent<AnimatedBar>();
			return panel;
		}

		static T EorDialog<T>(GameObject parent, string name) where T : PopupDialog
		{
			var dialog = Child(parent, name, false).AddComponent<T>();
			dialog.titleText = Child(dialog.gameObject, "Title").AddComponent<Text>();
			dialog.message = Child(dialog.gameObject, "Message").AddComponent<Text>();
			// T is constrained to PopupDialog, so titleText, message and OnRightButton exist for
			// every dialog type; the OK button is wired to OnRightButton.
			Child(dialog.gameObject, "OK").AddComponent<Button>().onClick.AddListener(dialog.OnRightButton);
			return dialog;
		}
	}
}
