using System;
using Play;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// The tutorial from a new player's first Play, booted against the server stand-in: its gates (cleared on the
// server), its helpers in the pages that raise their events, and skipping it.
public class TutorialTests
{
	[Fact]
	public void ANewPlayersFirstPlayIsTheFirstTutorialBoutWhoseGateClearsBackOnTheMap()
	{
		using (new Booted())
		{
			Object.FindObjectOfType<StartScreen>().OnPlay();
			Assert.True(Game.RunUntil(() => Match.instance != null, 10), "round begin is answered and the arena loads");
			Assert.Same(BoutDef.Find(0, 0), MetaGame.round.bout);	// tutorial bout 1 of the first match

			// The game plays the player's side (the arena's tab key), then the end of round is tapped away.
			DebugSettings.instance.autoPlay = true;
			try
			{
				Assert.True(Fast(() =>
				{
					var eor = Object.FindObjectOfType<EorSequence>();
					if (eor != null)
						eor.OnTap();
					return Running() == "MapWelcome";
				}), "the bout is won and the map welcomes the player");
			}
			finally
			{
				DebugSettings.instance.autoPlay = false;
			}
			Assert.False(MetaGame.tutorial.IsGateCleared(TutorialGate.Bout1Played));
			Tap();
			Assert.True(Game.RunUntil(() => MetaGame.tutorial.IsGateCleared(TutorialGate.Bout1Played), 5), "the server clears Bout1Played");
		}
	}

	[Fact]
	public void TappingThroughAHelperClearsItsGateAndFiresTheNextEvent()
	{
		using (new Booted())
		{
			MetaGame.screens.ShowTab("map");
			Assert.True(Game.RunUntil(() => Running() == "MapWelcome", 5));
			Tap();
			Assert.True(Game.RunUntil(() => Running() == "MapDraft", 5), "GATE_INTRODUCTION_1_CLEARED shows the draft's helper");
			Assert.True(MetaGame.tutorial.IsGateCleared(TutorialGate.Bout1Played));
			Tap();
			Assert.True(Game.RunUntil(() => MetaGame.screens.currentTabId == "gacha" && Running() == "GachaPick", 5), "its OK opens the draft, whose helper shows");
			Assert.False(MetaGame.tutorial.IsGateCleared(TutorialGate.Gacha));
		}
	}

	[Fact]
	public void TheBackKeyOpensTheSkipDialogAndSkippingClearsSkipAndGoesToTheMap()
	{
		using (new Booted())
		{
			MetaGame.screens.ShowTab("gacha");
			Assert.True(Game.RunUntil(() => Running() == "GachaPick", 5));
			EngineHost.PressKey(KeyCode.Escape);
			Game.Frames(2);
			var dialog = TutorialScreen.instance.skipTutorial;
			Assert.True(dialog.gameObject.activeInHierarchy, "the skip dialog shows");
			dialog.OnAccept();
			Assert.True(Game.RunUntil(() => MetaGame.screens.currentTabId == "map" && Running() == "PartingWords", 5), "the map, with the parting words");
			Assert.True(MetaGame.player.clearedTutorialGates.ContainsKey("Skip"));
			Assert.True(MetaGame.tutorial.IsGateCleared(TutorialGate.Bout1Played));
		}
	}

	/// <summary>The running helper's name, or null.</summary>
	static string Running()
	{
		var helper = TutorialScreen.instance != null ? TutorialScreen.CurrentHelper() : null;
		return helper != null ? helper.name : null;
	}

	/// <summary>A tap on the running helper's button.</summary>
	static void Tap()
	{
		TutorialScreen.CurrentHelper().tapButton.onClick.Invoke();
	}

	/// <summary>Frames as fast as they run (the server answers meanwhile); true once done.</summary>
	static bool Fast(Func<bool> done, float seconds = 300)
	{
		for (int i = 0; i < seconds / Game.dt && !done(); i++)
			EngineHost.Frame(Game.dt);
		return done();
	}
}
