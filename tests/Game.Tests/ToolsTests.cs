/*
 * Works the start screen's side features through the same handlers their buttons call: house ads,
 * settings, Facebook paths with nobody signed in, the survey and the developer tools. Call, Field
 * and Click find objects through Commands.Find and components by type name, since some screen
 * classes are internal; Shows and Popup wait up to five seconds for a tab or a house ad to be
 * current. Links and mail requests are checked through what Logged captures from the console.
 * Tests that change static state, such as DebugSettings.instance or the scale tool flag, put it
 * back in a finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Brameren;
using Play;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// House ads, settings, Facebook, the survey and the developer tools, run from the start screen as play runs them.
public class ToolsTests
{
	const string start = "Canvas(tabstartscreen)";

	/// <summary>The handler a button of OBJECT is wired to (the page's classes are internal to the game, some of them).</summary>
	static object Call(string obj, string component, string method, params object[] args)
	{
		// The component is matched by type name and the handler found among public and non-public
		// methods; its return value is handed back.
		var c = Commands.Find(obj).GetComponents<Component>().First(x => x.GetType().Name == component);
		return c.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(c, args);
	}

	static T Field<T>(string obj, string component, string field)
	{
		var c = Commands.Find(obj).GetComponents<Component>().First(x => x.GetType().Name == component);
		// GetField with no flags finds only public fields, so this helper reads public fields
		// alone.
		return (T)c.GetType().GetField(field).GetValue(c);
	}

	static void Click(string button)
	{
		// Invokes the button's onClick listeners directly, as a tap would.
		Commands.Find(button).GetComponent<Button>().onClick.Invoke();
	}

	static bool Shows(string tab)
	{
		return Game.RunUntil(() => MetaGame.screens.currentTabId == tab, 5);
	}

	static bool Popup(int ad)
	{
		return Game.RunUntil(() => GameObject.Find("HouseAdDialog") != null && HouseAdDialog.houseAdDef.id == ad, 5);
	}

	static string Logged(Action action)
	{
		var log = new StringWriter();
		var console = Console.Out;
		// Console output is redirected for the action and restored in finally, so a throwing
		// action still gives the console back.
		Console.SetOut(log);
		try
		{
			action();
		}
		finally
		{
			Console.SetOut(console);
		}
		return log.ToString();
	}

	[Fact]
	public void HouseAdsPopUpInTurnRunTheirActionsAndKeepTheirCounts()
	{
		using (new Booted())
		{
			// the url ad (level and bucket allow it) comes first
			Assert.True(Popup(2));
			var url = HouseAdDialog.houseAdDef;
			Assert.Equal("OPEN", Commands.Find("actionText").GetComponent<Text>().text);
			// The OPEN action writes its link to the console; one view is counted, the ad is
			// marked opened and is then no longer active.
			Assert.Contains("http://127.0.0.1/news", Logged(() => Click("actionButton")));
			Assert.Equal(1, url.timesSeen);
			Assert.True(url.opened);
			Assert.False(url.active);

			// then the screen ad; the gacha ad waits for the tutorial, so it is skipped meanwhile
			Assert.True(Popup(3));
			var screen = HouseAdDialog.houseAdDef;
			Assert.Equal("TAKE ME THERE", Commands.Find("actionText").GetComponent<Text>().text);
			bool skipped = false;
			// The tutorial is skipped while the screen ad is up, so the gacha ad is eligible when
			// its turn comes.
			MetaGame.tutorial.ClearGate(TutorialGate.Skip, ok => skipped = ok);
			Assert.True(Game.RunUntil(() => skipped, 5));
			// Closed without its action: seen once, not opened.
			Click("closeButton");
			Assert.Equal(1, screen.timesSeen);
			Assert.False(screen.opened);

			// the purchase, level and other-bucket ads never show; the gacha ad buys its pack
			Assert.True(Popup(1));
			Assert.Equal("100", Commands.Find("gachaPrice").GetComponent<Text>().text);
			// The back-blocking count must return to its old value once the purchase ends, and the
			// 100 shown is the cash taken.
			int blocked = ScreenHelper.disableBackCount, cash = MetaGame.player.cash;
			Click("gachaButton");
			Assert.True(Game.RunUntil(() => MetaGame.player.cash == cash - 100 && ScreenHelper.disableBackCount == blocked, 5));
			Assert.Single(MetaGame.gachaWrestlers);
			Assert.Equal(1, HouseAdDialog.houseAdDef.timesSeen);
		}
	}

	[Fact]
	public void HouseAdConditionsFollowTheLevelThePurchasesTheBucketAndTheCounts()
	{
		using (new Booted())
		{
			Assert.True(Popup(2));
			var ad = HouseAdDialog.houseAdDef;
			// Each check clears the conditions and sets one, so every case tests that condition
			// alone.
			Func<string, string, bool> active = (key, value) =>
			{
				ad.conditions.Clear();
				ad.conditions[key] = value;
				return ad.active;
			};
			int level = MetaGame.player.level;
			// A bare number and = mean equality, while > and < are strict: at level 3, >2 and <4
			// hold while >3 and <3 do not.
			Assert.True(active("level", level.ToString()));
			Assert.False(active("level", (level + 1).ToString()));
			Assert.True(active("level", ">" + (level - 1)));
			Assert.False(active("level", ">" + level));
			Assert.True(active("level", "<" + (level + 1)));
			Assert.False(active("level", "<" + level));
			Assert.True(active("level", "=" + level));
			Assert.False(active("level", "=" + (level + 1)));
			Assert.False(active("purchases", ""));
			// The purchases condition holds with iaps at 1 and not before.
			MetaGame.player.iaps = 1;
			Assert.True(active("purchases", ""));
			// An abtest condition matches the test name alone or name.bucket; this player is in
			// bucket a of startflow.
			Assert.True(active("abtest", "startflow"));
			Assert.True(active("abtest", "startflow.a"));
			Assert.False(active("abtest", "startflow.b"));
			Assert.False(active("abtest", "otherflow"));
			// none always holds; a country condition of se does not hold here.
			Assert.True(active("none", ""));
			Assert.False(active("country", "se"));

			// a gacha ad waits until the third bout is played (or the tutorial skipped)
			ad.conditions.Clear();
			ad.actions["gacha"] = "1";
			Assert.False(ad.active);
			ad.actions.Clear();

			// shown at most timesToShow (2) times, and only inside its window
			ad.MarkAsSeen();
			// Seen once it stays active; activeFrom in the future or activeTo in the past turns it
			// off, and 0 leaves that bound open.
			Assert.True(ad.active);
			ad.ds.Set("activeFrom", TimeHelper.now + 60000);
			Assert.False(ad.active);
			ad.ds.Set("activeFrom", 0);
			ad.ds.Set("activeTo", TimeHelper.now - 60000);
			Assert.False(ad.active);
			ad.ds.Set("activeTo", 0);
			Assert.True(ad.active);
			// The second showing reaches timesToShow, after which the ad is inactive.
			ad.MarkAsSeen();
			Assert.False(ad.active);
		}
	}

	[Fact]
	public void SettingsSetTheMixerKeepTheVolumesAndListTheCredits()
	{
		using (new Booted())
		{
			Call(start, "StartScreen", "OpenSettings");
			Assert.True(Shows("settings"));
			var settings = Commands.Find("Canvas(tabsettings)").GetComponent<Settings>();
			// Setting slider values runs their change handlers: music at 0.2 reads 20% and sets
			// both music tags, sound at 0 reads OFF and sets the effects and commentary tags.
			settings.musicVolumeSlider.value = 0.2f;
			settings.soundVolumeSlider.value = 0f;
			Assert.Equal("20%", settings.musicVolumeValue.text);
			Assert.Equal("OFF", settings.soundVolumeValue.text);
			Assert.Equal(0.2f, Mixer.instance.GetLevelForTag("UIMusic"));
			Assert.Equal(0.2f, Mixer.instance.GetLevelForTag("MinigameMusic"));
			Assert.Equal(0f, Mixer.instance.GetLevelForTag("UIEffects"));
			Assert.Equal(0f, Mixer.instance.GetLevelForTag("Commentary"));
			// Help goes out as a mail request on the console, with the user's assist id in its
			// subject.
			Assert.Contains("sendEmail(help@support.example, The Muscle Hustle Help (" + Dataset.userAssistId + ")", Logged(settings.GetHelp));
			Assert.Contains("http://links.example/twitter", Logged(settings.OpenTwitterPage));

			// leaving the page keeps the volumes; the credits are the credits table's rows
			settings.OpenCredits();
			Assert.True(Shows("credits"));
			// The volumes are kept both in PlayerPrefs and in the saved GameSettings.
			Assert.Equal(0.2f, PlayerPrefs.GetFloat("musicvol"));
			Assert.Equal(0f, PlayerPrefs.GetFloat("soundvol"));
			var saved = new GameSettings();
			saved.Load();
			Assert.Equal(0.2f, saved.musicVolume);
			Assert.Equal(MetaGame.meta.credits.Select(c => c.name), Commands.Find("Canvas(tabcredits)").transform.Find("list").GetComponentsInChildren<Text>().Select(t => t.text));
		}
	}

	[Fact]
	public void FacebookPathsRunWithNobodySignedIn()
	{
		using (new Booted())
		{
			// With nobody signed in, login leaves FB signed out and no progress indicator up.
			Call(start, "StartScreen", "OnLogin");
			Assert.False(FB.IsLoggedIn);
			Assert.Null(GameObject.Find("InProgress"));

			// what a sign-in that found an earlier account would raise: closing it grants the reward wrestler
			MetaGame.meta.OnPrevFbAccount("100999", "w:1");
			// Closing the account dialog brings up the reward dialog, whose message names BRICK.
			Call("PrevFbAccountFound", "PrevFbAccountDialog", "OnClose");
			Assert.Null(GameObject.Find("PrevFbAccountFound"));
			Assert.Contains("BRICK", Field<Text>("FreeWrestler", "FreeWrestler", "message").text);
			Call("FreeWrestler", "FreeWrestler", "OnClose");
			Assert.Null(GameObject.Find("FreeWrestler"));

			// the share offer asks for a sign-in, which fails, and closes
			Call(start, "StartScreen", "OnOpenDevTools");
			Assert.True(Shows("debug"));
			Commands.Find("DebugMenu").GetComponent<DebugMenu>().OnTestFacebookShare();
			Assert.NotNull(GameObject.Find("ShareToFacebook"));
			Call("ShareToFacebook", "ShareToFacebook", "OnShare");
			Assert.Null(GameObject.Find("ShareToFacebook"));

			// linking is offered only on the start screen or the Facebook page
			MetaGame.meta.OnPrevFbAccount("100999", "w:1");
			Assert.Null(GameObject.Find("PrevFbAccountFound"));

			// the Facebook page: the login upsell and the share toggles
			MetaGame.screens.ShowTab("facebook");
			Assert.True(Shows("facebook"));
			const string tab = "Canvas(tabfacebook)";
			// Login on the Facebook page keeps the upsell up and its settings and restore panels
			// hidden; the shown wrestler is Glitz.
			Call(tab, "TabFacebook", "OnLogin");
			Assert.True(Field<GameObject>(tab, "TabFacebook", "upsell").activeSelf);
			Assert.False(Field<GameObject>(tab, "TabFacebook", "settings").activeSelf);
			Assert.False(Field<GameObject>(tab, "TabFacebook", "restore").activeSelf);
			Assert.Equal("Glitz", Field<Text>(tab, "TabFacebook", "wrestlerName").text);
			// Turning the share toggles off stores 0 under their PlayerPrefs keys.
			Call(tab, "TabFacebook", "OnToggleShareWrestlers", false);
			Call(tab, "TabFacebook", "OnToggleShareBelts", false);
			Assert.Equal(0, PlayerPrefs.GetInt("Facebook:shareWrestlers"));
			Assert.Equal(0, PlayerPrefs.GetInt("Facebook:shareBelts"));
		}
	}

	[Fact]
	public void TheSurveyPaysOnceAndTheTermsAndPrivacyLinksOpen()
	{
		using (new Booted())
		{
			var screen = Commands.Find(start).GetComponent<StartScreen>();
			Assert.True(screen.surveyButton.activeSelf);
			// The popup offers 5 gold; taking the survey pays it, shows the thanks, and hides both
			// the prompt and the start screen's survey button.
			screen.OnSurveyButton();
			Assert.Equal("Take our survey and get 5 gold!", screen.surveyPopupRewards.text);
			int gold = MetaGame.player.gold;
			screen.OnTakeSurvey();
			Assert.True(Game.RunUntil(() => screen.surveyPopupThanks.activeSelf, 5));
			Assert.Equal(gold + 5, MetaGame.player.gold);
			Assert.False(screen.surveyPopupPrompt.activeSelf);
			Assert.False(screen.surveyButton.activeSelf);
			screen.OnSkipSurvey();
			Assert.False(screen.surveyPopup.activeSelf);

			// The terms and privacy links are opened through the console output.
			Assert.Contains("http://links.example/1F1h4tB", Logged(screen.OnOpenTerms));
			Assert.Contains("http://links.example/1EvlF3V", Logged(screen.OnOpenPrivacyPolicy));
		}
	}

	[Fact]
	public void TheSurveyIsOfferedOnlyInsideItsWindowAndPaysItsLastNumber()
	{
		var constants = new SortedDictionary<string, ConstantDef>();
		// In-memory constants: a reward takes the last comma-separated number, so gold,5 gives 5
		// and a,b,9 gives 9, while a bare 7 gives 0 and an unreadable start date gives 0.
		foreach (var kv in new Dictionary<string, string> { ["survey url"] = "u", ["survey active from"] = "x", ["survey active to"] = "",
			["survey reward 1"] = "gold,5", ["survey reward 2"] = "7", ["survey reward 3"] = "a,b,9" })
			constants[kv.Key] = new ConstantDef { key = kv.Key, val = kv.Value };
		var parsed = new SurveyDef();
		parsed.Load(constants);
		Assert.Equal(new[] { 5, 0, 9 }, new[] { parsed.reward1, parsed.reward2, parsed.reward3 });
		Assert.Equal(0, parsed.activeFrom);

		using (new Booted())
		{
			var screen = Commands.Find(start).GetComponent<StartScreen>();
			// surveyDef and Refresh are non-public; the window is changed on the live definition
			// and the start screen refreshed after each change.
			var survey = (SurveyDef)typeof(MetaGame).GetField("surveyDef", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(MetaGame.meta);
			Action refresh = () => typeof(StartScreen).GetMethod("Refresh", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(screen, null);
			// Only a window already open and not yet closed shows the button: a start in the
			// future or an end in the past hides it.
			survey.activeFrom = TimeHelper.now + 60000;
			refresh();
			Assert.False(screen.surveyButton.activeSelf);
			survey.activeFrom = 0;
			survey.activeTo = TimeHelper.now - 60000;
			refresh();
			Assert.False(screen.surveyButton.activeSelf);
			survey.activeTo = TimeHelper.now + 60000;
			refresh();
			Assert.True(screen.surveyButton.activeSelf);
		}
	}

	[Fact]
	public void DeveloperToolsRunTheirServerCommandsAndTheProfilesAndSettingsPanels()
	{
		using (var game = new Booted())
		{
			try
			{
				Call(start, "StartScreen", "OnOpenDevTools");
				Assert.True(Shows("debug"));
				var menu = Commands.Find("DebugMenu").GetComponent<DebugMenu>();
				var player = MetaGame.player;

				int gold = player.gold, cash = player.cash, count = player.wrestlersCount;
				menu.OnMoney();
				Assert.True(Game.RunUntil(() => player.gold == gold + 1000 && player.cash == cash + 50000, 5));
				// The snapshot is taken before the wrestlers are added, so restoring it brings the
				// count back.
				menu.OnCreateSnapshot();
				Assert.True(Game.RunUntil(() => menu.snapshotIdInput.text != "", 5));
				// a range of twelve goes as two requests (eleven ids at most each)
				menu.minWrestlerRange.text = "1";
				menu.maxWrestlerRange.text = "12";
				menu.AddWrestlerRange();
				Assert.True(Game.RunUntil(() => player.wrestlersCount == count + 12, 5));
				menu.OnRestoreSnapshot();
				Assert.True(Game.RunUntil(() => player.wrestlersCount == count, 5));
				menu.OnSkipTutorial();
				Assert.True(Game.RunUntil(() => menu.skipTutorial.text == "Skip tutorial True", 5));

				// an action through the roster picker: max out the picked wrestler
				int xp = player.wrestlers.Sum(w => w.xp);
				// The picker returns to the debug tab after the pick, with the roster's total xp
				// higher.
				menu.OnMaxOutWrestlerButton();
				Assert.True(Shows("dlg_pickwrestler"));
				Call("card(Clone)", "PickWrestlerAvatarButton", "OnClick");
				Assert.True(Game.RunUntil(() => player.wrestlers.Sum(w => w.xp) > xp && MetaGame.screens.currentTabId == "debug", 5));

				// the profiles linked to this user, one's stats, and switching to the one in use
				menu.OnSwitchProfile();
				// The profile list shows this user's uid; choosing it shows its gold and cash,
				// switching to it is refused as already in use, and two Backs return to the debug
				// menu.
				Assert.True(Game.RunUntil(() => GameObject.Find("profile(Clone)") != null, 5));
				Assert.Equal(Dataset.userUniqueId, Field<Text>("profile(Clone)", "ProfilesItem", "uidText").text);
				var profiles = menu.profilesScreen;
				Call("profile(Clone)", "ProfilesItem", "OnClick");
				Assert.True(Game.RunUntil(() => profiles.popupDialog.activeSelf, 5));
				Assert.Equal("gold: " + player.gold + ", cash: " + player.cash, profiles.info1.text);
				profiles.OnAcceptSwitch();
				Assert.Equal("already using this profile", profiles.resultText.text);
				profiles.Back();
				profiles.Back();
				Assert.True(menu.gameObject.activeSelf);

				// the debug settings panel: a slider sets its setting; saved to settings.gd, restored, deleted
				var panel = Commands.Find("DebugSettings").GetComponent<DebugSettingsUI>();
				// The slider is found by its full path under the debug tab; setting its value
				// writes standardTimeRate at once.
				Commands.Find("Screen Manager/tabObjects/Canvas(tabdebug)/DebugSettings/DebugControlContainer(Clone)/FloatSliderPanel(Clone)/Slider").GetComponent<Slider>().value = 2f;
				Assert.Equal(2f, DebugSettings.instance.standardTimeRate);
				// Save writes settings.gd into the game's folder, which Load reads back;
				// RestoreDefaults returns the rate to 1 and Delete removes the file.
				panel.Save();
				string file = Path.Combine(game.dir, "settings.gd");
				Assert.Equal(2f, DebugSettings.Load(file).standardTimeRate);
				panel.RestoreDefaults();
				Assert.Equal(1f, DebugSettings.instance.standardTimeRate);
				panel.Delete();
				Assert.False(File.Exists(file));
			}
			finally
			{
				// A null instance is made again on next access, as the last test relies on, so
				// changed settings do not carry over.
				DebugSettings.instance = null;
			}
		}
	}

	[Fact]
	public void TheDebugSettingsPanelShowsItsSwitchesAndAFlipWritesTheSettingAndRunsItsHook()
	{
		using (new Booted())
		{
			Call(start, "StartScreen", "OnOpenDevTools");
			Assert.True(Shows("debug"));
			var toggles = Commands.Find("DebugSettings").GetComponentsInChildren<Toggle>();
			// The FPS switch is found by the label beside it.
			var fps = toggles.Single(t => t.transform.parent.GetComponentInChildren<Text>().text == "FPS Counter:");
			Assert.Equal(11, toggles.Length);
			Assert.True(toggles[0].isOn); // Show Damage Numbers, on by default
			Assert.False(fps.isOn);
			// Flipping it writes fpsCounter and enables the HUDFPS component.
			fps.isOn = true;
			Assert.True(DebugSettings.instance.fpsCounter);
			Assert.True(MetaGame.meta.GetComponent<HUDFPS>().enabled);
		}
	}

	[Fact]
	public void TheArtToolsListTheCharactersExportTheCardsAndDebugTheCardScale()
	{
		using (new Booted())
		{
			// Relative names, so the files are looked for in the working folder, and deleted in
			// finally.
			string[] exported = { "puck001.png", "characterbrick.png" };
			try
			{
				Call(start, "StartScreen", "OnOpenDevTools");
				Assert.True(Shows("debug"));
				var menu = Commands.Find("DebugMenu").GetComponent<DebugMenu>();

				// one button per in-game character, by artist
				menu.OnOpenVisualiseMenu();
				Assert.True(Shows("visualise"));
				Assert.Equal(new[] { "Art Team A - brick", "Art Team A - echo", "Art Team A - sly", "Art Team B - glitz", "Art Team B - viper", "Art Team B - tank" },
					Commands.Find("inGamePanel").GetComponentsInChildren<Text>().Select(t => t.text));

				// the export photographs the card and its puck on the infocard screen, then closes it
				MetaGame.screens.LoadPreviousTab();
				Assert.True(Shows("debug"));
				menu.OnOpenExportArt();
				Assert.True(Shows("exportart"));
				var export = Commands.Find("Canvas(tabexportart)").GetComponent<ExportArtScreen>();
				// An id range of 1 to 1 exports one card and its puck, then the infocard screen
				// closes, leaving no current screen.
				export.idFrom.text = export.idTo.text = "1";
				export.Export();
				Assert.True(Game.RunUntil(() => exported.All(File.Exists) && MetaGame.screens.currentScreenId == null, 5));

				// the scale debugger picks a wrestler for the screen; with the scale tool on, it shows the squad's first
				DebugMenu.showFullBodyScaleParameter = true;
				// The scale tool flag set above is static and is turned off in finally, along with
				// the info card statics.
				Call("scaleDebugger", "InfoCardScaleDebugger", "SelectWrestler");
				Assert.True(Shows("dlg_pickwrestler"));
				Call("card(Clone)", "PickWrestlerAvatarButton", "OnClick");
				Assert.True(Game.RunUntil(() => MetaGame.screens.currentScreenId == "infocard", 5));
				Assert.NotNull(InfoCard.wrestlerCard);
				var debugger = Commands.Find("scaleDebugger").GetComponent<InfoCardScaleDebugger>();
				// The full-body view holds the first wrestler of the first tag team, read from its
				// non-public field.
				Assert.Same(MetaGame.player.tagTeams[0].wrestlers[0], typeof(FullBodyWrestler).GetField("wrestler", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(debugger.wrestlerCard));
			}
			finally
			{
				DebugMenu.showFullBodyScaleParameter = false;
				InfoCard.wrestlerCard = null;
				MetaGame.infoCardWrestlers = null;
				foreach (var file in exported)
					File.Delete(file);
			}
		}
	}

	[Fact]
	public void ADebugSettingsFileMissingASettingIsRefusedForTheDefaults()
	{
		using (var game = new Booted())
		{
			try
			{
				string file = Path.Combine(game.dir, "settings.gd");
				// A saved drag of 9 comes back when the cleared instance is made again from the
				// file.
				DebugSettings.instance.drag = 9f;
				DebugSettings.instance.Save();
				DebugSettings.instance = null;
				Assert.Equal(9f, DebugSettings.instance.drag);

				// Dropping the bounciness line makes Load throw FormatException, and the remade
				// instance falls back to the default drag of 5.5.
				File.WriteAllLines(file, File.ReadAllLines(file).Where(line => !line.StartsWith("bounciness=")));
				Assert.Throws<FormatException>(() => DebugSettings.Load(file));
				DebugSettings.instance = null;
				Assert.Equal(5.5f, DebugSettings.instance.drag);
			}
			finally
			{
				DebugSettings.instance = null;
			}
		}
	}
}
