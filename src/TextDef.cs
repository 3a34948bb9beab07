/*
 * Keeps a static table of English strings, stored both under tab plus key and under the key alone,
 * and a set of known tabs. Load reads a whole CSV into these tables, and later rows overwrite
 * earlier ones with the same key. Get looks a string up by tab and key, falls back to the untabbed
 * entry, and finally returns the key itself, so a missing text shows its key. Apply sets a UI Text
 * and prefixes its object name.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.UI;

using Brameren;

public class TextDef : MetaGame.MetaDef
{
	public static SortedDictionary<string, TextDef> texts = new SortedDictionary<string, TextDef>();
	public static Dictionary<string, bool>          tabs = new Dictionary<string, bool>();

    public string tab;
    public string key;
    public string en;

    public override void Load(CSVReader csv)
    {
        tab = csv.Get("tab", string.Empty);
        if (tab.Contains("/")) tab = tab.Split("/".ToCharArray())[1]; //fblobby/obstacle_course
        key = csv.Get("key", string.Empty);
        en = csv.Get("en", string.Empty).Replace("\\n", "\n");
    }

    /// <summary>
    /// Keeps only ASCII letters and digits and lowercases them, so "Play Now!" becomes "playnow".
    /// </summary>
    public static string ToKey(string s)
    {
        var key = string.Empty;
        for (var i = 0; i < s.Length; ++i)
        {
            if (s[i] >= 'a' && s[i] <= 'z' ||
                s[i] >= 'A' && s[i] <= 'Z' ||
                s[i] >= '0' && s[i] <= '9')
            {
                key += s[i];
            }
        }
        return key.ToLower();
    }

	public static string Get(string key)
	{
		return Get(string.Empty, key);
	}

    public static string Get(string tab, string key)
    {
		// An unknown tab returns the key unchanged without trying the untabbed entry.
		if (!string.IsNullOrEmpty(tab) && !tabs.ContainsKey(tab)) return key;

        var textKey = ToKey(key);
        if (string.IsNullOrEmpty(textKey)) return key;

        TextDef def;

        // Lookup uses the normalized key, while the table holds keys as written in the CSV. A hit
        // therefore needs the CSV key to already be lowercase letters and digits.
        if(texts.TryGetValue(tab + textKey, out def)) return def.en;
		if(!string.IsNullOrEmpty(tab) && texts.TryGetValue(textKey, out def)) return def.en;

        return key;
    }

    public static void Load(string csvFile)
    {
        var csv = MetaGame.meta.LoadCsvFromFile(csvFile);
        while(csv.NextLine())
        {
            var def = new TextDef();
            def.Load(csv);            
            //fblobby/obstacle_course
            //'fblobby-with-postfix/obstacle_course
            if (def.tab.Contains("/")) def.tab = def.tab.Split("/".ToCharArray())[1];

			texts[def.tab + def.key] = def;
			// The bare key entry lets Get find text without a tab, and a later row with the same
			// key replaces it.
			texts[def.key] = def;

			tabs[def.tab] = true;
        }
    }

	public static void Apply(Text c, string s)
	{
		c.text = s;

		// Adds the '*' prefix to the object name once; the check stops repeated calls from
		// stacking prefixes.
		if (c.name[0] != '*') c.name = '*' + c.name;
	}
}
