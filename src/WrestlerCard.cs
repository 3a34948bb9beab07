/*
 * Represents one owned wrestler. It holds the persistent progress data (xp, fans, duplicates,
 * alignment, belt and knockout state) and a WrestlerDef from which every combat stat is derived
 * when read. Level comes from xp on the card's leveling curve and is capped by a maximum that
 * grows with duplicates. Stats scale from the def by level, gain a tag-team share during an
 * in-progress round, and are then multiplied by any attached consumable. Two save formats are
 * read: a positional binary stream that must mirror Save, and a keyed DataSection.
 */
using System;
using System.IO;
using UnityEngine;
using Brameren;
using Random = UnityEngine.Random;

public class WrestlerCard : IWrestlerStats
{
	public int id;
    public WrestlerDef def;
    public TagTeamCard tagTeam;
    public ConsumableDef consumable;
    public int xp;
	public WrestlerAlignment alignment;
    public int fans;
    public int dupes;
	public long knockOutTime;
    public int numTimesKnockedOut;
    public BeltDef belt;

    /// <summary>
    /// Copies the persistent fields only. tagTeam, consumable and numTimesKnockedOut stay at their
    /// defaults.
    /// </summary>
    public WrestlerCard(WrestlerCard w)
    {
        id = w.id;
        def = w.def;
        xp = w.xp;
        fans = w.fans;
        dupes = w.dupes;
        belt = w.belt;
        alignment = w.alignment;
		knockOutTime = w.knockOutTime;
    }

    /// <summary>
    /// Builds a card for a new def while keeping the id, fans, duplicates and belt of w, which are
    /// all zero or null when w is null. xp and knockout time restart, and alignment comes from the
    /// new def.
    /// </summary>
    public WrestlerCard(WrestlerCard w, WrestlerDef d)
    {
        id = w == null ? 0 : w.id;
        def = d;
        xp = 0;
        fans = w == null ? 0 : w.fans;
        dupes = w == null ? 0 : w.dupes;
        belt = w == null ? null : w.belt;
        alignment = d == null ? WrestlerAlignment.None : d.originalAlignment;
        knockOutTime = 0;
    }

    /// <summary>
    /// Capped so that xp past the top of the curve never pushes level above maxLevel.
    /// </summary>
    public int level => Mathf.Min(levelsCurve.FromXp(xp), maxLevel);

    /// <summary>
    /// For example, def.maxLevel 10 with 2 dupes and levelsPerDuplicate 5 gives 20.
    /// </summary>
    public int maxLevel => def.maxLevel + dupes * MetaGame.meta.levelsPerDuplicate;

	public float levelFraction => level == maxLevel ? 1f : levelsCurve.LevelXpFraction(xp);

    public bool fastLearner => def.levelingCurve == "fast";

    public int currentXpForLevel => level == maxLevel ? levelsCurve.LevelMaxXp(xp) : levelsCurve.levelCurrentXp(xp);

    public LevelingCurves levelsCurve => fastLearner ? MetaGame.meta.levelsFastWrestler : MetaGame.meta.levelsDefaultWrestler;

    /// <summary>
    /// The price grows from def.salePrice up to double that at max level, rounded half up. A base
    /// of 100 at level 5 of 10 gives (int)(100 + 50 + 0.5) = 150.
    /// </summary>
    public int salePrice => (int)(def.salePrice + ((float) level / maxLevel) * def.salePrice + 0.5f);

    /// <summary>
    /// Level 1 gives exactly def.statsPoints. Each further level adds pointsPerStatPerLevel times
    /// four.
    /// </summary>
    public int statsPoints => (int)(def.statsPoints + (level - 1) * MetaGame.meta.pointsPerStatPerLevel * 4f + 0.5f);

    /// <summary>
    /// def.tier counts from 1, because it indexes powerBasePerTier at tier - 1. A tier of 0, or one
    /// beyond the table's length, throws.
    /// </summary>
    public int power
    {
        get
        {
            // Actual computed power). TIer -> the power for stats as the rest are level 1 in the computation.
            int computedPower = MetaGame.meta.powerBasePerTier[def.tier - 1] + statsPoints;
			
			// If the consumable powerMult is defined, include it in to the "actual" power :)
            if (consumable != null)
            {
                // The consumable multiplier is applied to the combined power and rounded to the
                // nearest integer.
                return Mathf.RoundToInt(computedPower * consumable.powerMult);
            }

            return computedPower;
        }
    }

    public int hp
    {
        get
        {
            var result = hpUnboosted;
			
            if (consumable != null)
                result = Mathf.RoundToInt(result * consumable.healthMult);
            
			return result;
        }
    }

    /// <summary>
    /// "Unboosted" only means the consumable is left out. hpBonus still adds the tag-team share.
    /// </summary>
    public int hpUnboosted => ApplyLevelBonus(def.hp, MetaGame.meta.hpIncreasePerPoint) + hpBonus;

    /// <summary>
    /// The stat is scaled at maxLevel, but the hpBonus part is still computed at the current level.
    /// </summary>
    public int maxHpForTier => ApplyLevelBonus(def.hp, MetaGame.meta.hpIncreasePerPoint, maxLevel) + hpBonus;
	
	public int hpBonus => GetBonusStat(def.hp, MetaGame.meta.hpIncreasePerPoint);

    public int attack
    {
        get
        {
            var result = ApplyLevelBonus(def.attack, MetaGame.meta.atkIncreasePerPoint) + attackBonus;
			
            if (consumable != null)
                result = Mathf.RoundToInt(result * consumable.attackMult);
            
			return result;
        }
    }

    public int maxAttackForTier
    {
        get
        {
            var result = ApplyLevelBonus(def.attack, MetaGame.meta.atkIncreasePerPoint, maxLevel) + attackBonus;
			
            if (consumable != null)
                result = Mathf.RoundToInt(result * consumable.attackMult);
            
			return result;
        }
    }

    public int attackBonus => GetBonusStat(def.attack, MetaGame.meta.atkIncreasePerPoint);

    public float constitution => consumable == null ? def.constitution : def.constitution * consumable.constitutionMult;

    /// <summary>
    /// chargeTime truncates toward zero, while weight rounds to the nearest integer.
    /// </summary>
    public int chargeTime => consumable == null ? (int) def.chargeTime : (int) (def.chargeTime * consumable.countdownReduceMult);

    public int weight => consumable == null ? def.weight : Mathf.RoundToInt(def.weight * consumable.weightMult);

    public int speed
    {
        get
        {
            var result = ApplyLevelBonus(def.speed, MetaGame.meta.spdIncreasePerPoint) + speedBonus;
			
            if (consumable != null)
                result = Mathf.RoundToInt(result * consumable.speedMult);
            
			return result;
        }
    }

    public int maxSpeedForTier
    {
        get
        {
            var result = ApplyLevelBonus(def.speed, MetaGame.meta.spdIncreasePerPoint, maxLevel) + speedBonus;
			
            if (consumable != null)
                result = Mathf.RoundToInt(result * consumable.speedMult);
            
			return result;
        }
    }
	
	public int speedBonus => GetBonusStat(def.speed, MetaGame.meta.spdIncreasePerPoint);

    public static float rangeMultiplier => 0.5f;

    /// <summary>
    /// Speed and constitution already include consumable effects. For example, speed 40 with
    /// constitution 1.5 gives (int)(40 * 1.5 * 0.5) = 30.
    /// </summary>
    public int range => (int) (speed * constitution * rangeMultiplier);

    public int maxRangeForTier => (int) (maxSpeedForTier * constitution * rangeMultiplier);

    public int rangeBonus => (int) (speedBonus * constitution * rangeMultiplier);

    public float size => consumable == null ? def.size : def.size * consumable.radiusMult;

    public float countDownMult => consumable == null ? def.countDownMult : def.countDownMult * consumable.countdownReduceMult;

    public float fansMultiplier => consumable == null ? 1 : consumable.extraFansMult;

    /// <summary>
    /// A knockOutTime of 0 means no active knockout. Otherwise the card stays down while fewer
    /// seconds than def.knockOutTime have passed since that time.
    /// </summary>
    public bool knockedOut => knockOutTime > 0 && def.knockOutTime > TimeHelper.secondsSince(knockOutTime);

    #region Save/Load v1
    /// <summary>
    /// Reads fields in exactly the order Save writes them, so a change to one must be made in the
    /// other too. A belt id of 0 matches the 0 that Save writes for no belt.
    /// </summary>
    public static WrestlerCard Load(BinaryReader stream)
    {
        var obj = new WrestlerCard(null, null);
        obj.id = stream.ReadInt32();
        obj.def = WrestlerDef.FindById(stream.ReadString());
        obj.xp = stream.ReadInt32();
        obj.fans = stream.ReadInt32();
        obj.dupes = stream.ReadInt32();
        obj.alignment = (WrestlerAlignment) stream.ReadInt32();
        var beltId = stream.ReadInt32();
        if(beltId != 0)
            obj.belt = BeltDef.FindById(beltId);
        obj.knockOutTime = stream.ReadInt64();
		obj.numTimesKnockedOut = stream.ReadInt32();
        return obj;
    }

    public void Save(BinaryWriter stream)
    {
        stream.Write(id);
        stream.Write(def.id);
        stream.Write(xp);
        stream.Write(fans);
        stream.Write(dupes);
        stream.Write((int) alignment);
        stream.Write(belt == null ? 0 : belt.id);
        stream.Write(knockOutTime);
		stream.Write(numTimesKnockedOut);
    }
    #endregion


    #region Save/Load v2
    /// <summary>
    /// Returns false when the def key is missing or names an unknown def, and then leaves the
    /// remaining fields as they were. The local id holds the def id; the card's own id field is not
    /// set here. A missing align key falls back to the def's original alignment, and a missing belt
    /// key keeps the current belt.
    /// </summary>
    public bool Load(DataSection ds)
    {
        int id;
        ds.Get("def", out id, 0);
        if(id == 0)
            return false;

        def = WrestlerDef.FindById(id.ToString());
        if(def == null)
            return false;

        ds.Get("xp", out xp, 0);
        ds.Get("fans", out fans, 0);
        ds.Get("dupes", out dupes, 0);
        int align;
        if(ds.Get("align", out align, 0))
            alignment = (WrestlerAlignment) align;
        else
            alignment = def.originalAlignment;

        int beltId;
        if(ds.Get("belt", out beltId, 0))
            this.belt = BeltDef.FindById(beltId);

        ds.Get("kot", out knockOutTime, 0L);
		ds.Get("tko", out numTimesKnockedOut, 0);

        return true;
    }
    #endregion


    /// <summary>
    /// Rounds half up by adding 0.5 before truncation. Stat 50 at level 3, with
    /// pointsPerStatPerLevel 2 and increasePerPoint 1.5, gives (int)(50 + 2 * 2 * 1.5 + 0.5) = 56.
    /// At level 1 the stat is returned unchanged.
    /// </summary>
    public static int ApplyLevelBonus(int stat, float increasePerPoint, int level)
    {
        return (int) (stat + (level - 1) * MetaGame.meta.pointsPerStatPerLevel * increasePerPoint + 0.5f);
    }

    public static float ApplyLevelBonus(float stat, float increasePerPoint, int level)
    {
        return (stat + (level - 1) * MetaGame.meta.pointsPerStatPerLevel * increasePerPoint);
    }

    private int ApplyLevelBonus(int stat, float increasePerPoint) => ApplyLevelBonus(stat, increasePerPoint, level);

    private float ApplyLevelBonus(float stat, float increasePerPoint) => ApplyLevelBonus(stat, increasePerPoint, level);

    /// <summary>
    /// The team multiplier applies only while MetaGame.round exists and is in progress, and only
    /// when the card belongs to a team.
    /// </summary>
    private int ApplyTagTeamBonus(int stat)
    {
        if (MetaGame.round == null || MetaGame.round.inProgress == false)
            return stat;

        if (tagTeam == null)
            return stat;

        return (int)((float)stat * (1.0f + tagTeam.GetTotalTeamBonus()) + 0.5f);
    }

    private float ApplyTagTeamBonus(float stat)
    {
        if (MetaGame.round == null || MetaGame.round.inProgress == false)
            return stat;

        if (tagTeam == null)
            return stat;

        return (stat * (1.0f + tagTeam.GetTotalTeamBonus()) + 0.5f);
    }

    /// <summary>
    /// Calculates the stat bonus that derives from following sources: level, team
    /// </summary>
    public int GetBonusStat(int baseStat, float increasePerPoint)
    {
        // The result is only the amount the team multiplier adds on top of the level-scaled stat.
        // A level-scaled 120 with a 0.1 team bonus gives 132 - 120 = 12. Outside a round, or
        // without a team, the result is 0.
        int bonus1 = ApplyLevelBonus(baseStat, increasePerPoint);
        int bonus2 = ApplyTagTeamBonus(bonus1);

        return bonus2 - bonus1;
    }

    public float GetBonusStat(float baseStat, float increasePerPoint)
    {
        float bonus1 = ApplyLevelBonus(baseStat, increasePerPoint);
        float bonus2 = ApplyTagTeamBonus(bonus1);

        return bonus2 - bonus1;
    }

	#region Wrestler Unlock

	/// <summary>
	/// The checks run in this order, and the first failure decides the reason code; null means the
	/// card can be promoted. HasBelt must come before HasCorrectBeltForPromotion, because that
	/// method reads belt.tier.
	/// </summary>
	public string CanBePromoted()
	{
        if (!MeetsFansRequirement())
            return "nofans";

        if (!MeetsLevelRequirement())
			return "nolevel";

        if(def.tier >= def.maxTier)
			return "maxtier";

        if(!HasBelt())
			return "nobelt";

        if(!HasCorrectBeltForPromotion())
        	return "wrongbelt";

        return null;
	}

	/// <summary>
	/// True when only the belt stands in the way. That means the card is below max tier, meets the
	/// fans and level requirements, has a same-tier belt in the player's inventory, and does not
	/// already wear a correct belt.
	/// </summary>
	public bool CanPromoteWhenBeltAssigned()
    {
        if(def.tier == def.maxTier)
            return false;

        var hasBelt = HasBelt();
        if (hasBelt)
            hasBelt = HasCorrectBeltForPromotion();

        return HasBeltAvailable() && MeetsFansRequirement() && MeetsLevelRequirement() && !hasBelt;
    }

    private bool HasBeltAvailable() => EquippableBelt() != null;

    /// <summary>
    /// Returns the first inventory belt whose tier equals the card's tier, or null when there is
    /// none.
    /// </summary>
    public BeltDef EquippableBelt()
    {
        for (int i = 0; i < MetaGame.player.belts.Count; i++)
        {
            BeltDef b = MetaGame.player.belts[i];

            if (b.tier == def.tier)
                return b;
        }

        return null;
    }

    public bool MeetsFansRequirement() => fans >= MetaGame.meta.GetFansTresholdForTier(def.tier);

    public bool MeetsLevelRequirement() => level >= GetRequiredLevelForPromotion();

    /// <summary>
    /// Uses def.maxLevel rather than maxLevel, so duplicates raise the level cap without raising
    /// the level needed for promotion.
    /// </summary>
    public int GetRequiredLevelForPromotion() => def.maxLevel;

    public bool CanBeTrained() => level < maxLevel;

    public bool HasBelt() => belt != null;

    public bool HasCorrectBeltForPromotion() => belt.tier == def.tier;
	#endregion

	#region Ko Timers
	/// <summary>
	/// The cost scales with tier and prior knockouts, is prorated by the remaining minutes (rounded
	/// up) against the tier's knockout span, then capped and floored. With def.knockOutTime 3600 s
	/// and 20 minutes passed, 40 minutes remain. With knockoutTimePerTier 1800 at tier 2, the span
	/// is 60, so the fraction is 40/60. A knockoutRecoverCost of 30 gives 60 * 1 * 0.667 = 40 for a
	/// first knockout.
	/// </summary>
	public int ComputeRecoverCost()
	{
		float knockoutTimeInMinutes = def.knockOutTime / 60f;						//Time to ko in minutes

        float knockOutMinutesPass = TimeHelper.minutesSince(knockOutTime);	//Minutes passed since knock out

        float timeRemaining = knockoutTimeInMinutes - knockOutMinutesPass;		//Time remaining in minutes

        float tierKnockoutMinutes = Mathf.Ceil(MetaGame.meta.knockoutTimePerTier * def.tier / 60f);

        float remainingFraction = Mathf.Ceil(timeRemaining) / tierKnockoutMinutes;

        float cost = (float)MetaGame.meta.knockoutRecoverCost * (float)def.tier;

		// A numTimesKnockedOut of 1 leaves the multiplier at 1. Each further knockout adds another
		// knockoutRecoverCostIncrease.
		cost = cost * (1 + MetaGame.meta.knockoutRecoverCostIncrease * (numTimesKnockedOut - 1)) * remainingFraction;

		cost = Mathf.Floor(Mathf.Min (cost, MetaGame.meta.knockoutRecoverCostMax));

		return (int)cost;
	}
	#endregion

	public override string ToString()
	{
		return string.Format("[WrestlerCard: def={0}]", def);
	}
}
