/*
 * Defines simulation scenarios: a scenario asset builds a per-run ScenarioContext from
 * SimulationSettings. The context answers which bout to play next, whether the trial is finished
 * and which optional behaviours apply. In the base context, bout start completes at once, no
 * last-trial decision is made and every flag returns true. UnlockNextMatchScenario picks bouts
 * from the player's progress, searching back from the next unlocked match for a boss, then a
 * restricted, then a training bout. It ends a trial once no bout remains or the next one lies past
 * the end match.
 */
using System;
using System.Linq;

public abstract class SimulationScenarioBase : UnityEngine.ScriptableObject
{
  public abstract ScenarioContext MakeContext(SimulationSettings settings);

  public abstract class ScenarioContext
  {
    public virtual void StartBout(Action onComplete)
    {
      onComplete();
    }
    public abstract void NextBout(Action<BoutDef> onComplete);

    public virtual void ReportRoundResult(Simulation.RoundResults result)
    {
    }

    public virtual bool DecideLastTrial(out bool isLast)
    {
      isLast = false;
      return false;
    }

    public virtual bool PromoteWhenPossible
    {
      get{return true;}
    }

    public virtual bool DoContinue(Match match)
    {
      return true;
    }

    public virtual bool DoRespectRestrictions()
    {
      return true;
    }

    public virtual bool DoGachaIfPossible()
    {
      return true;
    }

    public virtual bool EnsureBestTeam()
    {
      return true;
    }
    public abstract bool IsTrialFinished{ get; }

    public abstract void StartTrial(Action onComplete);

    public abstract BoutDef CurrentBout();
  }
}

[System.Serializable]
public class UnlockNextMatchScenario : SimulationScenarioBase
{
  public override SimulationScenarioBase.ScenarioContext MakeContext(SimulationSettings settings)
  {
    var ctx = new UnlockNextMatchScenarioContext(settings);
    return ctx;
  }

  public class UnlockNextMatchScenarioContext : ScenarioContext
  {
    private MatchDef endMatch;
    private BoutDef curBout;


    /// <summary>
    /// Only the match that contains the end bout is kept; the end bout id itself does not limit the
    /// search.
    /// </summary>
    public UnlockNextMatchScenarioContext(SimulationSettings settings)
    {
      var endBout = BoutDef.Find(settings.endMatchId, settings.endBoutId);
      this.endMatch = endBout.match;
    }

    public override void NextBout(Action<BoutDef> onComplete)
    {
      curBout = FindNextBout();
      onComplete(curBout);
    }

    /// <summary>
    /// A bout is playable when the player meets its restriction, the tag team's combined power lies
    /// within minSquadPower to maxSquadPower inclusive, and the bout is not shown as locked. For
    /// example, power 120 fits a 100–150 range but not 130–150.
    /// </summary>
    private bool PlayerMeetsRequirements(BoutDef bout)
    {
      bool result = MetaGame.player.IsMeetingRestriction(bout) &&
        (MetaGame.player.selectedTagTeam.combinedPower >= bout.minSquadPower) && 
          (MetaGame.player.selectedTagTeam.combinedPower <= bout.maxSquadPower) && 
          (!MetaGame.player.ShowBoutAsLocked(bout));
      Debug.Logf("/({0}): PlayerMeetsRequirements={1} MetaGame.player.IsMeetingRestriction(bout)={2}, MetaGame.player.selectedTagTeam.combinedPower={3}, bout.minSquadPower={4}, bout.maxSquadPower={5}, MetaGame.player.ShowBoutAsLocked(bout)={6}",
        bout, result, MetaGame.player.IsMeetingRestriction(bout), MetaGame.player.selectedTagTeam.combinedPower, bout.minSquadPower, bout.maxSquadPower, MetaGame.player.ShowBoutAsLocked(bout));
      return result;
    }

    /// <summary>
    /// For boss bouts, steps back through earlier bouts of that type until one meets the
    /// requirements or none remain. Other types return the first unlocked bout without checking it.
    /// </summary>
    private BoutDef GetPlayableBout(MatchDef match, BoutType boutType)
    {
      var result = MetaGame.player.GetNextUnlockedBout(match, boutType);
      while (result != null && !PlayerMeetsRequirements(result) && (boutType == BoutType.Boss)) {
        Debug.Logf("/({0}): GetUnlockedBout discarding {1}, requirements not met", match, result);
        result = result.prevOfType;
      }
      Debug.Logf("/({0}): GetUnlockedBout returning {1}", match, result);
      return result;
    }

    /// <summary>
    /// Starts at the player's next unlocked match and walks back through previous matches until one
    /// yields a bout; logs an error and returns null if none does.
    /// </summary>
    public BoutDef FindNextBout()
    {
      MatchDef checkMatch = MetaGame.player.GetNextUnlockedMatch();
      Debug.Logf("/({0}): FindNextBout ---- checkMatch={1}", this, checkMatch); 
      while (checkMatch != null) {
        var nextBout = FindNextBout(checkMatch);
        if (nextBout != null) {
          return nextBout;
        }
        checkMatch = checkMatch.prev;
        Debug.Logf("/({0}): FindNextBout no bout found, checking previous match={1}", this, checkMatch);
      }
      Debug.LogErrorf("/({0}): FindNextBout no bout found", this);
      return null;
    }


    public BoutDef FindNextBout(MatchDef match)
    {

      // 1. If a boss bout available return it
      BoutDef nextBout = GetPlayableBout(match, BoutType.Boss);
      Debug.Logf("/({0}): FindNextBout nextBout={1} (from match={2})", this, nextBout, match);
      // if this is the last match and there's no boss bout, don't consider anything else - it might be a training bout that's available throughout so just return null
      if (nextBout == null && match == this.endMatch) {
        return null;
      }
      Debug.Logf("/({0}): FindNextBout nextBout={1}", this, nextBout);
      if (nextBout != null && PlayerMeetsRequirements(nextBout)) {
        Debug.Logf("/({0}): FindNextBout Returning nextBout={1}", this, nextBout);
        return nextBout;
      }

      // 2. If a restricted bout available, assemble a team to fit the restrictions if possible with the wrestlers already available
      nextBout = GetPlayableBout(match, BoutType.Restricted);
      if (nextBout != null) {
        // Only wrestlers not excluded by the restriction and not knocked out are offered. The bout
        // is taken if a team could be formed and the bout then meets the requirements.
        bool possible = Simulation.SwapInBestThree(MetaGame.player.wrestlers.Where(w => {
          return !MetaGame.player.IsExcludedByRestriction(nextBout, w) && !w.knockedOut;
        }));
        if (possible && PlayerMeetsRequirements(nextBout)) {
          Debug.Logf("/({0}): FindNextBout Returning nextBout={1}", this, nextBout);
          return nextBout;
        }
      }
      else {
        Debug.Logf("/({0}): FindNextBout no unlocked restriction match found", this);
      }

      // 3. Play any training bouts we haven't played yet
      nextBout = GetPlayableBout(match, BoutType.Training);
      if (nextBout != null  && PlayerMeetsRequirements(nextBout)) {
        Debug.Logf("/({0}): FindNextBout Returning nextBout={1}", this, nextBout);
        return nextBout;
      }
      Debug.Logf("/({0}): FindNextBout no unlocked training match found", this);

      nextBout = null;
      Debug.LogWarningf("/({0}): FindNextBout Couldn't find bout nextBout={1}", this, nextBout);
      return null;
    }


    public override BoutDef CurrentBout()
    {
      return curBout;
    }

    /// <summary>
    /// Runs FindNextBout again on every read rather than using curBout. With an end match id of 4,
    /// a next bout in match 5 finishes the trial.
    /// </summary>
    public override bool IsTrialFinished
    {
      get
      {
        var nextBout = FindNextBout();
        return nextBout == null || nextBout.matchId > endMatch.matchId;
      }
    }

    /// <summary>
    /// Selects the first bout, which becomes CurrentBout, before signalling completion.
    /// </summary>
    public override void StartTrial(Action onComplete)
    {
      NextBout(onComplete:
        bout => {
          onComplete();
      });
    }
  }
}
