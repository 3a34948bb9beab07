/*
 * Wraps one in-game house ad built from a DataSection rather than a CSV row, which is why Load
 * does nothing. The ad's settings are read from the section on each property access. How often it
 * was seen and whether it was opened are stored in the "houseAds" section of user data. The active
 * property combines these with a time window, player level, purchase, A/B test and tutorial
 * conditions. MarkAsSeen and MarkAsOpened update the user data that later active checks read.
 */
using static MetaGame;
using Brameren;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;
using System;

public class HouseAdDef : MetaDef
{
	public DataSection ds;
	public int id;

	public Dictionary<string, string> conditions = new Dictionary<string, string>();
	public Dictionary<string, string> actions = new Dictionary<string, string>();

	public HouseAdDef(int id, DataSection ds)
	{
		this.ds = ds;
		this.id = id;
		// The conditions and actions maps are filled once at construction; every other setting is
		// read when its property is accessed.
		ds.Get("conditions", conditions);
		ds.Get("actions", actions);
	}

	public int messageId
	{
		get {
            return (int)GetLong("messageId");
		}
	}

	public string imageUrl
	{
		get {
			return GetStr("imageUrl");
		}
	}

	public long activeFrom
	{
		get {
            return GetLong("activeFrom");
		}
	}

	public long activeTo
	{
		get {
            return GetLong("activeTo");
		}
	}

	public int timesToShow
	{
		get {
            return (int)GetLong("timesToShow");
		}
	}

	public int timesSeen
	{
		get {
			// Check for seen
			var houseAdsDS = MetaGame.meta.userData.GetSection("houseAds");
			var seen = new Dictionary<string, int>();
			houseAdsDS.Get("seen", seen);
			
			int val = 0;
			seen.TryGetValue(id.ToString(), out val);

			return val;
		}
	}

	public bool opened
	{
		get {
			// Check for opened
			var houseAdsDS = MetaGame.meta.userData.GetSection("houseAds");
			var opened = new List<int>();
			houseAdsDS.Get("opened", opened);
			
			return opened.Contains(id);
		}
	}

	public bool active
	{
		get {
			// The checks run in order and the first failing one hides the ad. A stored 0 for
			// activeFrom, activeTo or timesToShow means no limit.
			if (opened)
				return false;

            if (GetLong("active") == 0)
				return false;
			
            if (activeFrom != 0 && activeFrom > TimeHelper.now)
				return false;

            if (activeTo != 0 && activeTo < TimeHelper.now)
				return false;

            if (timesToShow > 0 && timesSeen >= timesToShow)
				return false;

			// Any condition key other than level, purchases, abtest or none hides the ad.
			foreach (var kvp in conditions)
			{
				if (kvp.Key == "level")
				{
					int level = 0;
					// Level rules: ">5" needs level 6 or more, "<5" needs level 4 or less, "=5"
					// needs exactly 5, and a bare "5" needs at least 5. An unparsable number
					// becomes 0.
					if (kvp.Value[0] == '>')
					{
						int.TryParse(kvp.Value.Substring(1), out level);
                        if (MetaGame.player.level <= level)
							return false;
					}
					else if (kvp.Value[0] == '<')
					{
						int.TryParse(kvp.Value.Substring(1), out level);
                        if (MetaGame.player.level >= level)
							return false;
					}
					else if (kvp.Value[0] == '=')
					{
						int.TryParse(kvp.Value.Substring(1), out level);
                        if (MetaGame.player.level != level)
							return false;
					}
					else
					{
						int.TryParse(kvp.Value, out level);
                        if (MetaGame.player.level < level)
							return false;
					}
				}
				else if (kvp.Key == "purchases")
				{
                    // Hidden while the player's purchase count is 0.
                    if (MetaGame.player.iaps == 0)
						return false;
				}
				else if (kvp.Key == "abtest")
				{
					// "test.variant" needs the player to be in that test with that variant; a bare
					// test name needs only membership.
					string[] parts = kvp.Value.Split(new char[]{'.'});
					
					if (!MetaGame.meta.messenger.abTests.ContainsKey(parts[0]))
						return false;
					
					if (parts.Length == 2 && MetaGame.meta.messenger.abTests[parts[0]] != parts[1])
						return false;
				}
                else if (kvp.Key != "none")
					return false;
			}

			foreach (var kvp in actions)
			{
                // Ads whose actions open the gacha stay hidden until the third bout's tutorial
                // gate is cleared, unless the tutorial is skipped.
                if(kvp.Key == "gacha" && !MetaGame.tutorial.skipTutorial && !MetaGame.tutorial.IsGateCleared(TutorialGate.Bout3Played))
                    return false;
			}

			return true;
		}
	}

	private string GetStr(string key)
	{
		string ret = null;
		ds.Get(key, out ret);
		return ret;
	}

	private long GetLong(string key)
	{
		long ret = 0;
		ds.Get(key, out ret);
		return ret;
	}

	public override void Load(CSVReader csv)
	{
	}

	public void MarkAsSeen()
	{
		var houseAdsDS = MetaGame.meta.userData.GetSection("houseAds");
		var seen = new Dictionary<string, int>();
		houseAdsDS.Get("seen", seen);

		// timesSeen rereads the stored count, so the new value is the previous count plus one; the
		// whole map is then written back.
		seen[id.ToString()] = timesSeen + 1;
		houseAdsDS.Set("seen", seen);
	}

	public void MarkAsOpened()
	{
		var houseAdsDS = MetaGame.meta.userData.GetSection("houseAds");
		var opened = new List<int>();
		houseAdsDS.Get("opened", opened);
		// Opening is recorded once; a repeat call leaves user data untouched.
		if (!opened.Contains(id))
		{
			opened.Add(id);
			houseAdsDS.Set("opened", opened);
		}
	}
}
