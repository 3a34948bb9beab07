/*
 * Runs an automated balance simulation that replays the game's bouts over several trials and
 * records statistics for each round. Every trial starts from the same saved player profile.
 * StartSimulation unlocks the starting match, takes a snapshot of the player, and starts the first
 * trial. Each bout then passes through a chain of callbacks (gacha purchases, knockout recovery,
 * best-team selection, promotions) before MetaGame.meta.StartBout plays it. ContinueSimulating
 * chooses between the next bout, a fresh trial and the end of the run, while StartRound and
 * HandlePlayerDied write into the shared currentRound, whose records in allResults feed CSV rows
 * and averaged text summaries.
 */
using System.Collections.Generic;
using System;
using System.Text;
using System.Linq;
using Brameren;
using Brameren.Extensions;
using System.IO;
using UnityEngine;

public class Simulation : SingletonComponent<Simulation>
{
    [Serializable]
    public class RoundResults
    {
        public Guid simulationGuid;
        public Guid trialGuid;
        public RoundDef def;
        public int win;
        public int numNormalAiFlings;
        public int numNormalPlayerFlings;
        public int numSpecialAiAttacks;
        public int tagHits;
        public float bumpAiDamage;
        public float nonAttackAiDamage;
        /// <summary>
        /// The four ability arrays are indexed by position in MetaGame.meta.abilitiesList, so entry
        /// i always refers to the same ability across all rounds and reports.
        /// </summary>
        public float[] abilityAiDamage;
        public int[] abilityAiUsages;
        public float bumpPlayerDamage;
        public float bossPlayerDamage;
        public float nonAttackPlayerDamage;
        public float[] abilityPlayerDamage;
        public int[] abilityPlayerUsages;
        public int numContinues;
        public int numCaptures;
        public float healthRemainingFraction;
        public int knockedOutWrestlers;
        public int knockedOutWrestlersAtEnd;
        public int numHealthPickedUp;
        public int healthRestoredFromPickUps;
        public float teamPower;
        public WrestlerDetails[] wrestlerDetails;
        public int startingGold;
        public int startingCash;

        /// <summary>
        /// Copy of a team slot's card values taken when the round starts, so later promotions or
        /// level-ups do not change what was recorded.
        /// </summary>
        public class WrestlerDetails
        {
            public string defId;
            public int cardId;
            public int tier;
            public int level;
            public int xp;
        }

        /// <summary>
        /// Reads MetaGame.meta.abilitiesList, so meta data must be loaded before any RoundResults
        /// is built, including the totals object in AggregateResults.
        /// </summary>
        public RoundResults()
        {
            var numAbilities = MetaGame.meta.abilitiesList.Count;
            abilityAiDamage = new float[numAbilities];
            abilityPlayerDamage = new float[numAbilities];
            abilityAiUsages = new int[numAbilities];
            abilityPlayerUsages = new int[numAbilities];
        }
    }

    /// <summary>
    /// Public defaults are overwritten by StartSimulation's arguments.
    /// </summary>
    public int maxContinuesPerBout = 2;
    public RoundResults currentRound;
    public int numTrials = 2;
    /// <summary>
    /// Every round ever started, across all trials. Entries are the same objects as currentRound,
    /// so changes made through currentRound after StartRound show up here.
    /// </summary>
    List<RoundResults> allResults;
    private Brameren.CSVWriter csv;    
    private int trialsFinished;
    /// <summary>
    /// Continues used in the current bout. StartBout resets it and HandlePlayerDied increments it.
    /// It carries across the rounds of one bout.
    /// </summary>
    private int continuesInBout;
    private Guid trialGuid;
    private Guid simulationGuid;
    private SimulationSettings settings;
    private SimulationScenarioBase.ScenarioContext scenarioContext;
    /// <summary>
    /// Id returned by CreateSnapshot. Each StartTrial restores it, so every trial starts with the
    /// same currency and wrestlers.
    /// </summary>
    private string playerProfileSnapshot;

    protected override void Setup()
    {
        // The object must survive scene loads, because bouts are played through scene changes
        // while the simulation keeps its state.
        DontDestroyOnLoad(gameObject);
        allResults = new List<RoundResults>();
        csv = new Brameren.CSVWriter();
    }

    public void StartRound(RoundDef def)
    {
        Debug.Logf(this, "/({0}): Simulation next round={1}, scenario={2}", this, def, scenarioContext);
        
        // A fresh record per round, added to allResults at once so that later updates through
        // currentRound are kept.
        currentRound = new RoundResults();
        currentRound.trialGuid = this.trialGuid;
        currentRound.simulationGuid = this.simulationGuid;
        currentRound.def = def;
        // One details entry per slot of the selected tag team, in slot order. The CSV and
        // aggregate code read exactly three entries.
        currentRound.wrestlerDetails = new RoundResults.WrestlerDetails[MetaGame.player.selectedTagTeam.wrestlers.Length];
        for (int i = 0; i < MetaGame.player.selectedTagTeam.wrestlers.Length; i++)
        {
            RoundResults.WrestlerDetails wd = currentRound.wrestlerDetails[i] = new RoundResults.WrestlerDetails();
            var ww = MetaGame.player.selectedTagTeam.wrestlers[i];
            if (ww == null)
            {
                Debug.LogErrorf(this, "({0}): No card in slot {1}", this, i);
            }
            if (ww.def == null)
            {
                Debug.LogErrorf(this, "({0}): No card.def", this);
            }
            wd.defId = ww.def.id;
            wd.cardId = ww.id;
            wd.tier = ww.def.tier;
            wd.level = ww.level;
            wd.xp = ww.xp;
        }

        // A round starts as a win unless this bout has already gone past its continue limit. For
        // example, with maxContinuesPerBout 2 and three continues already used, 3 <= 2 is false
        // and every later round of the bout starts as a loss.
        currentRound.win = (continuesInBout <= maxContinuesPerBout) ? 1 : 0;

        allResults.Add(currentRound);
    }

    void ReportLastRecordedRound()
    {
        // Takes the most recently started round, which is currentRound when rounds are only added
        // by StartRound.
        RoundResults telemetryResults = allResults[allResults.Count-1];
        this.ReportRoundResult(telemetryResults);
        scenarioContext.ReportRoundResult(telemetryResults);

        // Rewrites the whole file each time with every row gathered so far. The file name holds
        // the settings name and the simulation guid, so each run gets its own file.
        File.WriteAllText("simulation-results-"+settings.name+"-"+telemetryResults.simulationGuid+".csv", csv.ToString());
    }

    /// <summary>
    /// True only at the end of a trial. The scenario may end the run early or force it to go on
    /// through DecideLastTrial; otherwise the run ends once trialsFinished equals numTrials.
    /// </summary>
    public bool IsFinished
    {
        get
        {
            if (!IsTrialFinished)
            {
                return false;
            }

            bool verdict;
            if (scenarioContext.DecideLastTrial(out verdict))
            {
                return verdict;
            }

            return trialsFinished == numTrials;
        }
    }

    public bool IsTrialFinished
    {
        get
        {
            return scenarioContext.IsTrialFinished;
        }
    }

    /// <summary>
    /// The scenario picks the next bout asynchronously. Only then is the continue counter reset and
    /// onComplete called.
    /// </summary>
    public void NextBout(Action onComplete)
    {
        Debug.Logf(this, "/({0}): Simulation NextBout awaiting completion", this);
        scenarioContext.NextBout((BoutDef bout) =>
            {
                Debug.Logf(this, "/({0}): Simulation next bout={1}, scenario={2}", this, bout, this.scenarioContext);
                this.StartBout();
                onComplete();
            });
    }

    public void StartBout()
    {       
        continuesInBout = 0;        
    }

    /// <summary>
    /// Keeps buying gacha while the scenario allows it and something is affordable. Packs are tried
    /// in list order, with the multi pull first and then the single pull. Each purchase's
    /// completion calls this method again, so buying goes on until no pack can be paid for. Only
    /// then does onComplete run, exactly once, at the end of that chain.
    /// </summary>
    public void GachaIfPossible(Action onComplete)
    {
        if (scenarioContext.DoGachaIfPossible())
        {
            for (int i = 0; i < MetaGame.meta.gachaPacks.Count; i++)
            {
                GachaPackDef gachaPack = MetaGame.meta.gachaPacks[i];

                // Packs with no single-pull cost are skipped entirely, even if a multi-pull price
                // is set.
                if (gachaPack.costAmount > 0)
                {
                    if (GachaIfPossible(gachaPack, true, () => { GachaIfPossible(onComplete); }))
                    {
                        return;
                    }

                    if (GachaIfPossible(gachaPack, false, () => { GachaIfPossible(onComplete); }))
                    {
                        return;
                    }
                }
            }
        }

        onComplete();
    }

    /// <summary>
    /// Returns true only when a purchase was started; onComplete then runs later from the gacha
    /// callback. On false, onComplete is never called, so the caller must move on by itself.
    /// </summary>
    public bool GachaIfPossible(GachaPackDef gachaPack, bool multi, Action onComplete)
    {
        int cost = multi ? gachaPack.costAmountMulti : gachaPack.costAmount;
        // Currency is gold only when the cost type is exactly "Gold"; any other value is treated
        // as cash.
        bool gold = (multi ? gachaPack.costTypeMulti : gachaPack.costType) == "Gold";
        if (cost == 0)
        {
            return false;
        }

        Debug.Logf(this, "/({0}): gachaPack.nameEn={1}, cost={2}, currency={3}, gold={4}, playerGold={5}, playerCash={6}",
            this, gachaPack.nameEn, cost, gold ? "Gold" : "Cash", gold, MetaGame.player.gold, MetaGame.player.cash);

        if (MetaGame.player.HasSufficientCurrency(cost, gold))
        {
            Debug.Logf(this, "/({0}): We have enough!", this);
            MetaGame.meta.GetGacha(gachaPack, multi, (success, list) =>
                {
                    if (success)
                    {
                        for (int i = 0; i < list.Count; i++)
                        {
                            Debug.Logf(this, "({0}): Gacha gave {1}", this, list[i]);
                        }

                        Debug.Logf(this, "/({0}): After gachaPack.nameEn={1}, cost={2}, currency={3}, gold={4}, playerGold={5}, playerCash={6}",
                            this, gachaPack.nameEn, cost, gold ? "Gold" : "Cash", gold, MetaGame.player.gold, MetaGame.player.cash);
                    }
                    else
                    {
                        Debug.LogErrorf(this, "({0}): Gacha failed: {1}", this, success);
                    }

                    // onComplete runs on both success and failure, so the purchase chain goes on
                    // either way.
                    if (onComplete != null)
                    {
                        onComplete();
                    }
                });
            return true;
        }
        else
        {
            Debug.Logf(this, "({0}): Insufficient funds to get gacha {1} (cost is {2} {3})", this, gachaPack.nameEn, cost, gold ? "Gold" : "Cash");
        }
        return false;
    }

    /// <summary>
    /// Recovers knocked-out wrestlers one at a time until enough eligible wrestlers remain to fill
    /// every team slot. Each recovery or money top-up calls this method again, so the eligible
    /// count is checked afresh after every change. onComplete is reached only through the early
    /// exits and the final check; the error branches log and stop there.
    /// </summary>
    void EnsureEnoughRecoveredWrestlers(Action onComplete)
    {
        IEnumerable<WrestlerCard> wrestlers = GetEligibleWrestlers();
        if (wrestlers.Count() < MetaGame.player.selectedTagTeam.wrestlers.Length)
        {
            Debug.Logf(this, "({0}): Too many knocked out wrestlers! Attempt recovery!", this);
            // Candidates are knocked-out cards. In a restricted bout, when the scenario respects
            // restrictions, cards the restriction excludes are dropped, since recovering them
            // would not help fill the team.
            var wrestlersCanRecover = MetaGame.player.wrestlers.Where(wc => wc.knockedOut);
            if (scenarioContext.CurrentBout().type == BoutType.Restricted && scenarioContext.DoRespectRestrictions())
            {
                wrestlersCanRecover = wrestlersCanRecover.Where(wc => !MetaGame.player.IsExcludedByRestriction(scenarioContext.CurrentBout(), wc));
            }
            // If nothing is knocked out or nothing passes the restriction filter, which can happen
            // when the team is short for other reasons, the chain goes on with the team as it is.
            WrestlerCard best = wrestlersCanRecover.OrderByDescending(wc => wc.statsPoints).FirstOrDefault();
            if (best == null)
            {
                onComplete();
                return;
            }
            // Any recovery currency other than "cash" (compared case-insensitively) counts as
            // premium.
            bool premium = MetaGame.meta.knockoutRecoverCurrency.ToLower() != "cash";
            if (!MetaGame.player.HasSufficientCurrency(best.ComputeRecoverCost(), premium))
            {
                Debug.Logf(this, "({0}): Insufficient funds to recover! Giving free money!", this);
                // Adds knockoutRecoverCost and then rechecks from the top, so the top-up is
                // repeated until HasSufficientCurrency passes for best's ComputeRecoverCost.
                DebugMenu.AddMoney(premium, MetaGame.meta.knockoutRecoverCost, delegate(string err)
                    {
                        if (err != null)
                        {
                            Debug.LogErrorf(this, "({0}): Error adding funds (premium={1}, cost={2}, cash balance={3}, gold balance={4})",
                                            this, premium, MetaGame.meta.knockoutRecoverCost, MetaGame.player.cash, MetaGame.player.gold);
                        }
                        else
                        {
                            EnsureEnoughRecoveredWrestlers(onComplete);
                        }
                    });
            }
            else
            {
                MetaGame.meta.RecoverFromKnockout(best, delegate(bool ok)
                    {
                        if (!ok)
                        {
                            Debug.LogErrorf(this, "({0}): Error recovering (premium={1}, cost={2}, cash balance={3}, gold balance={4}, recover={5})",
                                this, premium, MetaGame.meta.knockoutRecoverCost, MetaGame.player.cash, MetaGame.player.gold, best.id);
                        }
                        else
                        {
                            EnsureEnoughRecoveredWrestlers(onComplete);
                        }
                    });
            }
        }
        else
        {
            onComplete();
        }
    }

    /// <summary>
    /// Returns a deferred LINQ query, so the knockout and restriction checks run again each time it
    /// is enumerated. Callers therefore see the state as of enumeration, not as of the call.
    /// </summary>
    IEnumerable<WrestlerCard> GetEligibleWrestlers()
    {
        IEnumerable<WrestlerCard> wrestlers = MetaGame.player.wrestlers.Where(wc => !wc.knockedOut);
        if (scenarioContext.CurrentBout().type == BoutType.Restricted && scenarioContext.DoRespectRestrictions())
        {
            wrestlers = wrestlers.Where(wc => !MetaGame.player.IsExcludedByRestriction(scenarioContext.CurrentBout(), wc));
        }

        return wrestlers;
    }

    /// <summary>
    /// When the scenario asks for the best team, it first makes sure enough wrestlers are recovered
    /// and then fills the slots with the strongest eligible cards. Otherwise it goes straight to
    /// onComplete.
    /// </summary>
    void EnsureBestTeamSelected(Action onComplete)
    {
        if (scenarioContext.EnsureBestTeam())
        {
            EnsureEnoughRecoveredWrestlers(() => {
                IEnumerable<WrestlerCard> wrestlers = GetEligibleWrestlers();
                SwapInBestThree(wrestlers);
                if (onComplete != null)
                {
                    onComplete();
                }
            });
        }
        else if (onComplete != null)
        {
            onComplete();
        }
    }

    /// <summary>
    /// Fills slots 0, 1 and 2 with the highest statsPoints cards, in descending order. With only
    /// two eligible cards, slots 0 and 1 are replaced, slot 2 keeps its card, and the method
    /// returns false.
    /// </summary>
    public static bool SwapInBestThree(IEnumerable<WrestlerCard> availableWrestlers)
    {
        int toReplace = 0;
        foreach (WrestlerCard card in availableWrestlers.OrderBy(wc => -wc.statsPoints).Take(3))
        {
            MetaGame.player.ReplaceWrestlerInTagTeam(MetaGame.player.selectedTagTeam, toReplace++, card);
        }
        return toReplace >= 3;
    }

    /// <summary>
    /// Advances the run after a bout. Returns false once the run has ended and true while a new
    /// step has been started asynchronously. A finished trial is counted before IsFinished is
    /// checked, so the final trial counts toward numTrials.
    /// </summary>
    public bool ContinueSimulating()
    {
        if (IsTrialFinished)
        {
            Debug.Logf(this, "/({0}): Simulation trial is finished!", this);
            trialsFinished++;
            EndTrial();
        }
        
        if (IsFinished)
        {
            // End!
            Debug.Logf(this, "/({0}): Simulation finished!", this);
            EndSimulation();
            return false;
        }
        else
        {
            GachaIfPossible(() => {
                // Checked again after gacha. A finished trial starts a new one from the snapshot;
                // otherwise the scenario supplies the next bout. Either path ends in SimulateBout.
                if (IsTrialFinished)
                {
                    Debug.Logf(this, "/({0}): Simulation trial is finished!", this);
                    StartTrial(() => SimulateBout(MetaGame.player.selectedTagTeam));
                }
                else
                {            
                    NextBout(() => SimulateBout(MetaGame.player.selectedTagTeam));
                }
            });
        }

        return true;
    }
    
    /// <summary>
    /// Prepares the team and optionally promotes cards, then hands the scenario's current bout to
    /// the game. The StartBout callback is empty, so later progress comes from game events such as
    /// StartRound and HandlePlayerDied.
    /// </summary>
    public void SimulateBout(TagTeamCard team)
    {
        // Select right team! Gacha etc!
        EnsureBestTeamSelected(() => {
            if (scenarioContext.PromoteWhenPossible)
            {
                PromoteIfPossible(() => {
                    Debug.Logf(this, "Simulation ({0}): PlayBout: {1}, team: {2}", this, scenarioContext.CurrentBout(), team);
                    MetaGame.meta.StartBout(scenarioContext.CurrentBout(),
                        team,
                        true /* ignore transitions */,
                        null /* skip bouts in this list */,
                        (error, dict, changes) => { });
                });
            }
            else
            {
                Debug.Logf(this, "Simulation ({0}): PlayBout: {1}, team: {2}", this, scenarioContext.CurrentBout(), team);
                MetaGame.meta.StartBout(scenarioContext.CurrentBout(),
                    team,
                    true /* ignore transitions */,
                    null /* skip bouts in this list */,
                    (error, dict, changes) => { });
            }
        });
    }

    /// <summary>
    /// pending starts at 1 as a guard, so onComplete cannot fire while the loop is still starting
    /// promotions, even if callbacks finish at once. The final done() releases the guard. For
    /// example, with two promotable cards pending reaches 3, and the two callbacks plus the final
    /// done() bring it to 0, so onComplete runs once.
    /// </summary>
    void PromoteIfPossible(Action onComplete)
    {
        int pending = 1;
        Action done = () => { if (--pending == 0) onComplete(); };
        foreach (WrestlerCard card in MetaGame.player.wrestlers)
        {
            // A null result from CanBePromoted means the card can be promoted. Every such card is
            // promoted, and onComplete runs once after all of them have finished.
            if (card.CanBePromoted() == null)
            {
                pending++;
                Promote(card, done);
            }
            else if (card.CanPromoteWhenBeltAssigned())
            {
                pending++;
                // Promotion is tried after equipping whatever error the belt call reports.
                MetaGame.meta.EquipBelt(card, card.EquippableBelt(), (err) => Promote(card, done));
                break;
            }
        }
        done();
    }

    void Promote(WrestlerCard card, Action onComplete)
    {
        Debug.Logf(this, "/({0}): Triying to promote card={1}", this, card);
        // Tier 2 cards are promoted with Baby alignment; all others keep their definition's
        // original alignment.
        WrestlerAlignment newPromotionAlignment = (card.def.tier == 2) ? WrestlerAlignment.Baby : card.def.originalAlignment;

        MetaGame.meta.PromoteWrestler(card, newPromotionAlignment, delegate(bool success, WrestlerCard promotionWrestler)
        {
            Debug.Logf(this, "/({0}): Promotion result succcess={1}", this, success);
            // Called whatever the promotion result, so PromoteIfPossible's counter always reaches
            // zero.
            onComplete();
        });
    }

    /// <summary>
    /// Must be called before any other member that reads scenarioContext or settings. The chain is:
    /// unlock the starting match, take the player snapshot, start the first trial, unblock the
    /// screens, and play the first bout. runInBackground keeps the simulation going while the
    /// window lacks focus.
    /// </summary>
    public void StartSimulation(SimulationSettings settings, int numTrials, int maxContinues)
    {
        Application.runInBackground = true;
        simulationGuid = Guid.NewGuid();
        this.settings = settings;
        scenarioContext = SimulationMenu.GetScenario(settings.scenario).MakeContext(settings);
        this.numTrials = numTrials;
        this.maxContinuesPerBout = maxContinues;
        DebugMenu.UnlockMatch(BoutDef.Find(settings.startMatchId, settings.startBoutId).match, () =>
            {
                MetaGame.player.CreateSnapshot(delegate(string snapshotId)
                    {
                        this.playerProfileSnapshot = snapshotId;
                        this.StartTrial(() =>
                            {
                                MetaGame.screens.BlockAll(false);
                                this.SimulateBout(MetaGame.player.selectedTagTeam);
                            });
                    });
            });
    }

    /// <summary>
    /// Gives the trial a new guid and restores the starting snapshot. The chain goes on even if the
    /// restore fails, so that trial may start from the current profile. It then resets the team,
    /// lets the scenario start its trial and first bout, and resets the continue counter before
    /// onComplete.
    /// </summary>
    void StartTrial(Action onComplete)
    {
        Debug.Logf(this, "/({0}): Simulation start trial", this);
        trialGuid = Guid.NewGuid();
        Debug.Logf(this, "({0}): Pre-restore snapshot cash={1}, gold={2}, wrestler count={3}", 
            this, MetaGame.player.cash, MetaGame.player.gold, MetaGame.player.wrestlersCount);
        MetaGame.player.RestoreSnapshot(playerProfileSnapshot, delegate(bool success)
            {
                if (!success)
                {
                    Debug.LogErrorf("({0}): Failed to restore snapshot", this);
                }
                else
                {
                    Debug.Logf(this, "({0}): Restored snapshot. cash={1}, gold={2}, wrestler count={3}", 
                        this, MetaGame.player.cash, MetaGame.player.gold, MetaGame.player.wrestlersCount);
                }
                SimulationMenu.ResetTeam(settings, () => 
                {
                    scenarioContext.StartTrial(delegate
                    {
                        scenarioContext.StartBout(() =>
                        {
                            StartBout();
                            onComplete();
                        });
                    });
                });
            });
    }
    
    void EndTrial()
    {
    }
    
    public void EndSimulation()
    {
        ReportResults();
        SelfDestruct();
    }

    /// <summary>
    /// Sums every counter over the given rounds and sets count to the number of rounds.
    /// startingCash and startingGold are assigned, not summed, so they hold the last round's
    /// values. Each round is expected to have three wrestler details and ability arrays as long as
    /// the totals'.
    /// </summary>
    public RoundResults AggregateResults(IEnumerable<RoundResults> results, out int count)
    {
        RoundResults total = new RoundResults();
        total.wrestlerDetails = new RoundResults.WrestlerDetails[3];
        count = 0;
        foreach (var round in results)
        {
            count++;
            total.win += round.win;
            total.numNormalAiFlings += round.numNormalAiFlings;
            total.numNormalPlayerFlings += round.numNormalPlayerFlings;
            total.numSpecialAiAttacks += round.numSpecialAiAttacks;
            total.tagHits += round.tagHits;
            total.bumpAiDamage += round.bumpAiDamage;
            total.nonAttackAiDamage += round.nonAttackAiDamage;
            total.bumpPlayerDamage += round.bumpPlayerDamage;
            total.bossPlayerDamage += round.bossPlayerDamage;
            for (int i = 0; i < round.abilityAiUsages.Length; i++)
            {
                total.abilityAiUsages[i] += round.abilityAiUsages[i];
                total.abilityAiDamage[i] += round.abilityAiDamage[i];
                total.abilityPlayerUsages[i] += round.abilityPlayerUsages[i];
                total.abilityPlayerDamage[i] += round.abilityPlayerDamage[i];
            }
            total.nonAttackPlayerDamage += round.nonAttackPlayerDamage;
            total.numContinues += round.numContinues;
            total.numCaptures += round.numCaptures;
            total.knockedOutWrestlers += round.knockedOutWrestlers;
            total.knockedOutWrestlersAtEnd += round.knockedOutWrestlersAtEnd;
            total.healthRemainingFraction += round.healthRemainingFraction;
            total.healthRestoredFromPickUps += round.healthRestoredFromPickUps;
            total.numHealthPickedUp += round.numHealthPickedUp;
            total.teamPower += round.teamPower;
            total.startingCash = round.startingCash;
            total.startingGold = round.startingGold;
            for (int i = 0; i < 3; i++)
            {
                RoundResults.WrestlerDetails wdr = round.wrestlerDetails[i];
                // A new details object is made for every round, so after the loop each slot holds
                // the last round's tier, level and xp rather than a sum.
                RoundResults.WrestlerDetails wdt = total.wrestlerDetails[i] = new RoundResults.WrestlerDetails();
                wdt.tier += wdr.tier;
                wdt.level += wdr.level;
                wdt.xp += wdr.xp;
            }
        }
        return total;
    }

    /// <summary>
    /// Turns totals into averages per count. win is passed in already as a percentage. With count
    /// zero, the float divisions give infinity or NaN instead of throwing.
    /// </summary>
    public void ReportAggregatedResults(RoundResults total, int count, float win, StringBuilder sb, string description)
    {
        float f = count;
        sb.AppendFormat("Average results for {0}:\n-\n", description);
        sb.AppendFormat("win%: {0}\n", win);
        sb.AppendFormat("player flings: {0}\n", total.numNormalPlayerFlings / f);
        sb.AppendFormat("ai flings: {0}\n", total.numNormalAiFlings / f);
        sb.AppendFormat("num continues: {0}\n", total.numContinues / f);
        sb.AppendFormat("knocked out: {0}\n", total.knockedOutWrestlers / f);
        sb.AppendFormat("knocked out at end: {0}\n", total.knockedOutWrestlersAtEnd / f);
        
        // Average damage to the AI per normal player fling. For example, bumpAiDamage 500 over 50
        // flings gives 10.
        float plyrFlingDmg = total.bumpAiDamage / total.numNormalPlayerFlings;
        for (int i = 0; i < total.abilityAiDamage.Length; i++)
        {
            if (total.abilityPlayerUsages[i] > 0)
            {
                AbilityDef ability = MetaGame.meta.abilitiesList[i];
                sb.AppendFormat("Damage to AI by ability {0}: {1} usages, {2} damage\n", ability.id, total.abilityPlayerUsages[i] / f, total.abilityAiDamage[i] / f);
                if (ability.abilityPrefab && ability.abilityPrefab.IsCountdownAbility())
                {
                    // For countdown abilities, the damage a normal fling would have done is taken
                    // away for each use. For example, 300 ability damage over 20 uses at 10 per
                    // fling gives 100, which is 25 per round when count is 4.
                    float estDmgPost = total.abilityAiDamage[i] - plyrFlingDmg * total.abilityPlayerUsages[i];
                    sb.AppendFormat("Ability {0} against AI: {1} estimated additional damage\n", ability.id, estDmgPost / f);
                }
            }
        }
        
        // Same estimate the other way round: average damage to the player per normal AI fling.
        float aiFlingDmg = total.bumpPlayerDamage / total.numNormalAiFlings;
        for (int i = 0; i < total.abilityPlayerDamage.Length; i++)
        {
            if (total.abilityAiUsages[i] > 0)
            {
                AbilityDef ability = MetaGame.meta.abilitiesList[i];
                sb.AppendFormat("Damage to Player by ability {0}: {1} usages, {2} damage\n", ability.id, total.abilityAiUsages[i] / f, total.abilityPlayerDamage[i] / f);
                if (ability.abilityPrefab && ability.abilityPrefab.IsCountdownAbility())
                {
                    float estDmgPost = total.abilityPlayerDamage[i] - aiFlingDmg * total.abilityAiUsages[i];
                    sb.AppendFormat("Ability {0} against Player: {1} estimated additional damage\n", ability.id, estDmgPost / f);
                }
            }
        }
        sb.AppendLine("-");
    }

    /// <summary>
    /// Win rate here is per trial: a trial fails the bout if any of its rounds was lost. For
    /// example, five trials with one failing gives 80. count is divided by the bout's round count
    /// (integer division), so 12 rounds over a 3-round bout averages per bout over 4.
    /// </summary>
    public void SummariseBout(BoutDef boutDef, StringBuilder sb)
    {
        sb.AppendLine("------------");
        
        int count;
        IEnumerable<RoundResults> roundsInBout = allResults.Where(round => round.def.match == boutDef.match.matchId && round.def.bout == boutDef.boutId);
        var total = AggregateResults(roundsInBout, out count);
        
        int trialsTotal = roundsInBout.Select(round => round.trialGuid).Distinct().Count();
        int trialsFail = roundsInBout.Where(round => round.win == 0).Select(round => round.trialGuid).Distinct().Count();
        // Match and bout numbers are shown 1-based.
        ReportAggregatedResults(total, count / boutDef.rounds.Count, 100 * (trialsTotal - trialsFail) / (float)trialsTotal, sb, string.Format("match {0}, bout {1}", boutDef.match.matchId + 1, boutDef.boutId + 1));
    }
    
    /// <summary>
    /// Win is 0 or 1 per round, so this is the share of rounds won. For example, 7 wins in 10
    /// rounds gives 70.
    /// </summary>
    public void SummariseRound(RoundDef roundDef, StringBuilder sb)
    {
        int count;
        IEnumerable<RoundResults> roundsInBout = allResults.Where(round => round.def.match == roundDef.match && round.def.bout == roundDef.bout && round.def.round == roundDef.round);
        var total = AggregateResults(roundsInBout, out count);
        ReportAggregatedResults(total, count, 100 * total.win / (float)count, sb, string.Format("match {0}, bout {1}, round {2}", roundDef.match + 1, roundDef.bout + 1, roundDef.round + 1));
    }

    /// <summary>
    /// Adds one CSV row for the round. The column set depends on settings.reportAbilitiesDamage,
    /// which adds two columns per ability in abilitiesList order.
    /// </summary>
    void ReportRoundResult(RoundResults result)
    {
        var settings = this.settings;
        
        csv.NewLine();
        
        csv.Set("simulationGuid", result.simulationGuid.ToString());
        csv.Set("trialGuid", result.trialGuid.ToString());
        // Match, bout and round are written 1-based, as in the text summaries.
        csv.Set("match", result.def.match+1);
        csv.Set("bout", result.def.bout+1);
        csv.Set("round", result.def.round+1);
        csv.Set("timestamp", System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
        csv.Set("win", result.win);
        csv.Set("numNormalAiFlings", result.numNormalAiFlings);
        csv.Set("numNormalPlayerFlings", result.numNormalPlayerFlings);
        csv.Set("numSpecialAiAttacks", result.numSpecialAiAttacks);
        csv.Set("tagHits", result.tagHits);
        csv.Set("bumpAiDamage", result.bumpAiDamage);
        if (settings.reportAbilitiesDamage)
        {
            for (int i = 0; i < result.abilityAiDamage.Length; i++)
            {
                csv.Set("abilityAiDamage-"+MetaGame.meta.abilitiesList[i].id, result.abilityAiDamage[i]);
                csv.Set("abilityAiUsages-"+MetaGame.meta.abilitiesList[i].id, result.abilityAiUsages[i]);
            }
        }
        csv.Set("nonAttackAiDamage", result.nonAttackAiDamage);
        csv.Set("bumpPlayerDamage", result.bumpPlayerDamage);
        csv.Set("bossPlayerDamage", result.bossPlayerDamage);
        if (settings.reportAbilitiesDamage)
        {
            for (int i = 0; i < result.abilityPlayerDamage.Length; i++)
            {
                csv.Set("abilityPlayerDamage-" + MetaGame.meta.abilitiesList[i].id, result.abilityPlayerDamage[i]);
                csv.Set("abilityPlayerUsages-" + MetaGame.meta.abilitiesList[i].id, result.abilityPlayerUsages[i]);
            }
        }
        csv.Set("nonAttackPlayerDamage", result.nonAttackPlayerDamage);
        csv.Set("numContinues", result.numContinues);
        csv.Set("numCaptures", result.numCaptures);
        csv.Set("knockedOutWrestlers", result.knockedOutWrestlers);
        csv.Set("knockedOutWrestlersAtEnd", result.knockedOutWrestlersAtEnd);
        csv.Set("healthRemainingFraction", result.healthRemainingFraction);
        csv.Set("numHealthPickedUp", result.numHealthPickedUp);
        csv.Set("healthRestoredFromPickUps", result.healthRestoredFromPickUps);
        csv.Set("startingGold", result.startingGold);
        csv.Set("startingCash", result.startingCash);
        // Wrestler columns w1 to w3 read exactly three details entries.
        for (int i = 0; i < 3; i++)
        {
            RoundResults.WrestlerDetails wd = result.wrestlerDetails[i];
            csv.Set("w"+(i+1)+"DefId", wd.defId);
            csv.Set("w"+(i+1)+"CardId", wd.cardId);
            csv.Set("w"+(i+1)+"xp", wd.xp);
            csv.Set("w"+(i+1)+"tier", wd.tier);
            csv.Set("w"+(i+1)+"level", wd.level);
        }
        csv.Set("teamPower", result.teamPower);
    }

    public void ReportResults()
    {
    }

    /// <summary>
    /// Called when the player's side loses. The scenario decides whether to continue. Each continue
    /// counts against both the round and the bout. Once the bout passes maxContinuesPerBout the
    /// round is marked lost, and StartRound also starts the bout's later rounds as losses. For
    /// example, with a limit of 2, the third continue gives 3 &gt; 2.
    /// </summary>
    public virtual void HandlePlayerDied(Match match)
    {
        if (scenarioContext.DoContinue(match))
        {
            match.OnContinue();
            currentRound.numContinues++; // until we can get something better
            if (++continuesInBout > maxContinuesPerBout)
            {
                currentRound.win = 0; // until we can get something better
            }
            Debug.Logf(this, "/({0}): continuesInBout={1}, maxContinuesPerBout={2}", this, continuesInBout, maxContinuesPerBout);
        }
        else
        {
            // Declining the continue always counts the round as lost.
            match.OnDismissContinue();
            currentRound.win = 0; // until we can get something better
        }
    }
}
