/*
 * Runs a board of daily reward gifts. It rebuilds one tile per slot from the player's earned
 * rewards. The player opens a hidden tile with a free ticket or, when none are left, after
 * confirming a purchase, and can also pay to reset the board. Selecting, buying and resetting all
 * go through asynchronous MetaGame.meta calls: selectingReward blocks Back and new selections
 * while a get or buy request is pending, and selectedIndex carries the tapped slot from
 * OnSelectReward to OnConfirmBuy and ProcessReward. Update refreshes the ticket and countdown
 * display once per second and runs the timers that rebuild an emptied board and open the wrestler
 * reveal tab; it pauses while a server refresh of free tickets is pending.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using Brameren;

using WrestlerDie;

class TabDailyReward : MonoBehaviour
{
    /// <summary>
    /// Set true each time the tab is enabled; nothing in this class sets it back to false.
    /// </summary>
    public static bool shown = false;

    public static bool canSelect = true;

    public GameObject list;
    public ScreenHelper screenHelper;
    public PopupDialog errorDialog;
    public InsufficientFunds insufficientFunds;
    public GameObject dailyRewardTemplate;
    [Header("reamining gifts")]
    public Text goldAmount;
    public Text cashAmount;
    public Text consumableAmount;
    /// <summary>
    /// Preview of the wrestler prize. SetupRewards hides it when an opened tile is a wrestler or no
    /// def came back for dailyRewardWrestlerID, and ProcessReward hides it when a wrestler is won.
    /// </summary>
    public WrestlerContainer wrestlerContainer;

    // paid 
    public GameObject paidTickets;
    public Image paidTicketCurrency;
    public Text paidTicketCost;
    // time
    [Header("header")]
    public Text nextFree;
    public GameObject nextFreeContainer;
    public Text freeLeft;
    // reset
    [Header("reset")]
    public Image resetCurrency;
    public Text resetCost;
    public Button resetButton;
    public Text resetText;

    public ConfirmPurchase confirmPurchase;

    public Sprite gold;
    public Sprite cash;

    /// <summary>
    /// Turned on when a wrestler is won, so taps are blocked until the reveal tab opens. It is
    /// turned off in ShowWrestlerReveal and in OnEnable.
    /// </summary>
    public GameObject blockingOverlay;

    /// <summary>
    /// True while a get or purchase request is pending. OnSelectReward and Back return early while
    /// it is set.
    /// </summary>
    private bool selectingReward = false;

    /// <summary>
    /// Slot of the last tapped tile, or -1 until one is chosen. It is used as the child index of
    /// the tile to reveal, so it must match the tile order built in SetupRewards.
    /// </summary>
    private int selectedIndex = -1;

    /// <summary>
    /// Collects frame time so UpdateTickets runs once per updateRate seconds. Subtracting the rate
    /// keeps the leftover, e.g. 1.02 s becomes 0.02 s.
    /// </summary>
    private float updateTime = 0f;
    private float updateRate = 1f;
    /// <summary>
    /// True while MetaGame.meta.UpdateDailyReward is pending; Update does nothing until its
    /// callback clears the flag.
    /// </summary>
    private bool updatingDailyRewards = false;

    /// <summary>
    /// Seconds left before the board is rebuilt after the earned list has emptied. A value of 0 or
    /// less means no rebuild is scheduled.
    /// </summary>
    private float timeToResetBoard = 0;

    /// <summary>
    /// Delay from winning a wrestler to opening the reveal tab. ProcessReward copies it into the
    /// countdown field below.
    /// </summary>
    public float transitionToWrestlerRevealTime = 0.4f;
    private float currentTransitionToWrestlerRevealTime = 0f;

    private void Start()
    {
        MetaGame.Create();
    }

    private void OnEnable()
    {
        // Clears any overlay left over from an earlier wrestler win before the tiles are rebuilt.
        shown = true;

        blockingOverlay.SetActive(false);
        SetupRewards();
    }

    private void OnTabLoaded()
    {
        // Tells the tutorial system that the daily rewards tab has loaded.
        MetaGame.tutorial.OnTutorialEvent(TutorialEvent.DAILY_REWARDS_LOADED);
    }

    /// <summary>
    /// Rebuilds the board from player state. It destroys the old tiles and builds one tile per
    /// slot, enables reset only if some slot is already open, and refreshes the remaining counts,
    /// the wrestler preview and the tickets.
    /// </summary>
    private void SetupRewards()
    {
        // remove all
        for (int i = 0; i < list.transform.childCount; i++) {
            GameObject child = list.transform.GetChild(i).gameObject;
            child.SetActive(false);
            GameObject.DestroyObject(child);
        }
        list.transform.DetachChildren();

        // Each slot starts as "?", which marks it unopened.
        List<string> rewards = new List<string>();
        for (int i = 0; i < PlayerProfile.TOTAL_DAILY_REWARDS; i++) {
            rewards.Add("?");
        }
        // earnedDailyRewards is a flat list read two entries at a time, index then reward, so its
        // count must be even. For example, ["3","g","7","w12"] marks slot 3 as gold and slot 7 as
        // a wrestler.
        for (int i = 0; i < MetaGame.player.earnedDailyRewards.Count; i += 2) {
            int index = int.Parse(MetaGame.player.earnedDailyRewards[i]);
            string reward = MetaGame.player.earnedDailyRewards[i + 1];
            rewards[index] = reward;
        }

        bool seenWrestler = false;
        bool hasSelectedReward = false;

        for (int i = 0; i < PlayerProfile.TOTAL_DAILY_REWARDS; i++) {
            string reward = rewards[i];
            GameObject dailyReward = GameObject.Instantiate(dailyRewardTemplate);
            dailyReward.transform.SetParent(list.transform, false);
            // Only unopened tiles get a selection callback; opened tiles are set up with a null
            // callback.
            if (reward == "?") {
                dailyReward.GetComponent<DailyReward>().SetupUnknown(i, (int index) => {
                    OnSelectReward(index);
                });
            }
            else {
                dailyReward.GetComponent<DailyReward>().SetupAlreadyOpened(i, null);
                hasSelectedReward = true;
            }

            // Any reward containing "w" counts as a wrestler. "?" never matches, so only opened
            // slots can hide the preview.
            if (reward.Contains("w")) {
                seenWrestler = true;
            }
        }

        EnableResetButton(hasSelectedReward);

        TextDef.Apply(cashAmount  , string.Format("x {0}", MetaGame.player.remainingDailyRewards["cash"]));
        TextDef.Apply(goldAmount  , string.Format("x {0}", MetaGame.player.remainingDailyRewards["gold"]));
        TextDef.Apply(consumableAmount  , string.Format("x {0}", MetaGame.player.remainingDailyRewards["consumable"]));
        
        // SetWrestler receives whatever this lookup returned, even when the preview is hidden.
        var wrestlerReward = MetaGame.meta.wrestlers[ MetaGame.player.dailyRewardWrestlerID ];

        wrestlerContainer.gameObject.SetActive(!seenWrestler && wrestlerReward != null);
        wrestlerContainer.SetWrestler(wrestlerReward);

        UpdateTickets();
    }

    private void Update()
    {
        // While a free-ticket refresh is pending, all timers freeze, including the board reset and
        // wrestler reveal countdowns.
        if (updatingDailyRewards) {
            return;
        }



        updateTime += Time.deltaTime;
        if (updateTime >= updateRate) {
            updateTime -= updateRate;

            UpdateTickets();
        }

        // Counts down from the 2 seconds set in ProcessReward. At zero it plays the reset sound
        // and rebuilds the board from the now empty earned list.
        if (timeToResetBoard > 0) {
            timeToResetBoard -= Time.deltaTime;
            if (timeToResetBoard <= 0) {
                UIAudio.instance.sponsorRewardReset.Play();
                SetupRewards();
            }
        }

        // At zero, opens the reveal for the wrestler that ProcessReward stored.
        if (currentTransitionToWrestlerRevealTime > 0) {
            currentTransitionToWrestlerRevealTime -= Time.deltaTime;
            if (currentTransitionToWrestlerRevealTime <= 0) {
                ShowWrestlerReveal();
            }
        }
    }

    void ShowWrestlerReveal()
    {
        blockingOverlay.SetActive(false);
        MetaGame.screens.ShowTab("wrestler_reveal", null, false, true);
    }

    /// <summary>
    /// Updates the price sprites and labels, then shows either the free gifts left or a countdown
    /// to the next one. timeLeft is in milliseconds: last earn time plus timeout minus now, e.g.
    /// 1000000 + 3600000 - 2000000 = 2600000 ms, shown as 00:43:20.
    /// </summary>
    public void UpdateTickets()
    {
        int freeTickets = MetaGame.player.freeDailyRewards;
        paidTickets.SetActive(freeTickets <= 0);
        paidTicketCurrency.sprite = MetaGame.meta.dailyRewardCurrency == "gold" ? gold : cash;
        TextDef.Apply(paidTicketCost, string.Format("{0}", MetaGame.meta.dailyRewardCost));
        resetCurrency.sprite = MetaGame.meta.dailyRewardResetCurrency == "gold" ? gold : cash;
        TextDef.Apply(resetCost, string.Format("{0}", MetaGame.meta.dailyRewardResetCost));

        long timeLeft = MetaGame.player.lastEarnedDailyRewardTime + MetaGame.meta.dailyRewardTimeout - Brameren.TimeHelper.now;

        bool hasFreeLeft = freeTickets > 0;

        freeLeft.gameObject.SetActive(hasFreeLeft);
        nextFreeContainer.SetActive(!hasFreeLeft);

        if (hasFreeLeft) {
            TextDef.Apply(freeLeft, string.Format("{0} FREE GIFTS LEFT", freeTickets));
        }
        else if (timeLeft <= 0) {
            TextDef.Apply(nextFree, "NEXT FREE GIFT: 00:00:00");
        }
        else {
            // Only Hours, Minutes and Seconds are printed, so any whole days in the wait do not
            // appear.
            TimeSpan time = System.TimeSpan.FromMilliseconds(timeLeft);
            TextDef.Apply(nextFree, string.Format("NEXT FREE GIFT: {0:D2}:{1:D2}:{2:D2}", time.Hours, time.Minutes, time.Seconds));
        }

        // With no free tickets and the timeout passed, asks the server for fresh tickets.
        // updatingDailyRewards stops Update from calling this again until the reply arrives, ok or
        // not.
        if (freeTickets <= 0 && timeLeft <= 0) {
            updatingDailyRewards = true;
            MetaGame.meta.UpdateDailyReward(delegate(bool ok)
            {
                updatingDailyRewards = false;
            });
        }
    }

    /// <summary>
    /// With a free ticket, the reward for the slot is requested at once. Otherwise the player is
    /// offered an extra gift for sale, and OnConfirmBuy later uses the stored selectedIndex.
    /// </summary>
    public void OnSelectReward(int index)
    {
        if (selectingReward) {
            return;
        }
        selectedIndex = index;

        if (MetaGame.player.freeDailyRewards > 0) {
            selectingReward = true;

            MetaGame.screens.ShowDialog("InProgress");

            MetaGame.meta.GetDailyReward(index, (bool ok, string reward, int amount) =>
            {
                selectingReward = false;

                MetaGame.screens.HideDialog("InProgress");

                if (!ok) {
                    errorDialog.Show("ERROR", "Error getting reward.", () =>
                    {
                        errorDialog.Hide();
                    });
                    return;
                }

                // Tickets are refreshed before the reveal so the free count shown includes the
                // ticket just spent.
                UpdateTickets();

                ProcessReward(selectedIndex, reward, amount);
            });
        }
        else {
            UIAudio.instance.buttonPress.Play();
            // isGold is true when the configured currency is "cash". Both dialogs receive that
            // flag, while HasSufficientCurrency receives its negation.
            bool isGold         = MetaGame.meta.dailyRewardCurrency == "cash";
            int cost            = MetaGame.meta.dailyRewardCost;
            if (MetaGame.player.HasSufficientCurrency(cost, !isGold)) {
                confirmPurchase.Show(isGold, cost, " PURCHASE EXTRA GIFT", "Do you want to purchase\n1 Extra sponsor gift?", OnConfirmBuy, null);
            }
            else {
                insufficientFunds.Show(isGold);
            }
        }
    }

    /// <summary>
    /// Callback from the purchase dialog; buys and reveals the slot stored in selectedIndex.
    /// </summary>
    public void OnConfirmBuy()
    {
        selectingReward = true;
        MetaGame.screens.ShowDialog("InProgress");

        MetaGame.meta.PurchaseDailyReward(selectedIndex, (bool ok, string reward, int amount) =>
        {
            selectingReward = false;

            MetaGame.screens.HideDialog("InProgress");

            if (!ok) {
                errorDialog.Show("ERROR", "Error purchasing gift.", () =>
                {
                    errorDialog.Hide();
                });
                return;
            }

            ProcessReward(selectedIndex, reward, amount);
        });
    }

    /// <summary>
    /// Reveals the opened tile by reward code: "c" is cash, "g" is gold, any string containing "w"
    /// is a wrestler, and anything else is a consumable key. Every path enables reset, stores the
    /// current UTC short date in PlayerPrefs and refreshes the tickets.
    /// </summary>
    private void ProcessReward(int index, string reward, int amount)
    {
        EnableResetButton(true);
        if (reward == "c") {
            UIAudio.instance.revealCashReward.Play();
            list.transform.GetChild(selectedIndex).GetComponent<DailyReward>().RevealCashReward(amount);
            TextDef.Apply(cashAmount, string.Format("x {0}", MetaGame.player.remainingDailyRewards["cash"]));
            Debug.Log(string.Format("Got cash reward: {0}", amount));
        }
        else if (reward == "g") {
            UIAudio.instance.revealGoldReward.Play();
            list.transform.GetChild(selectedIndex).GetComponent<DailyReward>().RevealGoldReward(amount);
            TextDef.Apply(goldAmount, string.Format("x {0}", MetaGame.player.remainingDailyRewards["gold"]));
            Debug.Log(string.Format("Got gold reward: {0}", amount));
        }
        else if (reward.Contains("w")) {
            UIAudio.instance.revealWrestlerReward.Play();
            // The wrestler key is the reward with "w" removed, e.g. "w12" looks up "12".
            WrestlerDef wdef = MetaGame.meta.wrestlers[reward.Replace("w", string.Empty)];
            list.transform.GetChild(selectedIndex).GetComponent<DailyReward>().RevealWrestlerReward(wdef);
            wrestlerContainer.gameObject.SetActive(false);
            // Stored in the static field before the delayed ShowWrestlerReveal opens the tab that
            // reads it.
            WrestlerReveal.wrestler = new WrestlerCard(null, wdef);
            blockingOverlay.SetActive(true);
            // Update counts this down and opens the reveal tab at zero; the overlay blocks taps in
            // the meantime.
            currentTransitionToWrestlerRevealTime = transitionToWrestlerRevealTime;
        }
        else {
            // consumble
            UIAudio.instance.revealConsumableReward.Play();
            list.transform.GetChild(selectedIndex).GetComponent<DailyReward>().RevealConsumableReward(MetaGame.meta.consumables[reward], amount);
            TextDef.Apply(consumableAmount, string.Format("x {0}", MetaGame.player.remainingDailyRewards["consumable"]));
            Debug.Log(string.Format("Got consumable reward: {0}x{1}", MetaGame.meta.consumables[reward].nameEN, amount));
        }

        // TimeHelper.now is in milliseconds; multiplying by TicksPerMillisecond turns it into
        // DateTime ticks before it is formatted.
        DateTime dt = new DateTime(TimeHelper.now * TimeSpan.TicksPerMillisecond, DateTimeKind.Utc);
        PlayerPrefs.SetString("lastdailyreward", dt.ToShortDateString());

        // When the earned list is empty after this reward, the board is rebuilt 2 seconds later,
        // so the revealed tile stays visible until then.
        if (MetaGame.player.earnedDailyRewards.Count == 0) {
            timeToResetBoard = 2;
        }

        UpdateTickets();
    }

    /// <summary>
    /// Sets the button's interactable state and tints its cost, icon and label white when enabled,
    /// or in the button's disabled color otherwise.
    /// </summary>
    private void EnableResetButton(bool enabled)
    {
        resetButton.interactable = enabled;
        resetCost.color = resetButton.interactable ? Color.white : resetButton.colors.disabledColor;
        resetCurrency.color = resetButton.interactable ? Color.white : resetButton.colors.disabledColor;
        resetText.color = resetButton.interactable ? Color.white : resetButton.colors.disabledColor;
    }

    /// <summary>
    /// Checks funds for the reset price, then either asks for confirmation, which continues in
    /// OnConfirmReset, or shows the insufficient funds dialog.
    /// </summary>
    public void OnResetDailyRewards()
    {
        UIAudio.instance.buttonPress.Play();
        bool isGold         = MetaGame.meta.dailyRewardResetCurrency == "cash";
        int cost            = MetaGame.meta.dailyRewardResetCost;
        if (MetaGame.player.HasSufficientCurrency(cost, !isGold)) {
            confirmPurchase.Show(isGold, cost, "RESET GIFTS", "Do you want to reset the sponsor gifts?", OnConfirmReset, null);
        }
        else {
            insufficientFunds.Show(isGold);
        }
    }

    /// <summary>
    /// On success, rebuilds the tiles from the updated player state and reports success through
    /// errorDialog; on failure, shows an error and leaves the board as it is.
    /// </summary>
    private void OnConfirmReset()
    {
        selectingReward = true;
        MetaGame.screens.ShowDialog("InProgress");

        MetaGame.meta.ResetDailyRewards(selectedIndex, (bool ok) =>
        {
            selectingReward = false;

            MetaGame.screens.HideDialog("InProgress");

            if (!ok) {
                errorDialog.Show("ERROR", "Error resetting board.", () =>
                {
                    errorDialog.Hide();
                });
                return;
            }

            UIAudio.instance.sponsorRewardReset.Play();
            SetupRewards();
            errorDialog.Show("SUCCESS!", "The sponsor reward gift board has been reset!", () =>
            {
                errorDialog.Hide();
            });

            Debug.Log("Daily rewards reset!");
        });
    }

    /// <summary>
    /// Does nothing while a get or purchase request is pending.
    /// </summary>
    public void Back()
    {
        if (selectingReward) {
            return;
        }
        ScreenManager.instance.LoadPreviousTab();
    }
}
