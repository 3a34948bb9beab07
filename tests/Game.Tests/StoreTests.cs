/*
 * Drives the store screens through their own handlers and checks balances against the server's
 * replies: pack drafts, cash and gold purchases, the promotion pack offer, the sponsor gift board
 * and the reward inbox. Each screen test first passes the tutorial and opens the map through
 * OpenFromMap, then reaches non-public members of internal screen classes by name through Field
 * and Invoke. Game.RunUntil waits on each server round trip with a time limit, so a request that
 * never completes fails an assertion instead of hanging. The rules tests call the same classes
 * directly, with in-memory tables or reflection.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Brameren;
using Play;
using UnityEngine;
using Xunit;

// Packs, stores, the promotion pack offer, the sponsor gifts and the inbox, booted against the server stand-in.
public class StoreTests
{
	// ------------------------------------------------------------------ jobs

	[Fact]
	public void PackDraftIsPaidInItsCurrencyAndRevealsTheWrestler()
	{
		using (new Booted())
		{
			var page = OpenFromMap("gacha");
			var gacha = page.GetComponent<GachaList>();
			// the Pro Pack costs 40 gold, more than the new player's 20
			Named<GachaItem>(page, "GachaSuper(Clone)").OnClickSingleGacha();
			// With too little gold the insufficient-funds dialog opens instead of the purchase
			// confirmation; cancelling it leaves the page ready for the next pack.
			Assert.True(gacha.insufficientFunds.gameObject.activeSelf);
			gacha.insufficientFunds.OnCancel();

			int cash = MetaGame.player.cash;
			Named<GachaItem>(page, "GachaBasic(Clone)").OnClickSingleGacha();
			gacha.confirmPurchase.OnAccept();
			Assert.True(Game.RunUntil(() => GameObject.Find("wrestler1") != null, 10), "the drafted wrestler lies face down");
			// The Basic Pack is paid in cash: 100 leaves the cash balance once the draft has come
			// back.
			Assert.Equal(cash - 100, MetaGame.player.cash);
			var card = MetaGame.gachaWrestlers.Single();
			var slot = GameObject.Find("wrestler1").GetComponent<GachaWrestler>();
			slot.OnClick();
			slot.OnClick();
			var stinger = Object.FindObjectOfType<GachaStinger>();
			Assert.Equal(card.def.nameEn, stinger.wrestlerInfo.wrestlername.text);
			// 1.6 seconds of game time pass before the duplicate panel is read; it shows exactly
			// when the drafted card already had duplicates.
			Game.Run(1.6f);
			Assert.Equal(card.dupes > 0, stinger.duplicatedWrestlerPanel.gameObject.activeSelf);
			stinger.OnCloseReveal();
			Assert.Equal(card.dupes == 0, GameObject.Find("ShareToFacebook") != null);
		}
	}

	[Fact]
	public void CashIsBoughtWithGoldAndGoldFromThePhonesStoreDoesNotGoThrough()
	{
		using (new Booted())
		{
			var header = Object.FindObjectOfType<PlayerProfileHeader>();
			var store = header.currencyStore;
			// The expected balances come from this store item's amount and cost, so the first
			// button of the cash list has to be this same item.
			var item = StoreItemDef.FindBySku("se.brameren.tmh.cash.large");
			int gold = MetaGame.player.gold, cash = MetaGame.player.cash;
			header.OnBuyCash();
			store.cashStoreList.transform.GetChild(0).GetComponent<BuyCashButton>().OnClick();
			store.confirmPurchase.OnAccept();
			Assert.True(Game.RunUntil(() => MetaGame.player.cash == cash + item.amount, 5));
			Assert.Equal(gold - item.cost, MetaGame.player.gold);
			store.errorDialog.OnAccept();

			// no gold left for more cash: the gold store, where the phone's store makes no purchase
			header.OnBuyCash();
			store.cashStoreList.transform.GetChild(0).GetComponent<BuyCashButton>().OnClick();
			store.insufficientFunds.OnAccept();
			Assert.True(store.goldStore.activeInHierarchy);
			store.goldStoreList.transform.GetChild(0).GetComponent<BuyGoldButton>().OnClick();
			// The gold store goes through the phone's store, which completes no purchase here: the
			// error dialog appears and gold stays where the cash purchase left it.
			Assert.True(Game.RunUntil(() => store.errorDialog.gameObject.activeSelf, 5));
			Assert.Equal("Error making purchase.", store.errorDialog.message.text);
			Assert.Equal(gold - item.cost, MetaGame.player.gold);
		}
	}

	[Fact]
	public void PromotionPackIsOfferedPastItsBoutAndItsPurchaseDoesNotGoThrough()
	{
		using (new Booted())
		{
			// Unlocking all matches puts the player past the pack's trigger bout, which is what
			// lets the map offer it.
			Execute("debug unlock all matches");
			OpenFromMap(null);
			Assert.True(Game.RunUntil(() => GameObject.Find("PackDialog") != null, 5), "the map offers the pack");
			var dialog = GameObject.Find("PackDialog").GetComponent<PackDialog>();
			Assert.Equal("Starter Offer", PackDialog.promotionPack.nameEn);
			dialog.OnClick();
			Assert.True(Game.RunUntil(() => dialog.errorDialog.gameObject.activeInHierarchy, 5));
			Assert.Equal("Error making purchase.", dialog.errorDialog.message.text);
			// A failed purchase claims nothing, and the pack's background is still on the map
			// after the error is dismissed.
			Assert.Empty(MetaGame.player.claimedPromotionPacks);
			dialog.errorDialog.OnAccept();
			Assert.NotNull(GameObject.Find("promotionPack/background"));
		}
	}

	[Fact]
	public void SponsorGiftsAreOpenedBoughtAndRenewed()
	{
		using (new Booted())
		{
			var page = OpenFromMap("dailyreward");
			var tab = DailyReward(page);
			var list = (GameObject)Field(tab, "list");
			// the new player's board: 41 of its 42 gifts opened; the last one is the board's wrestler
			Assert.Equal(41, list.GetComponentsInChildren<Transform>().Count(t => t.name == "alreadyOpened"));
			// The board's last gift is the wrestler named by dailyRewardWrestlerID; picking it
			// adds that wrestler to the roster.
			string wrestler = WrestlerDef.FindById(MetaGame.player.dailyRewardWrestlerID).nameEn;
			Pick(tab, 0);
			Assert.Equal(wrestler, WrestlerReveal.wrestler.def.nameEn);
			Assert.Contains(MetaGame.player.wrestlers, w => w.def.nameEn == wrestler);

			// the emptied board was renewed; the two free gifts left, then the wait for the next
			Pick(tab, 1);
			Pick(tab, 2);
			// The countdown reads 23:59, so it began within the last minute, at these picks.
			Assert.StartsWith("NEXT FREE GIFT: 23:59:", ((UnityEngine.UI.Text)Field(tab, "nextFree")).text);
			int gold = MetaGame.player.gold;
			// The gift at index 3 is bought: gold drops by dailyRewardCost and rises by the gift's
			// amount only when the earned code is g, e.g. a cost of 5 and a gold gift of 12 leave
			// the balance 7 higher.
			Pick(tab, 3);
			var gift = (UnityEngine.UI.Text)Field(list.transform.GetChild(3).GetComponents<Component>().First(c => c.GetType().Name == "DailyReward"), "amountText");
			int won = MetaGame.player.earnedDailyRewards.Last() == "g" ? int.Parse(gift.text) : 0;
			Assert.Equal(gold - MetaGame.meta.dailyRewardCost + won, MetaGame.player.gold);

			gold = MetaGame.player.gold;
			// The reset goes through its confirmation; it costs dailyRewardResetCost and empties
			// the earned list.
			Invoke(tab, "OnResetDailyRewards");
			((ConfirmPurchase)Field(tab, "confirmPurchase")).OnAccept();
			Assert.True(Game.RunUntil(() => MetaGame.player.earnedDailyRewards.Count == 0, 5));
			Assert.Equal(gold - MetaGame.meta.dailyRewardResetCost, MetaGame.player.gold);
			((PopupDialog)Field(tab, "errorDialog")).OnAccept();

			// once the wait is over the board asks for new free gifts
			Execute("debug reset daily reward date");
			Assert.True(Game.RunUntil(() => ((UnityEngine.UI.Text)Field(tab, "freeLeft")).text == "3 FREE GIFTS LEFT", 5));
		}
	}

	[Fact]
	public void InboxRewardIsClaimedOnce()
	{
		using (new Booted())
		{
			var page = OpenFromMap("rewardinbox");
			var inbox = page.GetComponent<RewardInbox>();
			var row = Rows(inbox).Single();
			// The amount is red while the reward is unclaimed and turns grey once it is claimed.
			Assert.Contains("<color=#FF0000>10</color>", row.messageHeader.text);
			int gold = MetaGame.player.gold;
			row.OnClaim();
			Assert.True(Game.RunUntil(() => MetaGame.player.gold == gold + 10, 5));
			Assert.Equal("CLAIMED", row.claimButtontext.text);
			Assert.False(row.claimButton.interactable);
			Assert.Contains("<color=#333333>10</color>", row.messageHeader.text);

			// A second claim of the same message gets the expired popup; after one frame the row
			// is gone and the gold has been paid only once.
			row.OnClaim();
			Assert.True(Game.RunUntil(() => inbox.popup.gameObject.activeSelf, 5));
			Assert.Equal("MESSAGE EXPIRED", inbox.popup.titleText.text);
			inbox.popup.OnAccept();
			Game.Frames(1);
			Assert.Empty(Rows(inbox));
			Assert.True(inbox.emptyBoxMessage.activeSelf);
			Assert.Equal(gold + 10, MetaGame.player.gold);
		}
	}

	// ------------------------------------------------------------------ rules

	[Fact]
	public void GachaDuplicatesAreHandedOutAfterTheNewCopy()
	{
		using (new Booted())
		{
			// AddGachaWrestler is non-public; each call passes the card and whether the draw is a
			// duplicate.
			var add = typeof(MetaGame).GetMethod("AddGachaWrestler", BindingFlags.Instance | BindingFlags.NonPublic);
			WrestlerCard a = MetaGame.player.wrestlers.ElementAt(0), b = MetaGame.player.wrestlers.ElementAt(1);
			// A fresh list, so only these four draws are in it.
			MetaGame.gachaWrestlers2 = new List<MetaGame.GachaWrestlerCard>();
			foreach (var draw in new[] { (a, false), (a, true), (a, true), (b, true) })
				add.Invoke(MetaGame.meta, new object[] { draw.Item1, draw.Item2 });
			// the new copy and one entry holding both duplicates of a; one of b
			Assert.Equal(new[] { -1, 1, 0 }, MetaGame.gachaWrestlers2.Select(g => g.dupeNumber));

			// Four calls for a: the new copy's own entry first, then a's duplicate entry counting
			// down from 1 to 0, then null once a has nothing left; b's single duplicate reads 0.
			var next = Enumerable.Range(0, 4).Select(i => MetaGame.meta.GetNextGachaWrestler(a)).ToList();
			Assert.Same(MetaGame.gachaWrestlers2[0], next[0]);
			Assert.Equal(new[] { 1, 0 }, new[] { next[1].dupeNumber, next[2].dupeNumber });
			Assert.Null(next[3]);
			Assert.Equal(0, MetaGame.meta.GetNextGachaWrestler(b).dupeNumber);
		}
	}

	[Fact]
	public void SponsorGiftCodesRevealTheirKind()
	{
		using (new Booted())
		{
			var tab = DailyReward(OpenFromMap("dailyreward"));
			var list = (GameObject)Field(tab, "list");
			var codes = new[] { ("c", "cash"), ("g", "gold"), ("protein", "consumable") };
			for (int i = 0; i < codes.Length; i++)
			{
				// selectedIndex is set to the gift passed to ProcessReward, which must show codes
				// c, g and protein as cash, gold and consumable with an amount of 7.
				tab.GetType().GetField("selectedIndex", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(tab, i + 1);
				Invoke(tab, "ProcessReward", i + 1, codes[i].Item1, 7);
				var gift = list.transform.GetChild(i + 1);
				// Exactly one kind marker may be active on the gift, the one matching its code.
				Assert.Equal(new[] { codes[i].Item2 }, new[] { "cash", "gold", "consumable", "wrestler" }.Where(kind => gift.Find(kind).gameObject.activeSelf));
				var amount = (UnityEngine.UI.Text)Field(gift.GetComponents<Component>().First(c => c.GetType().Name == "DailyReward"), "amountText");
				Assert.Equal("+7", amount.text);
			}
		}
	}

	[Fact]
	public void PromotionPackTimeRunsFromItsFirstShowing()
	{
		using (new Booted())
		{
			var pack = MetaGame.meta.promotionPacks[0];
			var bouts = (List<BoutDef>)typeof(MetaGame).GetField("bouts", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(MetaGame.meta);
			BoutDef Bout(int match, int bout) => bouts.First(b => b.matchId == match && b.boutId == bout);
			// promotionpacks.csv: after match 1, bout 4 (one-based): from the next boss bout on
			Assert.False(pack.CanBeShown(Bout(0, 3)));
			Assert.True(pack.CanBeShown(Bout(0, 4)));
			Assert.True(pack.CanBeShown(Bout(1, 0)));
			// A pack with an empty trigger can be shown with no bout at all.
			Assert.True(new PromotionPackDef { triggerAfterBoutStr = "" }.CanBeShown(null));

			// Before any showing the full daysAvailable is left, to three decimal places.
			Assert.Equal(pack.daysAvailable, PromotionPackDef.GetTimeLeftForPromotionPack(pack).TotalDays, 3);
			Assert.Null(MetaGame.meta.GetActivePromotionPack());
			long now = TimeHelper.UnixTimeStampToDateTime(TimeHelper.now).Ticks;
			// The active pack is kept in PlayerPrefs as its id and a tick count; backdating it two
			// days and then saving the pack keeps that first showing, so two days fewer are left,
			// e.g. 3 available leaves 1.
			PlayerPrefs.SetString("activepromotionpack", pack.id + "," + (now - System.TimeSpan.FromDays(2).Ticks));
			PromotionPackDef.SaveActivePromotionPack(pack);
			Assert.Equal(pack.daysAvailable - 2, PromotionPackDef.GetTimeLeftForPromotionPack(pack).TotalDays, 2);
			Assert.Same(pack, MetaGame.meta.GetActivePromotionPack());
			Assert.True(PromotionPackDef.AlreadyShown(pack));
			Assert.DoesNotContain(pack, MetaGame.meta.GetUnclaimedPromotionPacks());

			// Backdated a day past daysAvailable, the time left is negative and no pack is active.
			PlayerPrefs.SetString("activepromotionpack", pack.id + "," + (now - System.TimeSpan.FromDays(pack.daysAvailable + 1).Ticks));
			Assert.True(PromotionPackDef.GetTimeLeftForPromotionPack(pack).TotalSeconds < 0);
			Assert.Null(MetaGame.meta.GetActivePromotionPack());
		}
	}

	[Fact]
	public void StoreItemsFillInTheirAmountAndReadTheirLabels()
	{
		// The rows cover the loader's rules: {0} in name and description takes the amount, a
		// quoted label splits at its comma into background and text, an empty cost reads as 0 and
		// an empty label gives null.
		var csv = CSVReader.LoadFromString("sku,amount,cost,name,description,promotionlabel,discountlabel\n"
			+ "se.brameren.tmh.gold.large,300,5,{0} Gold,A chest of {0} gold.,\"red,best\",\"blue,20%\"\n"
			+ "se.brameren.tmh.cash.small,200,,Cash,{0} cash,,\n");
		var items = new List<StoreItemDef>();
		while (csv.NextLine())
		{
			items.Add(new StoreItemDef());
			items.Last().Load(csv);
		}
		Assert.Equal(new[] { "300 Gold", "Cash" }, items.Select(i => i.name));
		Assert.Equal("A chest of 300 gold.", items[0].description);
		Assert.Equal(("red", "best"), (items[0].promotionLabel.background, items[0].promotionLabel.text));
		Assert.Equal(("blue", "20%"), (items[0].discountLabel.background, items[0].discountLabel.text));
		Assert.Equal(0, items[1].cost);
		Assert.Null(items[1].promotionLabel);
		Assert.Null(items[1].discountLabel);
	}

	// ------------------------------------------------------------------ helpers

	/// <summary>
	/// The player skips the tutorial and plays: the map; then the map's button for the tab (none: the map).
	/// </summary>
	static GameObject OpenFromMap(string tab)
	{
		bool cleared = false;
		// The tutorial gate is skipped first, and its callback's true is awaited before play is
		// pressed.
		MetaGame.tutorial.ClearGate(TutorialGate.Skip, ok => cleared = ok);
		Assert.True(Game.RunUntil(() => cleared, 5));
		Object.FindObjectOfType<StartScreen>().OnPlay();
		Assert.True(Game.RunUntil(() => GameObject.Find("Canvas(tabmap)") != null, 5));
		if (tab == null)
			return GameObject.Find("Canvas(tabmap)");
		GameObject.Find("Canvas(tabmap)").GetComponent<Map>().ShowTab(tab);
		Assert.True(Game.RunUntil(() => GameObject.Find("Canvas(tab" + tab + ")") != null, 5));
		Game.Frames(2);
		return GameObject.Find("Canvas(tab" + tab + ")");
	}

	/// <summary>A gift picked (free, else bought); a wrestler's reveal is closed again.</summary>
	static void Pick(Component tab, int index)
	{
		int opened = MetaGame.player.earnedDailyRewards.Count;
		// Cleared so that a wrestler set here afterwards means this pick revealed one.
		WrestlerReveal.wrestler = null;
		Invoke(tab, "OnSelectReward", index);
		// With no free gifts left and no pick in progress, the gift has to be bought, so its
		// purchase confirmation is accepted.
		if (MetaGame.player.freeDailyRewards <= 0 && !(bool)Field(tab, "selectingReward"))
			((ConfirmPurchase)Field(tab, "confirmPurchase")).OnAccept();
		Assert.True(Game.RunUntil(() => MetaGame.player.earnedDailyRewards.Count != opened && !(bool)Field(tab, "selectingReward"), 5));
		if (WrestlerReveal.wrestler == null)
			return;
		// A wrestler gift opens the reveal over a hidden tab; closing the reveal brings the tab
		// back.
		Assert.True(Game.RunUntil(() => GameObject.Find("Canvas(tabwrestler_reveal)") != null && !tab.gameObject.activeInHierarchy, 5));
		GameObject.Find("Canvas(tabwrestler_reveal)").GetComponent<WrestlerReveal>().OnCloseReveal();
		Assert.True(Game.RunUntil(() => tab.gameObject.activeInHierarchy, 5));
	}

	static void Execute(string command)
	{
		bool done = false;
		// Only the third callback is used, as the signal that the command has come back.
		MetaGame.meta.userData.Execute(command, json => { }, (err, res, changes) => done = true);
		Assert.True(Game.RunUntil(() => done, 5));
	}

	static T Named<T>(GameObject root, string name) where T : Component
	{
		return root.GetComponentsInChildren<T>(true).First(c => c.name == name);
	}

	static List<RewardInboxMessage> Rows(RewardInbox inbox)
	{
		// The template row sits in the list too and is left out.
		return inbox.list.GetComponentsInChildren<RewardInboxMessage>().Where(m => m != inbox.messageTemplate).ToList();
	}

	// TabDailyReward is internal to the game: it, its fields and handlers by name.
	static Component DailyReward(GameObject page)
	{
		return page.GetComponents<Component>().First(c => c.GetType().Name == "TabDailyReward");
	}

	static object Field(Component c, string name)
	{
		return c.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(c);
	}

	static void Invoke(Component c, string method, params object[] args)
	{
		c.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(c, args);
	}
}
