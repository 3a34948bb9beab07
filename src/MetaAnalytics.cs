/*
 * Each public method turns one game event into a call to Send, passing counts through Numbers as a
 * name-to-value dictionary and descriptive strings as ranks. Send finds the Analytics component in
 * the scene on every call and drops the event without error when there is none. The static
 * reportUserId flag is shared by every call, so after it is switched on each later event carries
 * the user id. Match and bout ids are sent counting from one.
 */
using System.Collections.Generic;
using Brameren;
using UnityEngine;

/// <summary>
/// The metagame's analytics events, sent through Brameren.Analytics: the event id, up to five rank
/// strings, and the numbers of the event in xrank. Once SetReportUserId(true) is called the events
/// carry the user id too.
/// </summary>
public class MetaAnalytics : MonoBehaviour
{
	/// <summary>
	/// Static, so it applies to all events; while false, Send passes a null player dictionary.
	/// </summary>
	static bool reportUserId = false;

	public static void SetReportUserId(bool on)
	{
		reportUserId = on;
	}

	public static void DownloadStart()
	{
		Send("DOWNLOAD_START", null);
	}

	public static void DownloadProgress(int pct)
	{
		Send("DOWNLOAD_PROGRESS", Numbers("percent", pct));
	}

	public static void DownloadComplete(bool success)
	{
		Send("DOWNLOAD_COMPLETE", null, success ? "ok" : "failed");
	}

	public static void OnEnterScreen(string screen)
	{
		Send("ENTER_SCREEN", null, screen);
	}

	public static void OnGetReward(string type, int amount, string source)
	{
		Send("GET_REWARD", Numbers("amount", amount), type, source);
	}

	public static void OnBoutStarted()
	{
		// Ids are raised by one, so boutId 0 is reported as bout 1.
		Send("BOUT_START", Numbers("match", MetaGame.round.bout.matchId + 1, "bout", MetaGame.round.bout.boutId + 1));
	}

	public static void OnBoutFinished()
	{
		Send("BOUT_END", Numbers("match", MetaGame.round.bout.matchId + 1, "bout", MetaGame.round.bout.boutId + 1), MetaGame.round.result.ToString());
	}

	public static void OnPromoteWrestler(string oldDefId, int oldLevel, string newDefId)
	{
		Send("PROMOTE_WRESTLER", Numbers("level", oldLevel), oldDefId, newDefId);
	}

	public static void OnSellWrestler(string defId, int level, int cashGained)
	{
		Send("SELL_WRESTLER", Numbers("level", level, "cash", cashGained), defId);
	}

	public static void OnBuyItem(StoreItemDef item)
	{
		OnBuyItem(item.sku, item.name, item.amount, item.currency, item.cost);
	}

	public static void OnBuyItem(string sku, string name, int amount, string currency, int cost)
	{
		Send("BUY_ITEM", Numbers("amount", amount, "cost", cost), sku, name, currency);
	}

	public static void OnPurchase(string stage, IAP.SKU sku, string receipt)
	{
		// The stage string is the event id itself, and a null sku sends a null first rank.
		Send(stage, null, sku == null ? null : sku.sku, receipt);
	}

	public static void OnFbLogin(string fbUserId, string name)
	{
		Send("FB_LOGIN", null, fbUserId, name);
	}

	public static void OnShowHouseAdPopup(HouseAdDef def)
	{
		Send("HOUSE_AD_SHOW", Numbers("id", def.id));
	}

	public static void OnGachaPrompt(GachaPackDef pack, bool multi)
	{
		Send("GACHA_PROMPT", Numbers("pack", pack.id), multi ? "multi" : "single");
	}

	public static void OnGachaDone(GachaPackDef pack, bool multi, List<WrestlerCard> wrestlers)
	{
		// The first rank is always "multi" or "single", followed by one wrestler def id per card,
		// in list order.
		var ranks = new List<string> { multi ? "multi" : "single" };
		foreach (var w in wrestlers)
		{
			ranks.Add(w.def.id);
		}
		Send("GACHA_DONE", Numbers("pack", pack.id), ranks.ToArray());
	}

	public static void OnTutorialGateCleared(TutorialGate gate, float seconds)
	{
		// The cast truncates, so 12.9 seconds is reported as 12.
		Send("TUTORIAL_GATE_CLEARED", Numbers("seconds", (int) seconds), gate.ToString());
	}

	public static void OnTutorialGateEncountered(TutorialGate gate)
	{
		Send("TUTORIAL_GATE", null, gate.ToString());
	}

	public static void OnTutorialHelperStart(string helper)
	{
		Send("TUTORIAL_HELPER_START", null, helper);
	}

	public static void OnTutorialHelperEnd(string helper)
	{
		Send("TUTORIAL_HELPER_END", null, helper);
	}

	public static void OnRecoverWrestler(WrestlerCard card, string currency, int cost)
	{
		Send("RECOVER_WRESTLER", Numbers("cost", cost), card.def.id, currency);
	}

	public static void OnShowPromotionPackPopup(PromotionPackDef pack)
	{
		Send("PROMOTION_PACK_SHOW", null, pack.id);
	}

	static Dictionary<string, object> Numbers(params object[] pairs)
	{
		var d = new Dictionary<string, object>();
		// Callers pass an even count of alternating name and value items, and each name must be a
		// string; a repeated name keeps its later value.
		for (int i = 0; i < pairs.Length; i += 2)
		{
			d[(string) pairs[i]] = pairs[i + 1];
		}
		return d;
	}

	static void Send(string id, Dictionary<string, object> xrank, params string[] ranks)
	{
		// Looked up on every call; when no Analytics object exists, the event is lost, not queued.
		var analytics = FindObjectOfType<Analytics>();
		if (analytics == null)
		{
			return;
		}
		Dictionary<string, object> player = null;
		if (reportUserId)
		{
			player = new Dictionary<string, object> { { "uid", Dataset.userUniqueId } };
		}
		// An event with no ranks sends a null list, not an empty one; xrank may also be null.
		analytics.Send(id, ranks.Length > 0 ? new List<string>(ranks) : null, xrank, player);
	}
}
