using UnityEngine;
using UnityEngine.UI;

namespace Play
{
	/// <summary>
	/// The metagame tutorial's helpers, each in the scene that raises its event, under a "Tutorial" child of
	/// the page: its gate, event and conditions (components beside it), and a panel (shown while it runs)
	/// with its header, text and dismiss button. The texts are keys of the "tutorial" tab of texts.csv.
	/// A new player's flow after the first tutorial bout: the map's welcome, the draft, the swap in the squad
	/// and the picker, START; after bout 2 SELECT TEAM and START; after bout 3 (or a skip) the parting words.
	/// </summary>
	public static partial class Scenes
	{
		const string tutorialBoostSku = "se.brameren.tmh.consumable.protein";

		/// <summary>tabmap: the returns from the tutorial bouts and the bout types' first unlocks.</summary>
		static void MapTutorial(Map map)
		{
			var root = Child(map.gameObject, "Tutorial");

			// Back from the first bout (the map shows only after it): its gate, then the draft.
			var welcome = TutorialStep(root, "MapWelcome", TutorialEvent.MAP_LOADED, TutorialGate.Bout1Played);
			welcome.disallowFireWithOthers = true;
			welcome.fireTutorialEvent = TutorialEvent.GATE_INTRODUCTION_1_CLEARED;

			var draft = TutorialStep(root, "MapDraft", TutorialEvent.GATE_INTRODUCTION_1_CLEARED, TutorialGate.Gacha);
			draft.texts[2] = "mapdraftbutton";
			draft.clearWhenComplete = false;	// drafting clears it
			StepCondition<HasFundsForGachaCondition>(draft);
			draft.onComplete = new UnityEngine.Events.UnityEvent();
			draft.onComplete.AddListener(() => map.ShowTab("gacha"));

			// Back from the second bout: on to the third.
			var team = TutorialStep(root, "MapSelectTeam", TutorialEvent.MAP_LOADED, TutorialGate.Bout3Played, false);
			team.disallowFireWithOthers = true;
			team.buttonType = TutorialHelper.ButtonType.ScreenManagerRight;
			team.clearWhenComplete = false;	// its START clears it
			StepCleared(team, TutorialGate.Bout2Played);

			// Back from the third bout, or skipped: the last words (they show even when skipped).
			var parting = TutorialStep(root, "PartingWords", TutorialEvent.MAP_LOADED, TutorialGate.PartingWords);
			parting.disallowFireWithOthers = true;
			StepCleared(parting, TutorialGate.Bout3Played);

			// Training counts as new until the second tutorial bout: told once a session, no gate of its own.
			var training = TutorialStep(root, "FirstTraining", TutorialEvent.FIRST_TRAINING_UNLOCK, TutorialGate.AlwaysTrigger);
			StepCleared(training, TutorialGate.Bout1Played);
			StepCondition<FlagSetCondition>(training).unsetFlags = new[] { "training" };
			training.setFlags = new[] { "training" };

			StepCleared(TutorialStep(root, "FirstChampionship", TutorialEvent.FIRST_CHAMPIONSHIP_UNLOCK, TutorialGate.BoutTypeFirstChampionShip), TutorialGate.Bout3Played);
			StepCleared(TutorialStep(root, "FirstRestriction", TutorialEvent.FIRST_RESTRICTION_UNLOCK, TutorialGate.BoutTypeFirstRestriction), TutorialGate.Bout3Played);
			StepCleared(TutorialStep(root, "FirstDailyEvent", TutorialEvent.FIRST_DAILYEVENT_UNLOCK, TutorialGate.BoutTypeFirstDailyevent), TutorialGate.Bout3Played);
		}

		/// <summary>
		/// tabsquadselection: the swap (with a wrestler to spare), else START, whose tap clears the gate of the
		/// tutorial bout it starts (the bout is chosen before the gate clears); the power check; the first boost.
		/// </summary>
		static void SquadTutorial(SquadSelection squad)
		{
			var root = Child(squad.gameObject, "Tutorial");

			var swap = TutorialStep(root, "SquadSwap", TutorialEvent.SQUAD_SELECT_LOADED, TutorialGate.SwapWrestlers);
			swap.clearWhenComplete = false;	// the picker's helper clears it
			StepCleared(swap, TutorialGate.Bout1Played);
			StepCondition<HasSufficientWrestlers>(swap).numAvailableWrestlersRequired = 4;
			StepCondition<FlagSetCondition>(swap).unsetFlags = new[] { "swapped" };

			foreach (var bout in new[] { TutorialGate.Bout2Played, TutorialGate.Bout3Played })
			{
				var start = TutorialStep(root, bout == TutorialGate.Bout2Played ? "SquadStart" : "SquadStart3", TutorialEvent.SQUAD_SELECT_LOADED, bout, false);
				start.disallowFireWithOthers = true;
				start.tapButton = squad.start;
				StepCleared(start, bout == TutorialGate.Bout2Played ? TutorialGate.Bout1Played : TutorialGate.Bout2Played);
			}

			var power = TutorialStep(root, "PowerRestriction", TutorialEvent.SQUAD_SELECT_LOADED, TutorialGate.PowerRestriction);
			StepCleared(power, TutorialGate.Bout3Played);
			StepCondition<InsufficientTeamPowerCondition>(power).squadSelection = squad;
			StepCondition<RequiredPotentialTeamPowerCondition>(power);

			var boost = TutorialStep(root, "UseBoost", TutorialEvent.SQUAD_FULL_TEAM_BOOST, TutorialGate.UseBoost1);
			boost.clearWhenComplete = false;	// the boost list's helper clears it
			StepCleared(boost, TutorialGate.Bout3Played);
			StepCondition<HasBoostUnlocked>(boost);
			StepCondition<HasFullRoster>(boost);
			StepCondition<NoBoostAssigned>(boost);
			StepCondition<PlayerHasBoost>(boost).consumableSku = tutorialBoostSku;
			boost.setFlags = new[] { "boostselection" };
		}

		/// <summary>tabdlg_pickwrestler: tap a wrestler not in the squad. The card carries the button the helper points at.</summary>
		static void PickWrestlerTutorial(PickWrestler pick)
		{
			var card = pick.button.gameObject;
			if (card.GetComponent<RectTransform>() == null)
				card.AddComponent<RectTransform>();
			if (card.GetComponent<Button>() == null)
				card.AddComponent<Button>();

			var swap = TutorialStep(Child(pick.gameObject, "Tutorial"), "PickSwap", TutorialEvent.PICK_WRESTLER_LOADED, TutorialGate.SwapWrestlers, false);
			swap.buttonType = TutorialHelper.ButtonType.UnselectedWrestler;
			swap.setFlags = new[] { "swapped" };
			StepCleared(swap, TutorialGate.Bout1Played);
			StepCondition<HasSufficientWrestlers>(swap).numAvailableWrestlersRequired = 4;
		}

		/// <summary>tabgacha: tap the first pack's price (drafting clears the gate); the tutorial's free pack.</summary>
		static void GachaTutorial(GameObject page)
		{
			GachaPrefab("GachaTutorial");
			var pick = TutorialStep(Child(page, "Tutorial"), "GachaPick", TutorialEvent.GACHA_LOADED, TutorialGate.Gacha, false);
			pick.buttonType = TutorialHelper.ButtonType.FirstGacha;
			pick.clearWhenComplete = false;
			StepCondition<HasFundsForGachaCondition>(pick);
		}

		/// <summary>tabdailyreward: the sponsor gifts.</summary>
		static void DailyRewardTutorial(GameObject page)
		{
			TutorialStep(Child(page, "Tutorial"), "DailyRewards", TutorialEvent.DAILY_REWARDS_LOADED, TutorialGate.DailyRewards);
		}

		/// <summary>
		/// store_consumables: the boost list's helper (its selectBoostTutorial, whose button the list sets to the
		/// tutorial boost's USE) and the list's tutorial boost, hidden until UseBoost1 is cleared.
		/// </summary>
		static void StoreConsumablesTutorial(Component tab)
		{
			var select = TutorialStep(Child(tab.gameObject, "Tutorial"), "SelectBoost", TutorialEvent.BOOSTSELECTION_LOADED, TutorialGate.UseBoost1, false);
			StepFlags(select, "boostselection");
			Wire(tab, "selectBoostTutorial", select);
			Wire(tab, "tutorialSku", tutorialBoostSku);
			Wire(tab, "hideConsumableUntilTutorialGate", TutorialGate.UseBoost1);
		}

		/// <summary>
		/// A helper named name: its panel (HeaderText, description, dismissButton with its label) is shown while
		/// it runs. With dismiss its button is the panel's; otherwise the helper points at another.
		/// </summary>
		static TutorialHelper TutorialStep(GameObject root, string name, TutorialEvent ev, TutorialGate gate, bool dismiss = true)
		{
			var helper = Child(root, name).AddComponent<TutorialHelper>();
			helper.tutorialEvent = ev;
			helper.gate = gate;
			var panel = Child(helper.gameObject, "panel", false);
			helper.tapArea = helper.indicatorArea = panel.AddComponent<RectTransform>();
			Label(panel, "HeaderText");
			Label(panel, "description");
			var button = Child(panel, "dismissButton").AddComponent<Button>();
			Label(button.gameObject, "label");
			string key = name.ToLowerInvariant();
			helper.texts = dismiss ? new[] { key + "header", key, "ok" } : new[] { key + "header", key };
			helper.enableObjects = new[] { panel };
			helper.disableObjectsOnComplete = new[] { panel };
			helper.dismissWithButton = dismiss;
			helper.tapButton = dismiss ? button : null;
			EngineHost.LeaveEmpty(helper, "tapButton", "nextHelper");
			return helper;
		}

		static T StepCondition<T>(TutorialHelper helper) where T : TutorialCondition
		{
			return helper.gameObject.AddComponent<T>();
		}

		static void StepCleared(TutorialHelper helper, params TutorialGate[] gates)
		{
			StepCondition<GateClearedTutorialCondition>(helper).gates = gates;
		}

		static void StepFlags(TutorialHelper helper, params string[] flags)
		{
			StepCondition<FlagSetCondition>(helper).flags = flags;
		}
	}
}
