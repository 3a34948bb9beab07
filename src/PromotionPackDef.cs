/*
 * Defines a purchasable promotion pack and decides when it may be offered and how long it lasts.
 * CanBeShown compares a "match-bout" trigger string from the CSV with the player's progress. The
 * static helpers share one PlayerPrefs entry, "activepromotionpack", which holds "id,ticks" for
 * the single active pack. SaveActivePromotionPack writes that entry, the time helpers read it, and
 * Reset clears it. The start and end date helpers expect the entry to exist and to name the given
 * pack.
 */
using System;
using UnityEngine;

using Brameren;

/// <summary>
/// Trigger position parsed from the CSV; -1 in both fields means no trigger was set.
/// </summary>
public class UnlockedAfterdMatchBout
{
    public int matchId = -1;
    public int boutId = -1;
}

public class PromotionPackDef : MetaGame.MetaDef
{

    public string id;
    public string nameEn;
    public string sku;
    public float daysAvailable;
    public string rewardPackId;
    public string promotionImage;
    public bool isOneTimerOffer;
    public string triggerAfterBoutStr;

    public override void Load(CSVReader csv)
    {
        id = csv.Get("id", string.Empty);
        nameEn = csv.Get("nameen", string.Empty);
        sku = csv.Get("sku", string.Empty);
        daysAvailable = float.Parse(csv.Get("daysavailable", string.Empty));
        rewardPackId = csv.Get("rewardpackid", string.Empty);
        promotionImage = csv.Get("promotionimage", string.Empty);
        isOneTimerOffer = csv.Get("isonetimeoffer", string.Empty).ToLower() == "true";
        triggerAfterBoutStr = csv.Get("triggerafterbout", string.Empty); // 1-3 
    }

    private UnlockedAfterdMatchBout GetTriggerData(string s)
    {
        UnlockedAfterdMatchBout data = new UnlockedAfterdMatchBout();
        if (!string.IsNullOrEmpty(s))
        {
            // Expects "match-bout", so "1-3" gives matchId 1 and boutId 3, both still 1-based. A
            // string without '-' leaves arr[1] out of range.
            string[] arr = s.Split('-');
            data.matchId = int.Parse(arr[0]);
            data.boutId = int.Parse(arr[1]);
        }

        return data;
    }

    public bool CanBeShown(BoutDef def)
    {
        // Trigger ids are 1-based while MatchDef and BoutDef ids are zero-based, hence the -1 in
        // each comparison. With trigger "1-3" the pack shows once the last unlocked match id is
        // above 0, or def is in a later match, or def is in match 0 with boutId above 2.
        UnlockedAfterdMatchBout triggerBout = GetTriggerData(triggerAfterBoutStr);
        if (triggerBout.matchId == -1) // that means no match and bout is set
            return true;
        MatchDef lastMatch = MetaGame.player.GetLastUnlockedMatch();
        if (lastMatch != null && lastMatch.matchId > triggerBout.matchId - 1) // that means, it has passed from the match ID
            return true;
        if (def == null)
            return false;
        if (def.matchId > triggerBout.matchId - 1)
            return true;

        if (def.matchId >= triggerBout.matchId - 1 && def.boutId > triggerBout.boutId - 1) // that means, it has passed from the bout ID
            return true;

        return false;

    }

    // MISC FUNCTIONALITIES
    //---------------------------------------------------------------------------------------
    public static void SaveActivePromotionPack(PromotionPackDef def)
    {
        // Splitting an empty entry yields one empty string, so arr[0] does not equal the id and
        // the new pack is saved.
        string activePromotionStr = PlayerPrefs.GetString("activepromotionpack", string.Empty);
        string[] arr = activePromotionStr.Split(',');

        if (arr[0] == def.id) return; // this is the same pack - we dont wanna change our time then.

        //[ActivePromotionId],[TIME]
        string pack = string.Format("{0},{1}", def.id, TimeHelper.UnixTimeStampToDateTime(TimeHelper.now).Ticks);
        PlayerPrefs.SetString("activepromotionpack", pack);
    }

    public static TimeSpan GetTimeLeftForPromotionPack(PromotionPackDef def)
    {
        string activePromotionStr = PlayerPrefs.GetString("activepromotionpack", string.Empty);
        if (string.IsNullOrEmpty(activePromotionStr))
            return TimeSpan.FromDays(def.daysAvailable);

        string[] arr = activePromotionStr.Split(',');
        if (arr[0] == def.id)
        {
            // Remaining time is the full duration minus the ticks elapsed since the saved start.
            // With 3 days available and 1 day elapsed it gives 2 days, and it goes negative once
            // the period has passed.
            return TimeSpan.FromTicks(TimeSpan.FromDays(def.daysAvailable).Ticks - (TimeHelper.UnixTimeStampToDateTime(TimeHelper.now).Ticks - long.Parse(arr[1])));
        }

        // Another pack is recorded, so this one reports its full duration as if it had not
        // started.
        return TimeSpan.FromDays(def.daysAvailable);
    }

    public static DateTime GetStartDateForActivePromotionPack(PromotionPackDef def)
    {
        string activePromotionStr = PlayerPrefs.GetString("activepromotionpack", string.Empty);
        if (string.IsNullOrEmpty(activePromotionStr))
            Debug.LogError("No active pack was set. Please check before calling the function");

        string[] arr = activePromotionStr.Split(',');
        if (arr[0] != def.id)
            Debug.LogError("Current pack is not active");
        // The saved ticks are read back as the pack's start moment.
        return new DateTime(long.Parse(arr[1]));
    }

    public static bool AlreadyShown(PromotionPackDef p)
    {
        string activePromotionStr = PlayerPrefs.GetString("activepromotionpack", string.Empty);
        if (string.IsNullOrEmpty(activePromotionStr))
            return false;
        string[] arr = activePromotionStr.Split(',');
        // A pack counts as shown only when it is a one-time offer and is the pack recorded in the
        // entry.
        if (arr[0] == p.id && p.isOneTimerOffer)
            return true;

        return false;
    }

    public static DateTime GetEndDateForActivePromotionPack(PromotionPackDef def)
    {
        string activePromotionStr = PlayerPrefs.GetString("activepromotionpack", string.Empty);
        if (string.IsNullOrEmpty(activePromotionStr))
            Debug.LogError("No active pack was set. Please check before calling the function");

        string[] arr = activePromotionStr.Split(',');
        if (arr[0] != def.id)
            Debug.LogError("Current pack is not active");

        TimeSpan spanDays = TimeSpan.FromDays(def.daysAvailable);
        // End is the saved start ticks plus daysAvailable as ticks, so a 2.5-day pack ends 60
        // hours after it started.
        return new DateTime(long.Parse(arr[1]) + spanDays.Ticks);
    }

    public static void Reset()
    {
        // Empties the entry, so the next save starts a fresh timer for any pack.
        PlayerPrefs.SetString("activepromotionpack", string.Empty);
    }
}
