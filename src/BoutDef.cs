/*
 * Models one bout of a match from a CSV row: its rewards, squad-power bounds, an entry restriction
 * and the bouts that must be beaten to unlock it. Match and bout numbers are stored zero-based,
 * and the bout's rounds are collected from the meta's round list on first access. Whether a bout
 * counts as played depends on its type: boss bouts compare against the active round or the
 * player's last boss bout, and other bouts compare against the match's last bout id. That flag
 * then picks between first-time and replay rewards. The static Find methods scan the meta's bout
 * list linearly.
 */
using Brameren;
using UnityEngine;
using System.Collections.Generic;
using static MetaGame;

/// <summary>
/// A match and bout pair read from the unlock column. The values are stored as written in the CSV,
/// without the minus-one shift that Load applies to the bout's own ids, and -1 marks an unset
/// entry.
/// </summary>
public class UnlockedMatchBout
{
    public int matchId = -1;
    public int boutId = -1;
}

public class BoutDef : MetaDef
{
    // CSV data
    public int matchId;
    public int boutId;
    public string nameEn;
    public string descriptionEn;
    public int _xpReward;
    public int _xpReplayReward;
    public int _goldReward;
    public int _goldReplayReward;
    public int _cashReward;
    public int _cashReplayReward;
    public int _fansReward;
    public int _fansReplayReward;
    public int _beltReward;
    public int _beltReplayReward;
    public int minSquadPower;
    /// <summary>
    /// Stays int.MaxValue unless the squad power cell gives a range, so a single value sets only a
    /// lower bound.
    /// </summary>
    public int maxSquadPower = int.MaxValue;
    public BoutType type;
    public BoutDifficulty difficulty;
    public BoutRestriction restriction;
    /// <summary>
    /// Raw restriction cell: Tier and Age restrictions parse it into restrictionOp and
    /// restrictionAmount, and Role restrictions read it as a WrestlerRole name.
    /// </summary>
    public string restrictionExpr;
    public string restrictionOp;
    public int restrictionAmount;
    public string tauntEn;
    public List<UnlockedMatchBout> unlockRestriction;
    public string lockDescriptionEn;

    // Auto data
    private List<RoundDef> _rounds = null;

    // Properties
    public MatchDef match
    {
        get { return meta.matches[matchId]; }
    }
    public int uniqueId
    {
        // Packs both zero-based ids into one key; e.g. match 2, bout 5 gives 205. Keys stay
        // distinct only while boutId is below 100.
        get { return matchId * 100 + boutId; }
    }
    public List<RoundDef> rounds
    {
        get
        {
            // Filled once from meta.rounds in that list's order and then reused, so later changes
            // to meta.rounds are not seen here.
            if (_rounds == null)
            {
                _rounds = new List<RoundDef>();

                foreach (RoundDef round in meta.rounds)
                {
                    if (round.match == matchId && round.bout == boutId)
                        _rounds.Add(round);
                }
            }

            return _rounds;
        }
    }

    public WrestlerDef bossDef
    {
        get
        {
            // The boss is taken from the last round; this throws if the bout has no rounds.
            var lastRound = rounds[rounds.Count - 1];
            return lastRound.bossDef;
        }
    }

    public int xpReward
    {
        // Replay rewards apply only to Boss bouts that are already played; other bout types always
        // pay the first-time reward.
        get { return (played && type == BoutType.Boss) ? _xpReplayReward : _xpReward; }
    }
    public int goldReward
    {
        get { return (played && type == BoutType.Boss) ? _goldReplayReward : _goldReward; }
    }
    public int cashReward
    {
        get { return (played && type == BoutType.Boss) ? _cashReplayReward : _cashReward; }
    }
    public int fansReward
    {
        get { return (played && type == BoutType.Boss) ? _fansReplayReward : _fansReward; }
    }
    public int beltReward
    {
        get { return (played && type == BoutType.Boss) ? _beltReplayReward : _beltReward; }
    }

    // Methods
    public override string ToString()
    {
        return string.Format("[BoutDef: matchId={0}, boutId={1}, nameEn={2}]",
            matchId,
            boutId,
            nameEn
        );
    }

    public override void Load(CSVReader csv)
    {
        // Data
        matchId = int.Parse(csv.Get("match", string.Empty)) - 1;
        boutId = int.Parse(csv.Get("bout", string.Empty)) - 1;
        nameEn = csv.Get("bouten", string.Empty);
        descriptionEn = csv.Get("descriptionen", string.Empty);
        // Turns backslash-escaped quotes in the cell into plain quotes.
        descriptionEn = descriptionEn.Replace("\\\"", "\"");
        // Columns with an empty default must be present and numeric, or int.Parse throws; the gold
        // and belt columns default to 0.
        _xpReward = int.Parse(csv.Get("xp reward", string.Empty));
        _goldReward = int.Parse(csv.Get("gold reward", "0"));
        _cashReward = int.Parse(csv.Get("cash reward", string.Empty));
        _fansReward = int.Parse(csv.Get("fans reward", string.Empty));
        _beltReward = int.Parse(csv.Get("belt reward", "0"));
        _xpReplayReward = int.Parse(csv.Get("xp replay reward", string.Empty));
        _goldReplayReward = int.Parse(csv.Get("gold replay reward", "0"));
        _cashReplayReward = int.Parse(csv.Get("cash replay reward", string.Empty));
        _fansReplayReward = int.Parse(csv.Get("fans replay reward", string.Empty));
        _beltReplayReward = int.Parse(csv.Get("belt replay reward", "0"));
        // A missing type defaults to Boss, and a missing restriction or difficulty defaults to
        // None.
        type = (BoutType)System.Enum.Parse(typeof(BoutType), csv.Get("type", "Boss"));
        restriction = (BoutRestriction)System.Enum.Parse(typeof(BoutRestriction), csv.Get("restriction", "None"));
        difficulty = (BoutDifficulty)System.Enum.Parse(typeof(BoutDifficulty), csv.Get("difficulty", "None"));

        tauntEn = csv.Get("taunten", string.Empty);

        lockDescriptionEn = csv.Get("lockdescriptionen", string.Empty);
        lockDescriptionEn = lockDescriptionEn.Replace("\\\"", "\"");

        // Restriction parsing
        {
            var expr = restrictionExpr = csv.Get("restrexpr", string.Empty);

            if (!string.IsNullOrEmpty(expr))
            {
                // Leading <, > and = characters form the operator. For example, ">= 3" gives
                // restrictionOp ">="; the spaces are then skipped and TryParse reads 3.
                int i = 0;
                for (; i < expr.Length;i++)
                {
                    if (expr[i] != '<' && expr[i] != '>' && expr[i] != '=')
                        break;
                }

                if(i > 0)
                    restrictionOp = expr.Substring(0, i);
                
                for(; i < expr.Length;i++)
                {
                    if(expr[i] != ' ')
                        break;
                }

                // With no operator, e.g. a role name, the whole text goes to TryParse. The parse
                // fails, restrictionAmount becomes 0 and restrictionOp stays null.
                int.TryParse(expr.Substring(i), out restrictionAmount);
            }
        }

        // "10-20" sets min 10 and max 20, and "10" sets only the minimum. An empty cell splits to
        // one empty string and changes nothing.
        var mp = csv.Get("squad power", string.Empty).Split(new char[]{'-'});

        if(mp.Length == 1 && !string.IsNullOrEmpty(mp[0]))
            minSquadPower = int.Parse(mp[0]);
        else if(mp.Length > 1)
        {
            minSquadPower = int.Parse(mp[0]);
            maxSquadPower = int.Parse(mp[1]);
        }
            
        unlockRestriction = new List<UnlockedMatchBout>();

        var str = csv.Get("beatboutidtounlock", string.Empty);

        if (!string.IsNullOrEmpty(str))
        {
            // Alternatives are separated by " || ", and each one is written as match-bout; e.g.
            // "1-2 || 3-1" yields two entries.
            var strsplit = str.Split(new string[] { " || " }, System.StringSplitOptions.None);

            foreach (var stritem in strsplit)
            {
                var unlockMatchBout = new UnlockedMatchBout();

                var itemsplit = stritem.Split(new char[] { '-' });

                unlockMatchBout.matchId = int.Parse(itemsplit[0]);
                unlockMatchBout.boutId = int.Parse(itemsplit[1]);

                unlockRestriction.Add(unlockMatchBout);
            }
        }
    }

    // Boss bout specifics
    public bool played
    {
        get
        {
            // Boss bouts check the active round and the player's progress; any other type counts
            // as played when boutId does not exceed the match's lastBoutId.
            if (type == BoutType.Boss)
            {
                // While this bout is the current round's bout, the round's playedBoutBefore flag
                // is used instead of the player's progress.
                if (MetaGame.round != null && MetaGame.round.bout == this)
                    return MetaGame.round.playedBoutBefore;

                var lastPlayedBoutDef = MetaGame.player.lastBossBout;

                if (lastPlayedBoutDef == null)
                    return false;

                // Progress compares as (match, bout) pairs. With the last boss bout at match 1,
                // bout 3, every bout of match 0 and bouts 0 to 3 of match 1 count as played.
                if (lastPlayedBoutDef.matchId > matchId || (lastPlayedBoutDef.matchId == matchId && lastPlayedBoutDef.boutId >= boutId))
                    return true;
                else
                    return false;
            }
            else
                return boutId <= match.lastBoutId;
        }
    }

    public bool rewardClaimed
    {
        // Claimed is the same as played, so the rewards of any played bout count as claimed.
        get { return played; }
    }

    public BoutDef prev
    {
        // Neighbours are looked up by id within the same match; the result is null when that id
        // does not exist, e.g. prev of bout 0.
        get { return Find(matchId, boutId - 1); }
    }

    public BoutDef next
    {
        get { return Find(matchId, boutId + 1); }
    }

    public BoutDef prevOfType
    {
        get
        {
            // Walks backward through prev until a bout of the same type appears; returns null if
            // none does.
            var it = this;
            while ((it = it.prev) != null)
            {
                if (it.type == type)
                    return it;
            }

            return null;
        }
    }

    public BoutDef nextOfType
    {
        get
        {
            var it = this;
            while ((it = it.next) != null)
            {
                if (it.type == type)
                    return it;
            }

            return null;
        }
    }

    /// <summary>
    /// Linear scan over meta.bouts that returns the first match or null.
    /// </summary>
    public static BoutDef Find(int uniqueId)
    {
        foreach (var def in meta.bouts)
        {
            if (def.uniqueId == uniqueId)
                return def;
        }

        return null;
    }

    public static BoutDef Find(int matchId, int boutId)
    {
        foreach (var def in meta.bouts)
        {
            if (def.matchId == matchId && def.boutId == boutId)
                return def;
        }

        return null;
    }

    public BeltDef beltRewardDef
    {
        // Indexes the belt table directly with beltReward, which already switches to the replay
        // value for played boss bouts, so a belt with that id must exist.
        get { return meta.belts[beltReward]; }
    }

    public string GetRestrictionDescription()
    {
        switch (restriction)
        {
            case BoutRestriction.Boys:
                return TextDef.Get("restriction", "boys");
            case BoutRestriction.Girls:
                return TextDef.Get("restriction", "girls");
            case BoutRestriction.Faces:
                return TextDef.Get("restriction", "faces");
            case BoutRestriction.Heels:
                return TextDef.Get("restriction", "heels");
            case BoutRestriction.Tier:
                // Tier and Age fill the localized template with the parsed operator and amount;
                // Role shows the raw expression in upper case.
                return string.Format(TextDef.Get("restriction", "tier"), restrictionOp, restrictionAmount);
            case BoutRestriction.Age:
                return string.Format(TextDef.Get("restriction", "age"), restrictionOp, restrictionAmount);
            case BoutRestriction.Role:
                return string.Format(TextDef.Get("restriction", "role"), restrictionExpr.ToUpper());
            case BoutRestriction.None:
                // None returns a fixed literal rather than localized text.
                return "NONE";
            default:
                return string.Empty;
        }
    }

    public bool IsMeetingRestriction(WrestlerRole role)
    {
        // Enum.Parse throws if restrictionExpr is not a WrestlerRole name, so call this only for
        // Role restrictions.
        return role == (WrestlerRole)System.Enum.Parse(typeof(WrestlerRole), restrictionExpr);
    }

    public bool IsMeetingRestrictionAmount(int amount)
    {
        // No operator means no numeric limit, so any amount passes.
        if (string.IsNullOrEmpty(restrictionOp))
            return true;

        // Each check rejects an amount that breaks its operator; e.g. op "<" with
        // restrictionAmount 3 rejects 3 and above. An unrecognised operator lets every amount
        // pass.
        if (restrictionOp == "<" && amount >= restrictionAmount)
            return false;
        if (restrictionOp == "<=" && amount > restrictionAmount)
            return false;
        if (restrictionOp == ">" && amount <= restrictionAmount)
            return false;
        if (restrictionOp == ">=" && amount < restrictionAmount)
            return false;
        if (restrictionOp == "=" && amount != restrictionAmount)
            return false;
        if (restrictionOp == "!=" && amount == restrictionAmount)
            return false;

        return true;
    }

    public int OrdinalInMatch()
    {
        // Gives the bout's position among the match's bouts of the same type, as computed by the
        // match.
        return match.GetIndex(this, type);
    }
}
