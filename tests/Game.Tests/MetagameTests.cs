/*
 * Drives the meta-game screens end to end and checks the rules behind them. Each test runs inside
 * a Booted scope and first reaches a screen through the helpers (ToMap, then ToSquad, then
 * MyWrestlers). It then presses the widgets' own handlers and polls Game.RunUntil until the tab,
 * screen or player state changes. Server-side state changes go through Execute, which sends a
 * userData command and waits for its reply. The rules tests build WrestlerCard and TagTeamCard
 * values directly and query them without any screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brameren;
using Play;
using UnityEngine;
using Xunit;
using Filter = PickWrestlerFilter.Filter;
using Object = UnityEngine.Object;

// The map, the squad, the roster picker and the wrestler cards, booted against the server stand-in.
public class MetagameTests
{
	// ------------------------------------------------------------------ jobs

	[Fact]
	public void TheMapShowsTheBoutsByProgressAndTheBossTauntLeadsToTheSquad()
	{
		// Every screen, command and assertion below happens before the Booted scope is disposed.
		using (new Booted())
		{
			var map = ToMap();
			// Named searches inactive children as well, so this button is found whether or not it
			// is shown. Its lock is on because no boss has been beaten yet.
			var restricted = Named<MapButton>(map.gameObject, "Restricted");
			Assert.True(restricted.lockedIndicator.activeSelf);
			Assert.StartsWith("Sly's Trap", map.selectedWidget.titleProgress.text);
			// Paging to the next match reaches one that is still locked, so the locked panel and
			// header replace the bout title.
			map.OnNextMatchClick();
			Assert.True(map.locked.activeSelf);
			Assert.Equal("LOCATION LOCKED", map.selectedWidget.headerPlainText.text);
			map.OnPreviousMatchClick();

			// With its defaults, RoundEnd wins bout 3 of match 0, which is Sly's Trap
			// (BoutDef.Find(0, 3) in the unlock test). The map is then paged away and back before
			// the Restricted lock is checked again.
			RoundEnd(true);
			map.OnNextMatchClick();
			map.OnPreviousMatchClick();
			Assert.False(restricted.lockedIndicator.activeSelf);
			map.OnMapSelection(Named<MapButton>(map.gameObject, "Boss"));
			Assert.StartsWith("The Warden", map.selectedWidget.titleProgress.text);
			// Previous and next bout step through the selected match's bouts. Stepping back from
			// the Warden shows Sly's Trap, and stepping forward returns to the Warden.
			map.selectedWidget.OnPreviousBout();
			Assert.StartsWith("Sly's Trap", map.selectedWidget.titleProgress.text);
			map.selectedWidget.OnNextBout();

			// On a boss bout, the right title button first shows the boss taunt. Squad selection
			// opens only after TauntContinuePressed dismisses it.
			MetaGame.screens.OnRightTitleButton();
			Assert.True(map.taunt.gameObject.activeSelf);
			Assert.Equal("Nobody leaves.", map.taunt.tauntText.text);
			map.TauntContinuePressed();
			// RunUntil returns false if the condition never holds within its limit, and the assert
			// then fails.
			Assert.True(Game.RunUntil(() => MetaGame.screens.currentTabId == "squadselection", 5));
		}
	}

	[Fact]
	public void TheLadderChosenAfterTrainingIsTheBoutOfTheSquad()
	{
		using (new Booted())
		{
			// Selecting Training and then Ladder leaves Ladder selected, so the squad screen
			// titles itself with the ladder's first rung.
			var map = ToMap();
			map.OnMapSelection(Named<MapButton>(map.gameObject, "Training"));
			map.OnMapSelection(Named<MapButton>(map.gameObject, "Ladder"));
			MetaGame.screens.OnRightTitleButton();
			Assert.Equal("Ladder Rung 1", Open<SquadSelection>("squadselection").rightTitle.text);
		}
	}

	[Fact]
	public void TheOlderCardOpensOnTheInspectedCardAndItsScrollPagesThroughTheList()
	{
		using (new Booted())
		{
			// The screen picks up the inspected card once its list is built and then sets the
			// static back to null. The wait below relies on that reset.
			MetaGame.inspectingWrestler = MetaGame.player.FindWrestlerById(2);
			MetaGame.screens.ShowScreen("infocard");
			Assert.True(Game.RunUntil(() => MetaGame.screens.currentScreenId == "infocard", 5));
			var old = Object.FindObjectOfType<InfoCard>();
			// the card screen takes the inspected card (and clears it) once its list is built
			Assert.True(Game.RunUntil(() => MetaGame.inspectingWrestler == null, 2));
			Assert.Equal("VIPER", old.wrestlerName.text);
			// Scrolling fully right pages to the last of the three starting cards.
			old.scroll.horizontalNormalizedPosition = 1;
			Assert.True(Game.RunUntil(() => old.wrestlerName.text == "ECHO", 2), "paged to Echo, shows " + old.wrestlerName.text);

			// opened again on one card, as a long press opens it, it sells that card and not the one it showed before
			Execute("debug add wrestler", j => j.Name("id").Value(8));
			MetaGame.screens.CloseScreen();
			// InfoCard.wrestlerCard chooses the card for the next opening. The sale must remove id
			// 1, not Echo, which the card showed last.
			InfoCard.wrestlerCard = MetaGame.player.FindWrestlerById(1);
			MetaGame.screens.ShowScreen("infocard");
			Assert.True(Game.RunUntil(() => MetaGame.screens.currentScreenId == "infocard", 5));
			Game.Frames(2);
			old.OnSellButton();
			old.popup.OnAccept();
			Assert.True(Game.RunUntil(() => MetaGame.player.wrestlersCount == 3, 5), "a card is sold");
			Assert.Null(MetaGame.player.FindWrestlerById(1));
			Assert.NotNull(MetaGame.player.FindWrestlerById(3));
		}
	}

	[Fact]
	public void ASwapMeetsTheBoutsPowerIsSavedAndStartingAsksForTheArena()
	{
		using (new Booted())
		{
			// Def 4 makes a fourth card that is free to swap into the squad. The Event bout's
			// power requirement then warns that the current squad is too weak.
			Execute("debug add wrestler", j => j.Name("id").Value(4));
			var map = ToMap();
			map.OnMapSelection(Named<MapButton>(map.gameObject, "Event"));
			MetaGame.screens.OnRightTitleButton();
			var squad = Open<SquadSelection>("squadselection");
			Assert.True(squad.dialogPowerRequirementWarning.gameObject.activeSelf);
			Assert.Equal("TEAM TOO WEAK", squad.dialogPowerRequirementWarning.titleText.text);
			squad.dialogPowerRequirementWarning.OnAccept();

			// Slot 1 opens the picker. Its first card is the new Brick Wall, and picking it
			// returns to squad selection.
			squad.slots[1].OnClick();
			var cards = Cards(Open<PickWrestler>("dlg_pickwrestler"), 3);
			Assert.Equal("Brick Wall", cards[0].wname.text);
			cards[0].OnClick();
			Assert.True(Game.RunUntil(() => MetaGame.screens.currentTabId == "squadselection", 5));
			Assert.Equal(540, MetaGame.player.selectedTagTeam.combinedPowerWithBonus);
			var saved = new List<int>();
			// The profile section's "w" list holds the squad's card ids in slot order. The new
			// card's id is looked up by def because the server assigns it.
			MetaGame.meta.userData.GetSection("profile").Get("w", saved);
			Assert.Equal(new[] { 1, MetaGame.player.FindWrestlerByDef("4").id, 3 }, saved);

			// Starting sends the round begin and then loads the SPArena2D level. The round's bout
			// is the selected Daily Event.
			squad.StartMiniGame();
			Assert.True(Game.RunUntil(() => Application.loadedLevelName == "SPArena2D", 5), "round begin, then the arena");
			Assert.Equal("Daily Event", MetaGame.round.bout.nameEn);
		}
	}

	[Fact]
	public void MyWrestlersSortByTheOrderKeptInPlayerPrefsAndLockersAreBoughtWithGold()
	{
		using (new Booted())
		{
			Execute("debug add wrestler", j => j.Name("id").Value(12));
			var pick = MyWrestlers(ToSquad());
			// Health, inverted, lists the smallest first. The choice is kept in PlayerPrefs "insp"
			// as the negated filter number, because a negative value marks an inverted sort.
			var dialog = Sort(pick, "SortHealth", true);
			Assert.Equal(new[] { "Echo", "Viper", "Brick", "Queen Kong" }, Cards(pick, 4).Select(c => c.wname.text));
			Assert.Equal("SORTED BY HEALTH", MetaGame.screens.rightButtonText.text);
			Assert.Equal(-(int)Filter.Health, PlayerPrefs.GetInt("insp"));

			// The first locker purchase fails with the starting gold. Adding 100 gold then covers
			// the price of 50, and 20 + 100 - 50 leaves the 70 asserted, so the player starts with
			// 20 gold.
			pick.root.GetComponentInChildren<BtnExpandGym>().OnClick();
			var store = pick.lockerStore;
			store.storeList.GetComponentInChildren<BtnBuyLocker>().OnClick();
			Assert.True(store.insufficientFunds.gameObject.activeSelf);
			store.insufficientFunds.OnCancel();
			Execute("debug add currency", j => j.Name("gold").Value(100).Name("cash").Value(0));
			store.storeList.GetComponentInChildren<BtnBuyLocker>().OnClick();
			Assert.Equal("50", store.confirmPurchase.currencyAmount.text);
			store.confirmPurchase.OnAccept();
			Assert.True(Game.RunUntil(() => MetaGame.player.maxWrestlers == 15, 5));
			Assert.Equal(70, MetaGame.player.gold);
		}
	}

	[Fact]
	public void ACardShowsItsTabsAndPagesThroughTheRosterAndTheOlderCardFlips()
	{
		using (new Booted())
		{
			Execute("debug add wrestler", j => j.Name("id").Value(12));
			var pick = MyWrestlers(ToSquad());
			// A long tap opens the tabbed card. Its tabs are stats (0), promote (1), abilities (2)
			// and info (3).
			Cards(pick, 4)[0].OnLongTap();
			var info = Open<InfoCardTabController>("infocard");
			var card = Card(info);
			Assert.Equal("Queen Kong", card.wname.text);
			Assert.Equal("380", ((InfoCardTabStats)card.tabs[0]).power.text);
			info.OnToggleAbilities(true);
			Assert.Equal("FINAL FURY", ((InfoCardTabAbilities)card.tabs[2]).abilityContainers[0].abilityName.text);
			info.OnToggleInfo(true);
			Assert.Equal("OSLO, NORWAY", ((InfoCardTabInfo)card.tabs[3]).locationName.text);
			// The next button pages to the roster's second card and keeps the info tab (3) open.
			card.OnNextButton();
			Assert.Equal("2 of 4", MetaGame.screens.rightText.text);
			Assert.True(card.tabs[3].gameObject.activeSelf);
			Assert.NotEqual("Queen Kong", card.wname.text);

			// The older card screen shows one of the roster's cards with its name in upper case.
			// OnInfo flips it so that only the back shows, with the same name.
			MetaGame.screens.ShowScreen("infocard");
			Assert.True(Game.RunUntil(() => MetaGame.screens.currentScreenId == "infocard", 5));
			Game.Frames(2);
			var old = Object.FindObjectOfType<InfoCard>();
			Assert.Contains(old.wrestlerName.text, MetaGame.player.wrestlers.Select(w => w.def.nameEn.ToUpper()));
			old.OnInfo();
			Assert.True(old.back.activeSelf && !old.front.activeSelf);
			Assert.Equal(old.wrestlerName.text, old.backName.text);
		}
	}

	[Fact]
	public void ASoldWrestlerLeavesTheRosterForItsSalePrice()
	{
		using (new Booted())
		{
			Execute("debug add wrestler", j => j.Name("id").Value(8));
			var pick = MyWrestlers(ToSquad());
			Cards(pick, 4).Single(c => c.wname.text == "Tank").OnClick();
			var info = Open<InfoCardTabController>("infocard");
			var stats = (InfoCardTabStats)Card(info).tabs[0];
			// Tank sells for 24 cash. The final 524 means the player starts with 500 cash.
			Assert.Equal("24", stats.sellPrice.text);
			stats.OnSell();
			Assert.Contains("Tank", info.sellDialog.currencyText.text);
			info.sellDialog.OnConfirm();
			Assert.True(Game.RunUntil(() => MetaGame.screens.currentTabId == "dlg_pickwrestler", 5));
			Assert.Equal(3, MetaGame.player.wrestlersCount);
			Assert.Equal(524, MetaGame.player.cash);
		}
	}

	[Fact]
	public void ANeutralWrestlerWithItsBeltEquippedChoosesItsAlignmentAndThePromotionIsRevealed()
	{
		using (new Booted())
		{
			// Maxing out card 3 and granting belt 1 satisfy every promotion reason but the belt
			// choice. Card 3 sits in squad slot 2, so that slot shows the promotion mark.
			Execute("debug max out wrestler", j => j.Name("id").Value(3));
			Execute("debug grant belt", j => j.Name("bid").Value(1));
			var squad = ToSquad();
			Assert.True(squad.slots[2].promotion.gameObject.activeSelf);
			squad.slots[2].ShowInfoCardPromotion();
			var promote = (InfoCardTabPromote)Card(Open<InfoCardTabController>("infocard")).tabs[1];
			Assert.False(promote.promoteButton.interactable);
			Assert.Equal("NO BELT SELECTED", promote.beltTitle.text);

			// Choosing the belt goes through the belts screen and back. The card page is rebuilt
			// on return, so the promote tab is fetched again.
			promote.OnBeltButton();
			var belts = Open<BeltsOverview>("belts");
			belts.list.GetComponentsInChildren<BeltItem>().Single().OnClick();
			belts.popup.OnAccept();
			promote = (InfoCardTabPromote)Card(Open<InfoCardTabController>("infocard")).tabs[1];
			Assert.True(promote.promoteButton.interactable);
			Assert.Equal("Backyard Belt", promote.beltTitle.text);

			// Promotion asks for confirmation and then an alignment. Face renames Echo to Bright
			// Echo after the stinger's animation runs for 1.5 s.
			promote.OnPromoteButtonClick();
			promote.dialog.OnAccept();
			Open<AlignmentSelection>("alignmentselection").OnFaceSelection();
			Assert.True(Game.RunUntil(() => MetaGame.screens.currentScreenId == "tabpromotionstinger", 5));
			var stinger = Object.FindObjectOfType<PromotionStinger>();
			Game.Frames(2);
			Assert.Equal("Echo", stinger.wrestlerInfo.wrestlername.text);
			stinger.OnStartPromotionClick();
			Game.Run(1.5f);
			Assert.Equal("Bright Echo", stinger.wrestlerInfo.wrestlername.text);
			Assert.Equal(WrestlerAlignment.Face, MetaGame.player.FindWrestlerById(3).alignment);
		}
	}

	[Fact]
	public void AKnockedOutWrestlerRecoversFreeOnceThenForItsCost()
	{
		using (new Booted())
		{
			// A lost round with card 1 knocked out. The first recovery uses the one free revive,
			// which leaves zero.
			RoundEnd(false, 1);
			var slot = ToSquad().slots[0];
			var brick = MetaGame.player.FindWrestlerById(1);
			Assert.True(brick.knockedOut && slot.recoverButton.activeSelf);
			slot.OnRecoverClick();
			Assert.True(Game.RunUntil(() => !brick.knockedOut, 5));
			Assert.Equal(0, MetaGame.player.freeRevives);

			// A second knockout of the same card costs 3 gold, and 20 - 3 leaves 17.
			RoundEnd(false, 1);
			slot.OnRecoverClick();
			Assert.True(slot.confirmPurchase.gameObject.activeSelf);
			Assert.Equal("3", slot.confirmPurchase.currencyAmount.text);
			slot.confirmPurchase.OnAccept();
			Assert.True(Game.RunUntil(() => !brick.knockedOut, 5));
			Assert.Equal(17, MetaGame.player.gold);
		}
	}

	[Fact]
	public void BoostsBoughtInTheStoreAreGivenToASquadWrestler()
	{
		using (new Booted())
		{
			var squad = ToSquad();
			squad.slots[0].OnConsumableClick();
			// These tabs are found by type name only, and their handlers are reached through
			// SendMessage.
			var boosts = Open<Component>("store_consumables", "TabStoreConsumables");
			Game.Frames(2);
			var energy = Boost(boosts, "ENERGY DRINK");
			energy.SendMessage("BuyMore");
			var buy = Open<Component>("store_buyconsumables", "TabStoreBuyConsumables");
			Game.Frames(2);
			// Buying the energy drink's first offer costs 5 gold (20 - 5 = 15) and puts "energy"
			// in the inventory.
			buy.transform.Find("list").GetChild(0).SendMessage("OnClick");
			buy.GetComponentInChildren<ConfirmPurchase>().OnAccept();
			Assert.True(Game.RunUntil(() => MetaGame.player.consumablesInventory.ContainsKey("energy"), 5));
			Assert.Equal(15, MetaGame.player.gold);
			buy.SendMessage("Back");

			Assert.True(Game.RunUntil(() => MetaGame.screens.currentTabId == "store_consumables", 5));
			Game.Frames(2);
			// Choosing the bought drink and confirming gives it to squad slot 0, whose power then
			// reads 154.
			Boost(boosts, "ENERGY DRINK").SendMessage("OnSelect");
			boosts.GetComponentInChildren<ConfirmConsumableDialog>().OnConfirm();
			Assert.True(Game.RunUntil(() => MetaGame.screens.currentTabId == "squadselection", 5));
			Assert.Equal("energy", MetaGame.player.selectedTagTeam.wrestlers[0].consumable.id);
			Assert.Equal(154, MetaGame.player.selectedTagTeam.wrestlers[0].power);
		}
	}

	// ------------------------------------------------------------------ rules

	[Fact]
	public void SquadPowerSumsTheTeamAndAMatchedAlignmentAddsItsBonus()
	{
		using (new Booted())
		{
			// Cards built with no owner. Defs 1 and 8 sum to 280, and adding def 4 makes 540 with
			// a 0.1 alignment bonus, which adds 54. Replacing the third card with def 3 removes
			// the bonus.
			var team = new TagTeamCard();
			team.SetWrestler(0, Card("1"));
			team.SetWrestler(1, Card("8"));
			Assert.Equal(280, team.combinedPower);
			Assert.Equal(0f, team.GetAlignmentBonus());
			team.SetWrestler(2, Card("4"));
			Assert.Equal(0.1f, team.GetAlignmentBonus());
			Assert.Equal(540 + 54, team.combinedPowerWithBonus);
			team.SetWrestler(2, Card("3"));
			Assert.Equal(0f, team.GetAlignmentBonus());

			// AddWrestler fills the next free slot. Defs 2, 9 and 5 share an alignment and so earn
			// the same 0.1 bonus.
			var heels = new TagTeamCard();
			foreach (var id in new[] { "2", "9", "5" })
				heels.AddWrestler(Card(id));
			Assert.Equal(0.1f, heels.GetAlignmentBonus());

			// Daily bout (0, 6) has a power requirement that the heel team meets and the mixed
			// team does not.
			var daily = BoutDef.Find(0, 6);
			Assert.False(team.IsMeetingMinMaxPowerRequirement(daily));
			Assert.True(heels.IsMeetingMinMaxPowerRequirement(daily));
		}
	}

	[Fact]
	public void SortOrdersPutTheLargestFirstAndTheInvertedToggleTheSmallestAndAreKeptSigned()
	{
		using (new Booted())
		{
			// Card 1 gets the most xp and card 8 the most fans, so those two lead the Level,
			// Recent and Fans sorts. Filter.None keeps the input order.
			var cards = new[] { "1", "2", "3", "12", "8" }.Select(id => Card(id)).ToList();
			cards[0].xp = 100000;
			cards[4].fans = 50;
			var filter = new GameObject("filter").AddComponent<PickWrestlerFilter>();
			Func<Filter, bool, string[]> sorted = (f, inverted) => filter.GetSortedResult(cards, f, inverted).Select(c => c.def.id).ToArray();
			Assert.Equal(new[] { "1", "2", "3", "12", "8" }, sorted(Filter.None, false));
			Assert.Equal("12", sorted(Filter.Power, false)[0]);
			Assert.Equal("12", sorted(Filter.Tier, false)[0]);
			Assert.Equal("1", sorted(Filter.Level, false)[0]);
			Assert.Equal("1", sorted(Filter.Recent, false)[0]);
			Assert.Equal(new[] { "3", "2", "8", "1", "12" }, sorted(Filter.Health, true));
			Assert.Equal("3", sorted(Filter.Charisma, false)[0]);
			Assert.Equal("8", sorted(Filter.Charisma, false)[4]);
			Assert.Equal(new[] { "3", "2", "1", "8", "12" }, sorted(Filter.Weight, true));
			Assert.Equal("8", sorted(Filter.Fans, false)[0]);
			Assert.Equal("3", sorted(Filter.Alignment, false)[0]);

			// With a two-entry order, SelectNextFilter from Level (the last entry) wraps to Power.
			// A filter outside the order, such as Fans, and index -1 both read as none.
			filter.order = new[] { Filter.Power, Filter.Level };
			filter.names = new[] { "Power", "Level" };
			filter.SetSelectedFilter(Filter.Level, false);
			filter.SelectNextFilter();
			Assert.Equal("Power", filter.GetFilterName());
			filter.SetSelectedFilter(Filter.Fans, true);
			Assert.Equal("NONE", filter.GetFilterName());
			Assert.Equal(Filter.None, filter.GetFilterForIndex(-1));

			// Save writes an inverted filter as its negated number. Load turns the sign back into
			// the inverted flag and the magnitude into the filter, so Weight inverted comes back
			// as Weight plus true.
			var kept = new FilterSelection { tagTeamFilter = (int)Filter.Weight, tagTeamFilterInverted = true, inspectionFilter = (int)Filter.Tier };
			kept.Save();
			var loaded = new FilterSelection();
			loaded.Load();
			Assert.Equal(-(int)Filter.Weight, PlayerPrefs.GetInt("tag"));
			Assert.Equal((int)Filter.Weight, loaded.tagTeamFilter);
			Assert.True(loaded.tagTeamFilterInverted);
			Assert.Equal((int)Filter.Tier, loaded.inspectionFilter);
			Assert.False(loaded.inspectionFilterInverted);
		}
	}

	[Fact]
	public void ThePickerLeavesOutTheComparedCardAndADisabledCardSaysWhy()
	{
		using (new Booted())
		{
			// ToMap is called only to boot the screens. ShowTab's callback sets the picker's
			// static options before the tab builds its list.
			ToMap();
			var brick = MetaGame.player.FindWrestlerById(1);
			MetaGame.screens.ShowTab("dlg_pickwrestler", go => {
				PickWrestler.compareWrestler = brick;
				PickWrestler.pickEmpty = true;
				PickWrestler.showLockers = true;
				PickWrestler.disabledFilterCallback = (WrestlerCard w, out string message) => { message = "Not this one"; return w.def.id == "2"; };
			});
			var pick = Open<PickWrestler>("dlg_pickwrestler");
			// The compared card (Brick) is left out of the three owned cards, which leaves two.
			// One locker button shows for each place left in the roster.
			var cards = Cards(pick, 2);
			Assert.DoesNotContain(cards, c => c.wname.text == "Brick");
			Assert.Equal(MetaGame.player.maxWrestlers - 3, pick.root.GetComponentsInChildren<BtnLocker>().Length);
			// The callback disables def 2 (Viper), so clicking it opens the popup with the
			// callback's message instead of picking.
			cards.Single(c => c.wname.text == "Viper").OnClick();
			Assert.True(pick.popupDialog.gameObject.activeSelf);
			Assert.Equal("Not this one", pick.popupDialog.message.text);
			// The callback is static, so it is cleared here to keep it out of later tests.
			PickWrestler.disabledFilterCallback = null;
		}
	}

	[Fact]
	public void BoutsAndLocationsUnlockAsTheBossesAreBeaten()
	{
		using (new Booted())
		{
			var player = MetaGame.player;
			// BoutDef.Find takes the match index and then the bout index. Sly's Trap (0, 3) is
			// match 0's first boss, and until it is won, bout (0, 7) shows as locked and no bout
			// follows it.
			var sly = BoutDef.Find(0, 3);
			MatchDef match1 = sly.match, match2 = BoutDef.Find(1, 0).match;
			var facesOnly = BoutDef.Find(0, 7);
			Assert.Same(match1, player.GetNextUnlockedMatch());
			Assert.Same(sly, player.GetNextUnlockedBout(match1, BoutType.Boss));
			Assert.True(player.ShowBoutAsLocked(facesOnly));
			Assert.Null(player.GetNextBout(sly));
			Assert.True(match2.locked);

			RoundEnd(true);
			Assert.True(player.IsBoutCompleted(sly));
			Assert.False(player.ShowBoutAsLocked(facesOnly));
			Assert.Same(BoutDef.Find(0, 4), player.GetNextBout(sly));
			Assert.Same(match1, player.GetNextUnlockedMatch());

			// Winning bout 4 completes match 0's boss bouts, which unlocks match 1. Bout (1, 2)
			// still shows as locked.
			RoundEnd(true, 0, 4);
			Assert.True(player.IsBoutTypeCompleted(match1, BoutType.Boss));
			Assert.Same(match2, player.GetNextUnlockedMatch());
			Assert.False(match2.locked);
			Assert.True(player.ShowBoutAsLocked(BoutDef.Find(1, 2)));
		}
	}

	[Fact]
	public void PromotionNeedsFansThenLevelThenATierBelowTheTopThenABeltOfItsTier()
	{
		using (new Booted())
		{
			// CanBePromoted returns the first unmet reason in a fixed order: fans, level, belt,
			// then the belt's tier. It returns null once all four hold.
			var echo = Card("3");
			Assert.Equal("nofans", echo.CanBePromoted());
			echo.fans = MetaGame.meta.GetFansTresholdForTier(1);
			Assert.Equal("nolevel", echo.CanBePromoted());
			echo.xp = 100000;
			Assert.Equal("nobelt", echo.CanBePromoted());
			// CanPromoteWhenBeltAssigned turns true only after the server grants belt 1. Belt 2 is
			// of another tier.
			Assert.False(echo.CanPromoteWhenBeltAssigned());
			Execute("debug grant belt", j => j.Name("bid").Value(1));
			Assert.True(echo.CanPromoteWhenBeltAssigned());
			echo.belt = BeltDef.FindById(2);
			Assert.Equal("wrongbelt", echo.CanBePromoted());
			echo.belt = BeltDef.FindById(1);
			Assert.Null(echo.CanBePromoted());
			Assert.Equal(new[] { "7", "6" }, MetaGame.meta.GetPromotionOptions(echo.def).Select(d => d.id));

			// Tank meets fans and level but is already at the top tier.
			var tank = Card("8");
			tank.fans = 100;
			tank.xp = 100000;
			Assert.Equal("maxtier", tank.CanBePromoted());
		}
	}

	[Fact]
	public void RecoveringCostsByTierTimesKnockedOutAndTimeLeftCapped()
	{
		using (new Booted())
		{
			var brick = Card("1");
			// A knockout just now costs 2 for one knockout and 4 for three. After 5 minutes the
			// three-knockout cost halves to 2, and after 11 minutes the card has recovered.
			brick.knockOutTime = TimeHelper.now;
			brick.numTimesKnockedOut = 1;
			Assert.True(brick.knockedOut);
			Assert.Equal(2, brick.ComputeRecoverCost());
			brick.numTimesKnockedOut = 3;
			Assert.Equal(4, brick.ComputeRecoverCost());
			brick.knockOutTime = TimeHelper.now - 5 * 60 * 1000;
			Assert.Equal(2, brick.ComputeRecoverCost());
			brick.knockOutTime = TimeHelper.now - 11 * 60 * 1000;
			Assert.False(brick.knockedOut);

			// Queen Kong with 20 knockouts costs 20, which is checked as the cap.
			var queen = Card("12");
			queen.knockOutTime = TimeHelper.now;
			queen.numTimesKnockedOut = 20;
			Assert.Equal(20, queen.ComputeRecoverCost());
		}
	}

	// ------------------------------------------------------------------ helpers

	static WrestlerCard Card(string defId)
	{
		// The card has no owner, so changing it never reaches the server or the player's roster.
		return new WrestlerCard(null, WrestlerDef.FindById(defId));
	}

	static void Execute(string command, Action<Json> args)
	{
		// "pending" is only a marker for the reply. The callback overwrites it with the error,
		// which is null on success, so the wait ends only when the command has answered.
		string error = "pending";
		MetaGame.meta.userData.Execute(command, args, (err, res, changes) => error = err);
		Assert.True(Game.RunUntil(() => error != "pending", 5));
		Assert.Null(error);
	}

	/// <summary>A bout of the first match won or lost (the round end the arena sends), with its knocked out.</summary>
	static void RoundEnd(bool win, int knockedOut = 0, int bout = 3)
	{
		// Match 0's round end, with no fan changes and quit and mvp at 0. The ko array holds the
		// one given card id, or stays empty when it is 0.
		Execute("round end", j => {
			j.Name("match").Value(0).Name("bout").Value(bout).Name("win").Value(win ? 1 : 0).Name("quit").Value(0).Name("mvp").Value(0);
			j.Name("fans").BeginArray().EndArray().Name("ko").BeginArray();
			if (knockedOut != 0)
				j.Value(knockedOut);
			j.EndArray();
		});
	}

	/// <summary>Past the tutorial (its Skip and parting words gates cleared on the server), Play: the map.</summary>
	static Map ToMap()
	{
		// Both tutorial gates are cleared first so that Play leads to the map and not to the
		// tutorial. The wait on blockAll keeps later clicks from being swallowed.
		foreach (var gate in new[] { "Skip", "PartingWords" })
			Execute("clear tutorial gate", j => j.Name("id").Value(gate).Name("setting").Value(true));
		Object.FindObjectOfType<StartScreen>().OnPlay();
		var map = Open<Map>("map");
		Assert.True(Game.RunUntil(() => !ScreenManager.blockAll, 5));
		return map;
	}

	static SquadSelection ToSquad()
	{
		// The taunt continue on the map leads to squad selection, here without choosing another
		// bout.
		ToMap().TauntContinuePressed();
		return Open<SquadSelection>("squadselection");
	}

	static PickWrestler MyWrestlers(SquadSelection squad)
	{
		squad.OpenMyWrestlers();
		return Open<PickWrestler>("dlg_pickwrestler");
	}

	static T Open<T>(string tab, string type = null) where T : Component
	{
		// A tab counts as open only when it is current and input is unblocked. Its page is the
		// object named "Canvas(tab" + id + ")". With a type name, Single requires exactly one
		// component of that runtime type.
		Assert.True(Game.RunUntil(() => MetaGame.screens.currentTabId == tab && !ScreenManager.blockAll, 5), tab + " opens");
		var page = GameObject.Find("Canvas(tab" + tab + ")");
		return type == null ? page.GetComponent<T>() : (T)page.GetComponents<Component>().Single(c => c.GetType().Name == type);
	}

	/// <summary>The picker's cards once its list is built, in list order.</summary>
	static PickWrestlerAvatarButton[] Cards(PickWrestler pick, int count)
	{
		// The wait needs exactly the expected number of buttons. The extra 0.1 s lets their text
		// fill in before it is read.
		Assert.True(Game.RunUntil(() => pick.root.GetComponentsInChildren<PickWrestlerAvatarButton>().Length == count, 5));
		Game.Run(0.1f);
		return pick.root.GetComponentsInChildren<PickWrestlerAvatarButton>();
	}

	/// <summary>The card the page builds the frame after it opens.</summary>
	static InfoCardElement Card(InfoCardTabController info)
	{
		// The card element exists only after the page's list is built, so it is polled for.
		Assert.True(Game.RunUntil(() => info.list.GetComponentInChildren<InfoCardElement>() != null, 5));
		return info.list.GetComponentInChildren<InfoCardElement>();
	}

	static PickFilterDialog Sort(PickWrestler pick, string button, bool inverted)
	{
		// The right title button opens the sort dialog. The inverted toggle is set before the
		// button is chosen because choosing applies the sort and closes the dialog, and the 0.2 s
		// lets the list rebuild.
		MetaGame.screens.OnRightTitleButton();
		var dialog = pick.filterDialogTemplate;
		dialog.inverted.isOn = inverted;
		dialog.OnFilterSelection(dialog.buttons.Single(b => b.name == button));
		Assert.True(Game.RunUntil(() => !dialog.gameObject.activeSelf, 5));
		Game.Run(0.2f);
		return dialog;
	}

	static GameObject Boost(Component boosts, string name)
	{
		// The entry is the parent of the Text named "*displayName" that carries the given name.
		// Messages sent to it reach the entry's handlers.
		return boosts.transform.Find("list").GetComponentsInChildren<UnityEngine.UI.Text>().Single(t => t.name == "*displayName" && t.text == name).transform.parent.gameObject;
	}

	static T Named<T>(GameObject root, string name) where T : Component
	{
		// Inactive objects are included, and Single fails unless exactly one child has the name.
		return root.GetComponentsInChildren<T>(true).Single(c => c.name == name);
	}
}
