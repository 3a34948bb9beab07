/*
 * Describes one match loaded from a CSV row and links it to the rest of the meta data. The match
 * number is shifted to a zero-based id. Its bouts are gathered lazily from the global bout list by
 * matching id and then cached, and the typed bout helpers all walk that cached list in its order.
 * The neighbour lookups index the global match list directly by id, so they assume that list holds
 * each match at the position equal to its id.
 */
using System.Collections.Generic;

using UnityEngine;
using Brameren;

public class MatchDef : MetaGame.MetaDef
{
    public int matchId;
    public string nameEn;
    public string descriptionEn;
    public string matchCurve;
    public int maxDifficulty;
    public string matchBossID;
    public string wrestlerTag;
    public string bossTauntEn;

    /// <summary>
    /// Filled on the first read of bouts and reused afterwards, so later changes to the global bout
    /// list are not picked up.
    /// </summary>
    private List<BoutDef> _bouts;
    public List<BoutDef> bouts
    {
        get
        {
            if(_bouts == null)
            {
                _bouts = new List<BoutDef>();
                foreach(BoutDef bout in MetaGame.meta.bouts)
                {
                    if(bout.matchId == matchId)
                    _bouts.Add(bout);
                }
            }
            return _bouts;
        }
    }

    public override string ToString()
    {
        return string.Format("[MatchDef: matchId={0}, nameEn={1}, played={2}, completed={3}, locked={4}]", matchId, nameEn, played, completed, locked);
    }

    public int lastBoutId
    {
        // Reads the player's last boss bout whatever match it belongs to, and gives -1 when there
        // is none.
        get { return MetaGame.player.lastBossBout == null ? -1 : MetaGame.player.lastBossBout.boutId; }
    }

    public WrestlerDef bossDef
    {
        get { return WrestlerDef.FindById(matchBossID); }
    }

    public MatchDef prev
    {
        // Uses matchId as a list index, so matchId 3 returns matches[2] and match 0 has no
        // previous match.
        get { return matchId == 0 ? null : MetaGame.meta.matches[matchId - 1]; }
    }

    public MatchDef next
    {
        // Null for the last match; with 5 matches that is id 4.
        get { return matchId == MetaGame.meta.matches.Count - 1 ? null : MetaGame.meta.matches[matchId + 1]; }
    }
    
    public override void Load(CSVReader csv)
    {
        // The CSV numbers matches from 1, and subtracting 1 lines them up with list indices for
        // prev and next.
        matchId = int.Parse(csv.Get("match", string.Empty)) - 1;
        nameEn = csv.Get("matchen", string.Empty);
        descriptionEn = csv.Get("descriptionen", string.Empty);
        matchCurve = csv.Get("matchcurve", string.Empty);
        maxDifficulty = int.Parse(csv.Get("maxdifficulty", string.Empty));
        matchBossID = csv.Get("matchbossid", string.Empty);
        wrestlerTag = csv.Get("wrestlertag", string.Empty);
        bossTauntEn = csv.Get("matchbosstaunt", string.Empty);
    }

    public bool played {
        get
        {
            return false;
        }
    }

    public bool completed {
        get
        {
            return false;
        }
    }

    public bool locked
    {
        get
        {
            // A match is locked only when its id is above the player's next unlocked match, and
            // nothing is locked when there is no such match. With next unlocked id 2, match 3 is
            // locked and match 2 is not.
            MatchDef m = MetaGame.player.GetNextUnlockedMatch();
            if(m == null) return false;
            return m.matchId < matchId;
        }
    }

    public BoutDef GetFirstBout(BoutType type)
    {
        foreach(BoutDef def in bouts)
            if(def.type == type)
                return def;
        return null;
    }

    public int GetCount(BoutType type)
    {
        int count = 0;
        foreach (BoutDef def in bouts)
            if (def.type == type)
                count++;
        return count;
    }

    /// <summary>
    /// Returns the 1-based position of bout among the bouts of the given type, so the second bout
    /// of that type gives 2. A null bout gives 0, and a bout that is not found gives the total
    /// count of that type.
    /// </summary>
    public int GetIndex(BoutDef bout, BoutType type)
    {
        if (bout == null) return 0;

        int count = 0;       
        foreach (BoutDef b in bouts)
            if (b.type == type)
            {
                count++;
                if (bout == b)
                    return count;
            }

        return count;
    }
}
