/*
 * Describes one round of a bout from a CSV row, with the match, bout and round numbers shifted to
 * zero-based. Load parses the wrestlers cell into WrestlerSpec entries, then reads the difficulty,
 * scenario, pickup and configuration ids, splits the gimmick configuration list and reads the
 * flags. The separator arrays are static and built on the first Load. The first spec is treated as
 * the boss, and boutDef finds the owning bout through BoutDef.Find.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

using UnityEngine;

using Brameren;

public class RoundDef : MetaGame.MetaDef
{
    static char[] comma;
    static char[] slash;
    static char[] plus;

    [Serializable]
    public class WrestlerSpec
    {
        public string wrestlerID;
        public float? healthDivisor;
        public int? level;
        public int? chargeCount;

        public WrestlerDef def;

        public WrestlerSpec(string wrestlerID, int? chargeCount, float? healthDivisor, int? level)
        {
            this.wrestlerID = wrestlerID;
            this.chargeCount = chargeCount;
            this.healthDivisor = healthDivisor;
            this.level = level;

            // The wrestler lookup runs only while the application is playing; otherwise def stays
            // null.
            if (Application.isPlaying) this.def = WrestlerDef.FindById(wrestlerID);
        }
    }

    public int match;
    public int bout;
    public int round;

    public WrestlerSpec[] wrestlerSpecs;

    public float difficulty;
    public string scenario;

    public string pickupRateId;
    public string roundConfigurationId;

    public string[] gimmickConfigurationIds;

    public bool referee;
    public bool knockout;
    public float aiChargeFraction;

    public override string ToString()
    {
        return string.Format("[RoundDef: match={0}, bout={1}, round={2}, wrestlerSpecs={3}, difficulty={4}, scenario={5}, pickupRateId={6}, roundConfigurationId={7}]", match, bout, round, wrestlerSpecs, difficulty, scenario, pickupRateId, roundConfigurationId);
    }

    public WrestlerDef bossDef
    {
        get
        {
            // Takes the first spec as the boss, so a round with an empty wrestlers cell throws
            // here.
            WrestlerSpec spec = wrestlerSpecs[0];
            return spec.def;
        }
    }

    public BoutDef boutDef
    {
        get { return BoutDef.Find(match, bout); }
    }
    
    public override void Load(CSVReader csv)
    {
        if(comma == null || slash == null)
        {
            comma = new char[] { ',' };
            slash = new char[] { '/' };
            plus  = new char[] { '+' };
        }

        match = int.Parse(csv.Get("match", string.Empty)) - 1;
        bout = int.Parse(csv.Get("bout", string.Empty)) - 1;
        round = int.Parse(csv.Get("round", string.Empty)) - 1;

        string specsStr = csv.Get("wrestlers", string.Empty);
        string[] strs = specsStr.Split(comma);
        // Splitting an empty string yields one empty entry, so it is replaced by an empty array
        // meaning no wrestlers.
        if(strs.Length == 1 && strs[0] == string.Empty) strs = new string[0];

        wrestlerSpecs = new WrestlerSpec[strs.Length];

        for(int i = 0; i < wrestlerSpecs.Length; ++i)
        {
            float? healthDivisor = null;
            int? level = null;
            int? chargeCount = null;

            // A spec reads "id+level/healthDivisor/chargeCount", with every part after the id
            // optional. For example, "boss+2/1.5/3" gives id boss, level 2, divisor 1.5 and charge
            // count 3.
            string specId = strs[i].Trim();

            string wrestlerID = specId;

            if(specId.Contains("/"))
            {
                string[] tokens = specId.Split(slash);

                wrestlerID = tokens[0];

                // Empty segments leave their value null, so "boss//3" sets only chargeCount.
                if(tokens.Length > 1 && tokens[1].Length > 0)
                {
                    healthDivisor = float.Parse(tokens[1]);
                }

                if(tokens.Length > 2 && tokens[2].Length > 0)
                {
                    chargeCount = int.Parse(tokens[2]);
                }
            }

            if(wrestlerID.Contains("+"))
            {
                string[] tokens = wrestlerID.Split(plus);

                wrestlerID = tokens[0];

                // A '+' with nothing after it makes int.Parse throw.
                level = int.Parse(tokens[1]);
            }

            wrestlerSpecs[i] = new WrestlerSpec(wrestlerID, chargeCount, healthDivisor, level);    
        }

        difficulty = float.Parse(csv.Get("difficulty", string.Empty));
        scenario = csv.Get("scenario", string.Empty);

        pickupRateId = csv.Get("pickuprateid", string.Empty);
        roundConfigurationId = csv.Get("roundconfigurationid", string.Empty);

        // A literal backslash-n in the cell becomes a newline so it can act as a separator.
        string configIdsStr = csv.Get("gimmickconfigurationids", string.Empty).Replace("\\n", "\n");
        if (configIdsStr.Trim() != string.Empty) {
            // Splits on a comma or line break followed by any run of commas, breaks or spaces, so
            // "a, b\nc" gives a, b and c. A blank cell leaves the array null.
            this.gimmickConfigurationIds = Regex.Split(configIdsStr, @"[,\n\r][,\n\r ]*");
            for (int i = 0; i < this.gimmickConfigurationIds.Length; ++i) {
                this.gimmickConfigurationIds[i] = this.gimmickConfigurationIds[i].Trim();
            }
        }

        // Any value other than "true" in any letter case, including an empty cell, gives false.
        referee = csv.Get("referee", string.Empty).ToLower() == "true";
        knockout = csv.Get("knockout", string.Empty).ToLower() == "true";
        aiChargeFraction = float.Parse(csv.Get("aichargefraction", string.Empty));
    }
}
