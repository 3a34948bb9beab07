/*
 * Holds a survey's url, three integer rewards and an active window, filled from the constants
 * table rather than from a CSV row. Every key Load reads must exist in the dictionary, or the
 * indexer throws. IsTaken checks the url against the player's taken surveys, and ToString reports
 * whether TimeHelper.now falls inside the window.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using Brameren;

public class SurveyDef  : MetaGame.MetaDef
{
    public string   url;
    public int      reward1;
    public int      reward2;
    public int      reward3;
    public long     activeFrom;
    public long     activeTo;

    public override void Load(CSVReader csv)
    {
    }

    public void Load(SortedDictionary<string, ConstantDef> cd)
    {
        url = cd["survey url"].val;

        activeFrom = 0L; 
        // An unparsable value leaves 0, because TryParse sets its out argument to 0 on failure.
        long.TryParse(cd["survey active from"].val, out activeFrom);

        activeTo = 0L; 
        long.TryParse(cd["survey active to"].val, out activeTo);

        reward1 = ParseReward(cd["survey reward 1"].val);
        reward2 = ParseReward(cd["survey reward 2"].val);
        reward3 = ParseReward(cd["survey reward 3"].val);
    }

    /// <summary>
    /// Returns the number after the last comma, so "coins,100" gives 100. Empty text or text
    /// without a comma gives 0.
    /// </summary>
    private int ParseReward(string s)
    {
        if (string.IsNullOrEmpty(s))
        {
            return 0;
        }

        var parts = s.Split(',');
        if (parts.Length > 1)
        {
            return int.Parse(parts[parts.Length - 1]);
        }

        return 0;
    }

    public bool IsTaken()
    {
        return MetaGame.player.surveysTaken.Contains(url);
    }

    public override string ToString()
    {
        return string.Format("[SurveyDef: url={0}, active={1}]", url, TimeHelper.now >= activeFrom && TimeHelper.now <= activeTo);
    }
}
