/*
 * Holds one named XP curve. Its thresholds come from a CSV column named by the curve id, one row
 * per level, with optional tag and reward columns that use the same prefix. Levels are one-based:
 * the entry at index i holds the total XP needed to pass level i+1, so a player stays at level 1
 * until reaching the first threshold. The query methods walk the thresholds in order, which needs
 * rows loaded in ascending XP.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Brameren;
using static MetaGame;

public class LevelingCurves
{
	/// <summary>
	/// Tags stay null and reward fields stay null or zero when their columns are absent or empty.
	/// </summary>
	public struct Level
	{
		public int id;
		public int xp;
        public List<string> tags;
        public string reward1Type;
        public int reward1Amount;
        public string reward2Type;
        public int reward2Amount;

        public bool IsTagged(string tag)
        {
            return tags != null && tags.Contains(tag);
        }
	}

	public string id;
	public List<Level> levels;
	
	public LevelingCurves(string id)
	{
		this.id = id;
		levels = new List<Level>();
	}
	
	public int MaxLevel
	{
		// Counts the loaded thresholds; this is also the level FromXp returns for XP past the last
		// threshold.
		get { return levels.Count; }
	}
	
	public void Load(CSVReader csv)
	{
		// Called once per row. Rows with an empty or non-positive XP cell are skipped, so level
		// ids count only accepted rows.
		string xp = csv.Get(id, string.Empty);

        if (string.IsNullOrEmpty(xp))
            return;

        Level level;
		level = new Level();
        level.id = levels.Count + 1;
        level.xp = int.Parse(xp);

        if (level.xp <= 0)
            return;

        List<string> tags = null;
        // Tags come from the "<id>tags" column as a comma-separated list, with each entry trimmed.
        if (csv.ContainsColumn(id + "tags"))
        {
            var tagString = csv.Get(id + "tags", string.Empty);
            if (!string.IsNullOrEmpty(tagString))
            {
                if (tags == null)
                    tags = new List<string>();

                var parts = tagString.Split(new char[]{','});
                for (int t = 0; t < parts.Length; t++)
                {
                    tags.Add(parts[t].Trim());
                }
            }
        }

        level.tags = tags;

        if (csv.ContainsColumn(id + "reward1"))
        {
            var reward1 = csv.Get(id + "reward1", string.Empty);
            if (!string.IsNullOrEmpty(reward1))
            {
                // A reward cell reads type:amount; without an amount the reward counts as 1.
                var parts = reward1.Split(new char[]
                {
                    ':'
                });

                level.reward1Type = parts[0];
                level.reward1Amount = parts.Length > 1 ? int.Parse(parts[1]) : 1;
            }
        }
            
        if (csv.ContainsColumn(id + "reward2"))
        {
            var reward2 = csv.Get(id + "reward2", string.Empty);
            if (!string.IsNullOrEmpty(reward2))
            {
                // The second reward is split the same way on its own separator, with 1 as the
                // default amount.
                var parts = reward2.Split(new char[]
                {
                    ';'
                });

                level.reward2Type = parts[0];
                level.reward2Amount = parts.Length > 1 ? int.Parse(parts[1]) : 1;
            }
        }

        levels.Add(level);
	}
	
	/// <summary>
	/// With thresholds 100, 250 and 500: xp 0 gives level 1, xp 100 gives 2, and xp 260 gives 3. Xp
	/// of 500 or more also gives 3, which is MaxLevel.
	/// </summary>
	public int FromXp(int xp)
	{
		int i = 0;
        for (int t = 0; t < levels.Count; t++)
        {
            i++;
            if (xp < levels[t].xp)
                return i;
        }

        return i;
	}
    
    /// <summary>
    /// With thresholds 100, 250 and 500, xp 150 passes 100 and returns (150-100)/(250-100) = 0.33.
    /// Reaching the last level's index returns 1 before comparing, so any xp of 250 or more returns
    /// 1. An empty curve returns 0.
    /// </summary>
    public float LevelXpFraction(int xp)
    {
        int previousXP = 0;
        int i = 0;

        for (int t = 0; t < levels.Count; t++)
        {
            i++;
            
            if (i == MaxLevel)
                return 1.0f;
            
            if (xp < levels[t].xp)
                return ((float)xp - previousXP) / (levels[t].xp - previousXP);

            previousXP = levels[t].xp;
        }
        
        return 0.0f;
    }
    
    /// <summary>
    /// Gives the XP span of the current level: xp 150 gives 250-100 = 150. Past the last threshold
    /// it returns 0.
    /// </summary>
    public int LevelMaxXp(int xp)
    {
        int previousXP = 0;
        
        for (int t = 0; t < levels.Count; t++)
        {
            if (xp < levels[t].xp) 
                return levels[t].xp - previousXP;
            
            previousXP = levels[t].xp;
        }
        
        return 0;
    }

    /// <summary>
    /// Gives the XP gained since the current level began: xp 150 gives 50, and past the last
    /// threshold it returns 0.
    /// </summary>
    public int levelCurrentXp(int xp)
    {
        int previousXP = 0;
        
        for (int t=0; t < levels.Count; t++) 
        {
            if (xp < levels[t].xp) 
                return xp - previousXP;

            previousXP = levels[t].xp;
        }
        
        return 0;
    }

    /// <summary>
    /// Xp 150 is level 2, so levels[1] (250) minus 150 gives 100. Returns -1 once FromXp reaches
    /// MaxLevel.
    /// </summary>
    public int ToNextLevel(int xp)
    {
        int level = FromXp(xp);
        if (level >= levels.Count)
            return -1; // Max level reached
        return levels[level - 1].xp - xp;
    }

    public bool IsLevelTagged(int level, string tag)
    {
        // level is one-based and must lie between 1 and MaxLevel.
        return levels[level - 1].IsTagged(tag);
    }

    public int GetXPForLevel(int level)
    {
        // Level 1 starts at 0 XP, and level n starts at the threshold at index n-2; e.g. level 2
        // starts at 100.
        if (level == 1)
            return 0;
        return levels[level - 2].xp;
    }

    public int GetRewardForType(int level, string type)
    {
        // Returns the amount of whichever reward slot has that type, checking the first slot
        // first; returns 0 if neither slot has it.
        if (levels[level - 1].reward1Type == type)
            return levels[level - 1].reward1Amount;
        else if (levels[level - 1].reward2Type == type)
            return levels[level - 1].reward2Amount;

        return 0;
    }
}
