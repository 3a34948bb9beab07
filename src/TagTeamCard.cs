/*
 * Groups up to three wrestler cards into a team and keeps each card's tagTeam field in step with
 * the team's slot array. Every placement goes through SetWrestler, which takes the card out of any
 * team it was in, resets team xp when a slot's occupant changes, and detaches the card it
 * displaces. The constructors, AddWrestler, RemoveWrestler, ClearTeam and Reset are all built on
 * it. Combined stats add up the members and count an empty slot as zero, and the team bonus comes
 * only from a matched alignment.
 */
using System;
using Brameren;
using UnityEngine;

public class TagTeamCard
{
	/// <summary>
	/// Fixed slot count. ToString reads slots 0 to 2 directly.
	/// </summary>
	public const int TEAM_SIZE = 3;
    public int id, staminaUsedSinceDripStart = 0;
    public int bonus;
    public int xp;

    public WrestlerCard[] wrestlers { get; private set; }

    public TagTeamCard()
    {
        wrestlers = new WrestlerCard[TEAM_SIZE];
        id = 1;
    }

    public TagTeamCard(int w1, int w2, int w3)
    {
        wrestlers = new WrestlerCard[TEAM_SIZE];
        Reset(w1, w2, w3);
        id = 1;
    }

    /// <summary>
    /// Keys w1, w2 and w3 are read in that order and added through AddWrestler, each only when Get
    /// reports success. A lookup that returns null leaves the slot free for the next key.
    /// </summary>
    public TagTeamCard(DataSection ds)
    {
        wrestlers = new WrestlerCard[TEAM_SIZE];
		int num;
		if(ds.Get("w1", out num, 0))
			AddWrestler(MetaGame.player.FindWrestlerById(num));
		if(ds.Get("w2", out num, 0))
			AddWrestler(MetaGame.player.FindWrestlerById(num));
		if(ds.Get("w3", out num, 0))
			AddWrestler(MetaGame.player.FindWrestlerById(num));
    }

    #region Data Access /////////////////////////////////////////////////////////////

    /// <summary>
    /// Team level values come from the shared tag-team curve applied to this team's xp. SetWrestler
    /// resets that xp to 0 whenever an occupied slot changes.
    /// </summary>
    public int level => MetaGame.meta.levelsTagTeam.FromXp(xp);

    public float levelFraction => MetaGame.meta.levelsTagTeam.LevelXpFraction(xp);

    public int toNextLevel => MetaGame.meta.levelsTagTeam.ToNextLevel(xp);

    public int maxXpForLevel => MetaGame.meta.levelsTagTeam.LevelMaxXp(xp);

    public int currentXpForLevel => MetaGame.meta.levelsTagTeam.levelCurrentXp(xp);

    public int combinedHp => ArrayEx.Sum(wrestlers, (WrestlerCard w) => w == null ? 0 : w.hp);

    public int combinedAttack => ArrayEx.Sum(wrestlers, (WrestlerCard w) => w == null ? 0 : w.attack);

    public int combinedSpeed => ArrayEx.Sum(wrestlers, (WrestlerCard w) => w == null ? 0 : w.speed);

    public int combinedPower => ArrayEx.Sum(wrestlers, (WrestlerCard w) => w == null ? 0 : w.power);

    /// <summary>
    /// Rounds the bonus part half up. For example, a combined power of 200 with a 0.15 bonus gives
    /// 200 + (int)(30 + 0.5) = 230.
    /// </summary>
    public int combinedPowerWithBonus => combinedPower + (int)(combinedPower * GetTotalTeamBonus() + 0.5f);

    #endregion

    #region Wrestler Array //////////////////////////////////////////////////////////
	
	/// <summary>
	/// The current members are detached first, with tagTeam and consumable cleared. Otherwise a
	/// card still pointing at this team would be treated as a move by SetWrestler, which would zero
	/// this team's xp. The ids are then added in order into a fresh array.
	/// </summary>
	public void Reset(int w1, int w2, int w3)
    {
        for (var i = 0; i < wrestlers.Length; i++)
        {
            var w = wrestlers[i];
            if (w == null) continue;

            w.tagTeam = null;
            w.consumable = null;
        }

        wrestlers = new WrestlerCard[TEAM_SIZE];
        AddWrestler(MetaGame.player.FindWrestlerById(w1));
        AddWrestler(MetaGame.player.FindWrestlerById(w2));
        AddWrestler(MetaGame.player.FindWrestlerById(w3));
    }

    #endregion

    #region Team Bonuses ////////////////////////////////////////////////////////////
	
    /// <summary>
    /// Returns teamMatchedModifier only when all three slots are filled and every member is Face,
    /// or every member is Heel. Any empty slot or mixed alignment gives 0.
    /// </summary>
    public float GetAlignmentBonus()
    {
        bool allHeel = true, allFace = true;

        for (var i = 0; i < wrestlers.Length; ++i)
        {
            if(wrestlers[i] == null) return 0f;

			if (wrestlers [i] != null)
			{
				if(wrestlers[i].alignment != WrestlerAlignment.Face)
					allFace = false;

				if(wrestlers[i].alignment != WrestlerAlignment.Heel)
					allHeel = false;
			}
        }

       return allHeel || allFace ? MetaGame.meta.teamMatchedModifier : 0f;
    }

    public float GetTotalTeamBonus() => GetAlignmentBonus();
    #endregion

	public bool IsEmptyTeam()
	{
		for(int i = 0; i < wrestlers.Length; i++)
		{
			if(wrestlers[i] != null)
				return false;
		}

		return true;
	}

	public void SetWrestler(int pos, WrestlerCard w, bool wasReplaced = false)
	{
        // This is the only case where we can replace a WrestlerCard on a tag team, the card is the same and the tagteam are not changed.
		Debug.Logf("({0}): SetWrestler pos={1}, w={2}, wasReplaced={3}", this, pos, w, wasReplaced);
		// Setting a card that already sits in this exact slot does nothing, so the team keeps its
		// xp and the card keeps its consumable.
		if(w != null && w.tagTeam == this && w.tagTeam.wrestlers[pos] == w)
        {
            return;
        }
				
        // Unassign the associated tag-team if any..
        if (w != null)
        {
            if (w.tagTeam != null)
            {
                // Clears every slot that holds the card in its old team and zeroes that team's xp.
                // This includes this same team when the card moves from one position to another.
                for (int i = 0; i < w.tagTeam.wrestlers.Length; ++i)
                {
                    if (w.tagTeam.wrestlers[i] == w)
                        w.tagTeam.wrestlers[i] = null;
                }
                w.tagTeam.xp = 0;
            }
            w.tagTeam = this;
        }
		
        // and place the new card..
        WrestlerCard previous = wrestlers[pos];
        wrestlers[pos] = w;

        if (previous != null)
        {
			// Replacing or clearing an occupied slot resets the team's xp. Filling an empty slot
			// does not.
			xp = 0;

            // Unassing previous wrestler's tag team ready for reuse
            // and remove the consumable if exists
            previous.tagTeam = null;
            // With wasReplaced set, the displaced card keeps its consumable; otherwise the
            // consumable is removed.
            if (wasReplaced == false)
                previous.consumable = null;
            
        }
	}

	/// <summary>
	/// Fills the first empty slot. When all three slots are full, it logs an error and changes
	/// nothing. A null card occupies no slot, so that slot stays empty.
	/// </summary>
	public void AddWrestler(WrestlerCard w)
	{
        var added = false;

        for (int i = 0; i < wrestlers.Length; i++)
        {
            if (wrestlers[i] != null) continue;

            SetWrestler(i, w);
            added = true;
            break;
        }
        
        if (!added) Debug.LogError("MetaGame: cannot add wrestler to full tag team");
	}

	/// <summary>
	/// Clears every slot that holds w. Passing null only matches empty slots, so nothing changes.
	/// </summary>
	public void RemoveWrestler(WrestlerCard w)
	{
		for(int i = 0; i < wrestlers.Length; i++)
		{
			if(wrestlers[i] == w)
			{
				SetWrestler(i, null);
			}
		}
	}

	/// <summary>
	/// Each removal zeroes the team xp and detaches the card, including its consumable.
	/// </summary>
	public void ClearTeam()
	{
		for(int i = 0; i < wrestlers.Length; i++)
		{
			RemoveWrestler(wrestlers[i]);
		}
	}

	public override string ToString()
	{
		return string.Format("[TagTeamCard: w1={0}, w2={1}, w3={2}, id={3}]", wrestlers[0], wrestlers[1], wrestlers[2], id);
	}

    /// <summary>
    /// Both bounds are inclusive, and the check uses the bonus-adjusted power.
    /// </summary>
    public bool IsMeetingMinMaxPowerRequirement(BoutDef bout)
	{
		if(combinedPowerWithBonus < bout.minSquadPower || combinedPowerWithBonus > bout.maxSquadPower)
		{
			return false;
		}

		return true;
	}
}
