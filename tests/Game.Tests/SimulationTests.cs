/*
 * Each test boots a fresh game through Booted, opens the simulation tab with OpenMenu, then drives
 * the menu's fields and buttons or a scenario's context directly. OpenMenu returns only once the
 * tab has loaded, so later steps never act on a half-filled menu. Saved settings are checked by
 * leaving the tab and opening it again. A finished run is checked through the CSV it writes into
 * the test's data folder. The power scenario is stepped trial by trial through its context, with
 * round results reported by hand instead of played.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Play;
using UnityEngine;
using Xunit;

// The balancing simulation (tab simulation, from the developer tools): bouts played AI against AI, a CSV row a round.
public class SimulationTests
{
	/// <summary>A table list the game keeps internal.</summary>
	static T Meta<T>(string field)
	{
		// Reads a non-public instance field of MetaGame.meta by name and casts it to T; a misspelt
		// name makes GetField return null, and the call then throws.
		return (T)typeof(MetaGame).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(MetaGame.meta);
	}

	static SimulationMenu OpenMenu()
	{
		MetaGame.screens.ShowTab("simulation", null, false, true);
		SimulationMenu menu = null;
		// The assignment inside the condition keeps the found menu for the return; the wait lasts
		// until the scenario text is filled and the simulate button is interactable, for up to 10
		// seconds.
		Assert.True(Game.RunUntil(() => (menu = UnityEngine.Object.FindObjectOfType<SimulationMenu>()) != null
			&& menu.scenarioText.text != "" && menu.simulateButton.interactable, 10), "the menu loads its settings and the team");
		return menu;
	}

	[Fact]
	public void MenuKeepsItsFieldsInPlayerPrefs()
	{
		using (var game = new Booted())
		{
			var menu = OpenMenu();
			Assert.Equal("Match 1, Bout 3: The Big Show", menu.endBoutText.text);
			// Steps the end bout back from Bout 3 to Bout 2, as the check after reopening expects.
			menu.OnPreviousEndBout();
			menu.OnNextScenario();
			menu.numTrialsSlider.value = 4;
			menu.wrestlerIdsInput.text = "4,5,6";
			menu.OnWrestlerIdsChanged();
			Assert.True(Game.RunUntil(() => MetaGame.player.selectedTagTeam.wrestlers[0].def.id == "4", 10), "the team is rebuilt from the ids");

			// Leaving the tab and opening it again gives a new menu, so the checks below can only
			// pass on what the menu stored, not on the old instance's fields.
			ScreenManager.ShowMetaGame("simulation", null);
			Game.Frames(2);
			menu = OpenMenu();
			Assert.Equal("Match 1, Bout 2: Tag In", menu.endBoutText.text);
			Assert.Equal(SimulationMenu.AllScenarios[1].name, menu.scenarioText.text);
			Assert.Equal(4, menu.numTrialsSlider.value);
			Assert.Equal("4,5,6", menu.wrestlerIdsInput.text);
		}
	}

	[Fact]
	public void ShortOrUnknownIdsLeaveTheTeamAndAPickThatCompletesItIsSaved()
	{
		using (new Booted())
		{
			var menu = OpenMenu();
			// two ids, then an unknown one: the team stays, and the slot of the unknown id is left empty
			foreach (var ids in new[] { "4,5", "4,999,6" })
			{
				menu.wrestlerIdsInput.text = ids;
				menu.OnWrestlerIdsChanged();
				Game.Frames(5);
			}
			// picks while the field holds fewer ids than slots and the second slot is empty
			Action<Action, string> pick = (openSlot, id) =>
			{
				openSlot();
				Assert.True(Game.RunUntil(() => MetaGame.screens.currentTabId == "dlg_pickwrestler", 5));
				UnityEngine.Object.FindObjectOfType<PickWrestler>().OnWrestlerPicked(new WrestlerCard(null, WrestlerDef.FindById(id)));
				Assert.True(Game.RunUntil(() => MetaGame.screens.currentTabId == "simulation", 10), "back to the menu");
			};
			// One id for three slots: picking 7 for slot 1 rewrites the field from the team as
			// "7,,6", with the empty middle entry for the slot that 999 left empty.
			menu.wrestlerIdsInput.text = "4";
			pick(menu.OnChangeTeamSlot1, "7");
			Assert.Equal("7,,6", menu.wrestlerIdsInput.text);
			// Filling the empty second slot completes the team, and the pick lands in the selected
			// tag team.
			pick(menu.OnChangeTeamSlot2, "5");
			Assert.Equal("5", MetaGame.player.selectedTagTeam.wrestlers[1].def.id);
		}
	}

	[Fact]
	public void OneBoutLinearRunWritesARowARoundAndBoutDifficultyReadsItBack()
	{
		using (var game = new Booted())
		{
			// The results file goes to the current directory, which is process-wide, so it is
			// moved into the game's data folder and always put back in finally.
			string cwd = Directory.GetCurrentDirectory();
			Directory.CreateDirectory(game.dir);
			Directory.SetCurrentDirectory(game.dir);
			try
			{
				var menu = OpenMenu();
				// Two steps back from Bout 3 leave the first bout, so the run plays only the bout
				// found as (0, 0).
				menu.OnPreviousEndBout();
				menu.OnPreviousEndBout();
				menu.numTrialsSlider.value = 1;
				menu.abilitiesToggle.isOn = true;
				menu.presetText.text = "test";
				menu.OnSimulateButton();
				// The first wait sees the simulation start, the second sees it end and the menu
				// back with its settings.
				Assert.True(Game.RunUntil(() => Simulation.Exists, 5));
				Assert.True(Game.RunUntil(() => !Simulation.Exists && UnityEngine.Object.FindObjectOfType<SimulationMenu>() != null
					&& UnityEngine.Object.FindObjectOfType<SimulationMenu>().scenarioText.text != "", 60), "the bout is played and the menu is back");

				string file = Directory.GetFiles(game.dir, "simulation-results-test-*.csv").Single();
				string[] lines = File.ReadAllLines(file);
				// A header line, then one row for each round of that bout.
				Assert.Equal(1 + BoutDef.Find(0, 0).rounds.Count, lines.Length);
				var abilities = Meta<System.Collections.Generic.List<AbilityDef>>("abilitiesList");
				// Each ability id from abilitiesList adds a pair of columns; with abilities a and
				// b, bumpAiDamage is followed by abilityAiDamage-a, abilityAiUsages-a,
				// abilityAiDamage-b, abilityAiUsages-b.
				var columns = new[] { "simulationGuid", "trialGuid", "match", "bout", "round", "timestamp", "win", "numNormalAiFlings",
					"numNormalPlayerFlings", "numSpecialAiAttacks", "tagHits", "bumpAiDamage" }
					.Concat(abilities.SelectMany(a => new[] { "abilityAiDamage-" + a.id, "abilityAiUsages-" + a.id }))
					.Concat(new[] { "nonAttackAiDamage", "bumpPlayerDamage", "bossPlayerDamage" })
					.Concat(abilities.SelectMany(a => new[] { "abilityPlayerDamage-" + a.id, "abilityPlayerUsages-" + a.id }))
					.Concat(new[] { "nonAttackPlayerDamage", "numContinues", "numCaptures", "knockedOutWrestlers", "knockedOutWrestlersAtEnd",
						"healthRemainingFraction", "numHealthPickedUp", "healthRestoredFromPickUps", "startingGold", "startingCash" })
					.Concat(Enumerable.Range(1, 3).SelectMany(i => new[] { "DefId", "CardId", "xp", "tier", "level" }.Select(c => "w" + i + c)))
					.Concat(new[] { "teamPower" });
				Assert.Equal(string.Join(",", columns), lines[0]);
				// Rows are read by header name, so the checks below do not depend on column
				// positions.
				var row = Brameren.CSVReader.LoadFromString(File.ReadAllText(file));
				row.NextLine();
				Assert.Equal("1", row.Get("match", ""));
				Assert.Equal("1", row.Get("w1DefId", ""));
				Assert.NotEqual("0", row.Get("numNormalPlayerFlings", ""));
				// a won round reports what the win sets: the squad's health left and the player's cash
				Assert.Equal("1", row.Get("win", ""));
				Assert.NotEqual("0", row.Get("healthRemainingFraction", ""));
				Assert.NotEqual("0", row.Get("startingCash", ""));

				var difficulty = (BoutDifficultyScenario)SimulationMenu.GetScenario("BoutDifficultyScenario");
				difficulty.startingPowersInput = file;
				difficulty.ReadStartingPowers();
				// The one-row file gives one bout's details; the row's match and bout read as 1
				// for the bout found as (0, 0).
				var details = Assert.Single(difficulty.boutDetails);
				Assert.Equal(new[] { 1, 1 }, new[] { details.matchId, details.boutId });
				Assert.Equal(new[] { "1", "2", "3" }, details.wrestlerIds);
				Assert.Equal(new[] { 1, 1, 1 }, details.wrestlerLevels);
			}
			finally
			{
				Directory.SetCurrentDirectory(cwd);
			}
		}
	}

	[Fact]
	public void FindWinnableBoutPowerRaisesTeamPowerEachTrialUntilTheWinRatePasses()
	{
		using (var game = new Booted())
		{
			var scenario = (FindWinnableBoutPowerScenario)SimulationMenu.GetScenario("FindWinnableBoutPowerScenario");
			BoutDef eventBout = BoutDef.Find(0, 6);
			// The scenario starts at the index of bout (0, 6) in the meta's bout list.
			scenario.startBoutIdx = Meta<System.Collections.Generic.List<BoutDef>>("bouts").IndexOf(eventBout);
			var settings = ScriptableObject.CreateInstance<SimulationSettings>();
			settings.wrestlerIds = new[] { "1", "2", "3" };
			settings.wrestlerLevels = new[] { 1, 1, 1 };
			var ctx = (FindWinnableBoutPowerScenario.FindWinnableBoutPowerScenarioContext)scenario.MakeContext(settings);
			bool isLast;

			// each trial's team reaches the bout's minimum squad power less 20, then 15 more each trial
			int[] powers = new int[2];
			for (int trial = 0; trial < 2; trial++)
			{
				bool started = false;
				ctx.StartTrial(() => started = true);
				Assert.True(Game.RunUntil(() => started, 10));
				powers[trial] = MetaGame.player.selectedTagTeam.combinedPower;
				Assert.True(powers[trial] >= eventBout.minSquadPower - 20 + 15 * trial, "power " + powers[trial]);
				// With no round reported yet, the trial is not the last and the scenario stays on
				// the same bout.
				Assert.True(ctx.DecideLastTrial(out isLast));
				Assert.False(isLast);
				Assert.Same(eventBout, ctx.CurrentBout());
			}
			Assert.True(powers[1] > powers[0]);

			// a win rate over minSuccessRate (0.2: 3 of 10 bouts won in their last round) moves on to the next bout
			for (int i = 0; i < 3; i++)
				ctx.ReportRoundResult(new Simulation.RoundResults { def = eventBout.rounds.Last(), win = 1 });
			Assert.True(ctx.DecideLastTrial(out isLast));
			Assert.False(isLast);
			Assert.Same(eventBout.next, ctx.CurrentBout());
		}
	}
}
