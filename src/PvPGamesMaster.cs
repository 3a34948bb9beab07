/*
 * Runs turn order and round outcome for a two-player match. SetupTeams must be called first. It
 * starts the round and loads the scenario. Depending on which seat of the bout setting is local,
 * it builds the local side with SetupPlayerWrestlers and the remote side from the other player's
 * data, then starts an alternating wrestler iterator. GetWrestlerForNextMove advances that
 * iterator, sometimes lets the current wrestler go again, and raises the mini-round pickup event
 * while the round is in progress. Round results are judged from the local player's side.
 */
using System.Collections.Generic;
using UnityEngine;

public class PvPGamesMaster : GamesMasterBase
{
    public Team Player1Team { get; private set; }
    public Team Player2Team { get; private set; }

    public Team LocalTeam { get; private set; }
    public Team RemoteTeam { get; private set; }

    public PvPGamesMaster(Match match) : base(match)
    {
    }

    /// <summary>
    /// Created by SetupTeams; GetWrestlerForNextMove expects it never to run out.
    /// </summary>
    System.Collections.Generic.IEnumerator<Wrestler> _wrestlerEnumerator;
    
    public override void SetupTeams()
    {
        BoutProgress boutProgress = SingletonComponent<BoutProgress>.instance;

        boutProgress.StartNextRound();
        
        _match.SetupScenario(SingletonComponent<BoutProgress>.instance.roundDef.scenario);

        var setting = Match.instance.replayController.boutSetting;
        
        // Seat 0 is Player1. The local side is always team 1 and the remote side team 2, while the
        // "1p"/"2p" label follows the seat.
        if (Match.instance.replayController.boutSetting.players[0].IsLocalPlayer)
        {
            PlayerData p2Data          = setting.players[1];

            Team t = boutProgress.SetupPlayerWrestlers(_match, 1, "1p");
            Player1Team = t;
            LocalTeam = t;

            t = boutProgress.SetupPvPOpponentWrestlers(_match, 2, "2p", p2Data);
            Player2Team = t;
            RemoteTeam = t;
        }
        else
        {
            PlayerData p1Data  = setting.players[0];

            Team t = boutProgress.SetupPvPOpponentWrestlers(_match, 2, "1p", p1Data);
            Player1Team = t;
            RemoteTeam = t;
           
            t = boutProgress.SetupPlayerWrestlers(_match, 1, "2p");
            Player2Team = t;
            LocalTeam = t;
        }

        _teams.Clear();
        _teams.Add(Player1Team);
        _teams.Add(Player2Team);

        _wrestlerEnumerator = AlternatingWrestlersIterator();
    }

    public override Wrestler GetWrestlerForNextMove(bool passTime)
    {
        Wrestler wrestler = _wrestlerEnumerator.Current;

        // extraAttackChance is a fraction scaled to percent: 0.25 becomes 25, which passes for 25
        // of the 100 integers Range(0, 100) can return. The hadBonusAttack flag stops a wrestler
        // from taking two bonus moves in a row.
        if (passTime && wrestler != null && wrestler.card != null && !wrestler.hadBonusAttack
                  && wrestler.card.consumable != null
                  && Random.Range(0, 100) < (int)(wrestler.card.consumable.extraAttackChance * 100))
        {
            wrestler.hadBonusAttack = true;
            Debug.Log("Bonus Attack!");
        }
        else
        {
            if (wrestler != null)
            {
                // Clearing the flag here lets the wrestler earn a bonus again on its next turn
                // before the iterator moves on.
                wrestler.hadBonusAttack = false;
            }

            if (!_wrestlerEnumerator.MoveNext())
            {
                Debug.LogErrorf("({0}): Expected eternal iteration...", this);
            }

            wrestler = _wrestlerEnumerator.Current;
        }

        // Here the mini-round pickup event fires on every passing move, with the wrestler about to
        // act.
        if (passTime && _match.onAddMiniRoundPickups != null && GetRoundCompletionState() == MetaGame.Round.ResultType.InProgress)
        {
            _match.onAddMiniRoundPickups(wrestler);
        }
        
        return wrestler;
    }

    public override void Continue(System.Action onComplete)
    {
    }

    public override bool HaveNextRound()
    {
        return SingletonComponent<BoutProgress>.instance.roundNumber == -1;
    }

    public override MetaGame.Round.ResultType GetRoundCompletionState()
    {
        // The local team is checked first, so if both teams are dead the remote player wins.
        if (LocalTeam.AllDead)
        {
            Debug.Logf("({0}): Game Over! Player2 wins!", this);
            return MetaGame.Round.ResultType.PvPRemotePlayerWin;
        }

        if (RemoteTeam.AllDead)
        {
            Debug.Logf("({0}): Game Over! Player1 wins!", this);
            return MetaGame.Round.ResultType.PvPLocalPlayerWin;
        }

        return MetaGame.Round.ResultType.InProgress;
    }
}
