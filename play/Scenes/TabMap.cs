/*
 * Builds the campaign map canvas and assigns every Map field it uses directly. The bout-type
 * buttons and the placeholder children under each match location take their names from
 * BoutType.ToString, so they line up by type. The selected-bout widget, the boss taunt, the reward
 * inbox and the promotion widget hang off the same canvas. MapTutorial is given the Map after all
 * its fields are set.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Play
{
	public static partial class Scenes
	{
		/// <summary>
		/// tabmap: the campaign map. One button per bout type (named after its type); under matches, a
		/// location M&lt;n&gt; per match holding the buttons' places by the same names; the training
		/// button; the selected-bout widget with its rewards; the boss taunt with its checklist.
		/// </summary>
		static void TabMap()
		{
			var go = new GameObject("Canvas(tabmap)");
			go.AddComponent<Canvas>();
			go.AddComponent<ScreenHelper>();
			var map = go.AddComponent<Map>();

			// The order of this array fixes the indices of mapButtons. Each button is named by
			// ToString of its type, so BoutType.Boss gives "Boss", and buttonType records the same
			// value.
			var types = new[] { BoutType.Boss, BoutType.Training, BoutType.Event, BoutType.Restricted, BoutType.Ladder };
			map.mapButtons = new MapButton[types.Length];
			for (int i = 0; i < types.Length; i++)
			{
				map.mapButtons[i] = Child(go, types[i].ToString()).AddComponent<MapButton>();
				map.mapButtons[i].buttonType = types[i];
			}
			map.matches = Child(go, "matches").transform;
			// There are two locations, M1 and M2, each with an Image and an empty child per type,
			// for example M1/Ladder.
			for (int m = 1; m <= 2; m++)
			{
				var location = Child(map.matches.gameObject, "M" + m);
				location.AddComponent<Image>();
				foreach (var type in types)
					Child(location, type.ToString());
			}

			var training = Child(go, "trainingButtonsContainer");
			map.trainingButtonsContainer = training;
			// A single training button, Easy, whose difficulty is set to match its name.
			map.trainingButtons = new[] { Child(training, "Easy").AddComponent<MapTrainingButton>() };
			map.trainingButtons[0].difficulty = BoutDifficulty.Easy;

			var widget = map.selectedWidget = Child(go, "selectedWidget").AddComponent<MapSelectedWidget>();
			widget.headerPanel = Child(widget.gameObject, "headerPanel");
			widget.titleProgress = Child(widget.headerPanel, "titleProgress").AddComponent<Text>();
			widget.headerPlainTextPanel = Child(widget.gameObject, "headerPlainTextPanel");
			widget.headerPlainText = Child(widget.headerPlainTextPanel, "headerPlainText").AddComponent<Text>();
			widget.powerPanel = Child(widget.gameObject, "powerPanel");
			widget.teamPower = Child(widget.powerPanel, "teamPower").AddComponent<Text>();
			var rewards = widget.rewardContainer = Child(widget.gameObject, "rewards").AddComponent<RewardContainer>();
			rewards.beltIcons = Sprites(3);
			// Each line assigns the container inside the Child call, so the container field and
			// the text nested under it are set in one statement: rewards.goldContainer is the gold
			// child, and goldText sits in it.
			rewards.goldText = Child(rewards.goldContainer = Child(rewards.gameObject, "gold"), "goldText").AddComponent<Text>();
			rewards.cashText = Child(rewards.cashContainer = Child(rewards.gameObject, "cash"), "cashText").AddComponent<Text>();
			rewards.xpText = Child(rewards.xpContainer = Child(rewards.gameObject, "xp"), "xpText").AddComponent<Text>();
			rewards.fansText = Child(rewards.fansContainer = Child(rewards.gameObject, "fans"), "fansText").AddComponent<Text>();
			rewards.beltNameText = Child(rewards.beltContainer = Child(rewards.gameObject, "belt"), "beltNameText").AddComponent<Text>();

			map.taunt = Child(go, "taunt").AddComponent<MapTaunt>();
			map.taunt.bossChecklist = Child(map.taunt.gameObject, "bossChecklist").AddComponent<BossChecklistWidget>();
			map.taunt.bossChecklist.bossTemplate = Child(map.taunt.bossChecklist.gameObject, "boss", false).AddComponent<BossChecklistItem>();
			Child(map.taunt.bossChecklist.bossTemplate.gameObject, "frame").AddComponent<AspectRatioFitter>();

			map.rewardInbox = Child(go, "rewardInbox");
			map.rewardInbox.AddComponent<MapButtonInbox>();
			PromotionWidget(go);
			MapTutorial(map);
		}
	}
}
