using System;
using Play;
using UnityEngine;
using Xunit;

/// <summary>A new player's game booted once for the condition tests; each test puts back what it changes.</summary>
public sealed class TutorialBoot : IDisposable
{
	public readonly Booted game = new Booted();

	public void Dispose()
	{
		game.Dispose();
	}
}

// Each tutorial condition's rule, read against a new player's profile (Brick, Viper and Echo in the squad,
// 420 power, 500 cash, one protein shake).
public class TutorialConditionTests : IClassFixture<TutorialBoot>
{
	public TutorialConditionTests(TutorialBoot player)
	{
		SquadSelection.boutDef = null;
	}

	static T Condition<T>() where T : TutorialCondition
	{
		return new GameObject(typeof(T).Name).AddComponent<T>();
	}

	static BoutDef Bout(int match, int bout)
	{
		return BoutDef.Find(match - 1, bout - 1);
	}

	[Fact]
	public void GatesCountClearedByTheProfileOrOnceSkippedAndFlagsBySetting()
	{
		var gates = MetaGame.player.clearedTutorialGates;
		var cleared = Condition<GateClearedTutorialCondition>();
		cleared.gates = new TutorialGate[0];
		cleared.unclearedGates = new TutorialGate[0];
		Assert.True(cleared.IsMet);
		cleared.gates = new[] { TutorialGate.Bout1Played };
		Assert.False(cleared.IsMet);
		try
		{
			gates["Bout1Played"] = 1;
			Assert.True(cleared.IsMet);
			cleared.unclearedGates = new[] { TutorialGate.Gacha };
			Assert.True(cleared.IsMet);
			gates["Gacha"] = 1;
			Assert.False(cleared.IsMet);

			// Skipped: every gate counts as cleared but Skip itself, the parting words and AlwaysTrigger.
			gates["Skip"] = 1;
			Assert.True(MetaGame.tutorial.IsGateCleared(TutorialGate.Bout3Played));
			Assert.False(MetaGame.tutorial.IsGateCleared(TutorialGate.PartingWords));
			Assert.False(MetaGame.tutorial.IsGateCleared(TutorialGate.AlwaysTrigger));
		}
		finally
		{
			gates.Remove("Bout1Played");
			gates.Remove("Gacha");
			gates.Remove("Skip");
		}

		var flags = Condition<FlagSetCondition>();
		flags.flags = new[] { "boostselection" };
		flags.unsetFlags = new[] { "training" };
		Assert.False(flags.IsMet);
		TutorialScreen.instance.SetFlag("boostselection", true);
		Assert.True(flags.IsMet);
		TutorialScreen.instance.SetFlag("training", true);
		Assert.False(flags.IsMet);
		TutorialScreen.instance.ClearAllFlags();
	}

	[Fact]
	public void TheSquadMustBeFullOfWrestlersUpAndWithoutBoosts()
	{
		var squad = MetaGame.player.selectedTagTeam.wrestlers;
		var full = Condition<HasFullRoster>();
		var noBoost = Condition<NoBoostAssigned>();
		var enough = Condition<HasSufficientWrestlers>();
		enough.numAvailableWrestlersRequired = 3;
		Assert.True(full.IsMet);
		Assert.True(noBoost.IsMet);
		Assert.True(enough.IsMet);

		WrestlerCard echo = squad[2];
		try
		{
			echo.knockOutTime = Brameren.TimeHelper.now;
			Assert.False(enough.IsMet);
			echo.knockOutTime = 0;
			echo.consumable = MetaGame.meta.consumables["protein"];
			Assert.False(noBoost.IsMet);
			squad[2] = null;
			Assert.False(full.IsMet);
			Assert.True(noBoost.IsMet);
		}
		finally
		{
			echo.knockOutTime = 0;
			echo.consumable = null;
			squad[2] = echo;
		}
		enough.numAvailableWrestlersRequired = 4;
		Assert.False(enough.IsMet);
	}

	[Fact]
	public void BoostsCountByTheInventoryOfTheirSkuAndAreUnlockedWithTheThirdBout()
	{
		var has = Condition<PlayerHasBoost>();
		has.consumableSku = "se.brameren.tmh.consumable.protein";
		Assert.True(has.IsMet);
		has.hasMoreThen = 1;
		Assert.False(has.IsMet);
		has.hasMoreThen = 0;
		has.consumableSku = "se.brameren.tmh.consumable.energy";
		Assert.False(has.IsMet);

		// The third bout of the first match (0-based 2) is unlocked from the start by the data's bout ids.
		Assert.True(Condition<HasBoostUnlocked>().IsMet);
	}

	[Fact]
	public void TheFirstPacksPriceDecidesTheDraftsFunds()
	{
		var funds = Condition<HasFundsForGachaCondition>();
		Assert.True(funds.IsMet);
		Execute("debug add currency", -450);
		try
		{
			Assert.True(Game.RunUntil(() => MetaGame.player.cash == 50, 5));
			Assert.False(funds.IsMet);
		}
		finally
		{
			Execute("debug add currency", 450);
			Assert.True(Game.RunUntil(() => MetaGame.player.cash == 500, 5));
		}
	}

	[Fact]
	public void TheSelectedBoutDecidesReachPowerAndRestriction()
	{
		var reached = Condition<HasReachedBout>();
		reached.boutType = BoutType.Boss;
		reached.boutId = 4;
		var insufficient = Condition<InsufficientTeamPowerCondition>();
		insufficient.squadSelection = Commands.Find("Canvas(tabsquadselection)").GetComponent<SquadSelection>();
		var potential = Condition<RequiredPotentialTeamPowerCondition>();
		var restriction = Condition<BoutRestrictionCondition>();
		restriction.restriction = BoutRestriction.Faces;

		Assert.False(reached.IsMet);
		Assert.True(potential.IsMet);
		try
		{
			SquadSelection.boutDef = Bout(1, 4);	// Sly's Trap, a boss bout
			Assert.True(reached.IsMet);
			reached.boutId = 5;
			Assert.False(reached.IsMet);
			reached.boutType = BoutType.Event;
			Assert.False(reached.IsMet);
			Assert.False(insufficient.IsMet);
			Assert.False(restriction.IsMet);

			SquadSelection.boutDef = Bout(1, 7);	// the daily event: 500 power against the squad's 420
			Assert.True(insufficient.IsMet);
			Assert.False(potential.IsMet);

			SquadSelection.boutDef = Bout(1, 8);	// Faces only
			Assert.True(restriction.IsMet);
			restriction.restriction = BoutRestriction.Heels;
			Assert.False(restriction.IsMet);
		}
		finally
		{
			SquadSelection.boutDef = null;
		}

		// Not the selected bout: the highest boss bout unlocked (the first one, 1-based 4, of match 1).
		reached.useSelectedBout = false;
		reached.boutType = BoutType.Boss;
		reached.boutId = 4;
		Assert.True(reached.IsMet);
		reached.boutId = 5;
		Assert.False(reached.IsMet);
	}

	/// <summary>Cash added as the debug menu adds it.</summary>
	static void Execute(string command, int cash)
	{
		MetaGame.meta.userData.Execute(command, json => json.Name("gold").Value(0).Name("cash").Value(cash), (err, res, changes) => { });
	}
}
