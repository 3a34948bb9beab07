using Brameren;
using System;
using System.Collections.Generic;

/// <summary>
/// This is to be used together with the CsvTuning feature on the server side
/// 
/// Use by creating an instance of this class from CsvGenerator and send every row and value through
/// the OnRow() and OnValue() methods.
/// The name of the output file and the indices of the CSV is matched with the server tuning config
/// and if there is a matching tuning config, the values will be patched with the values from the
/// tuning config.
/// </summary>
public class CsvTuner
{
	protected bool enabled;
	protected string index;
	protected int indexCount;

	protected Dictionary<string, Dictionary<string, string>> data = new Dictionary<string, Dictionary<string,string>>();

	protected int currentIndexCount;
	protected string currentIndex;

	/// <summary>
	/// Create a new CsvTuner. If no tunging config is found matching the file, tuning is disabled.
	/// </summary>
	/// <param name="tuning">The tuning data store</param>
	/// <param name="file">The CSV file (without .csv) to match</param>
	public CsvTuner(Dataset tuning, string file)
	{
		// Section ids are parsed as integers, so 0 here means no file section matched.
		var fileId = 0;
		var layers = new Dictionary<int, int>();
		var ab = tuning.messenger.abTests;

		tuning.EnumSections("file", (DataSection ds) =>
		{
			string name;
			ds.Get("name", out name);

			if (name == file)
			{
				ds.Get("index", out index);
				int e; ds.Get("enabled", out e); enabled = e == 1;
				fileId = int.Parse(ds.id);
				// Counts index columns as separators plus one: an index "id|level" gives 2, and
				// each row key is built the same way, e.g. "7|3".
				indexCount = index.Length - index.Replace("|","").Length + 1; // count
			}
		});

		if (fileId == 0)  {
			return; // no entry for this file
		}

		// A layer maps to its order when enabled, or to -1 when excluded. It is also excluded when
		// it names both a test and a bucket and the player is not in that bucket.
		tuning.EnumSections("layer", (DataSection ds) =>
		{
			int temp;
			ds.Get("enabled", out temp); 
			if (temp != 0) {
				ds.Get("order", out temp);
			} else {
				temp = -1;
			}

			if (temp >= 0)
			{
				string testKey;
				ds.Get("ab", out testKey);
				string bucket;
				ds.Get("bucket", out bucket);

				if(!string.IsNullOrEmpty(testKey) && !string.IsNullOrEmpty(bucket))
				{
					if(!ab.ContainsKey(testKey) || ab[testKey] != bucket)
					{
						temp = -1;
					}
				}
			}

			layers[int.Parse(ds.id)] = temp;
		});

		if (layers.Count == 0) {
			enabled = false;
			return;
		}

		var tuns = new List<DataSection>();
		tuning.EnumSections("tun", (DataSection ds) =>
		{
			int i2;
			ds.Get("fid", out i2);
			if (i2 != fileId) return;
			int lid;
			ds.Get("lid", out lid);
			if (layers[lid] < 0) return;
			tuns.Add(ds);
		});

		if (tuns.Count == 0)
		{
			enabled = false;
			return;
		}

		// sort them on layer id.
		tuns.Sort((DataSection t1, DataSection t2) =>
		{
			int lid1;
			t1.Get("lid", out lid1);
			int lid2;
			t2.Get("lid", out lid2);
			// Sorts by layer id, highest first. Later entries overwrite earlier ones below, so for
			// a shared index and column the lowest layer id wins.
			return lid2.CompareTo(lid1);
		});

		for (var i = 0; i < tuns.Count; i++)
		{
			string index;
			tuns[i].Get("index", out index);
			int lid;
			tuns[i].Get("lid", out lid);

			var d2 = new Dictionary<string, string>();
			tuns[i].Get("data", d2);

			Dictionary<string, string> d;
			if (!data.TryGetValue(index, out d))
				data[index] = d = new Dictionary<string, string>();

			foreach(var kv in d2) {
				d[kv.Key] = kv.Value;	
			}

		}

		Debug.Log(string.Format("CsvTuner: found file {0} with index {1}", file, index));

	}

	/// <summary>
	/// Advance to next data row.
	/// </summary>
	public void OnRow() {
		// Call before every row, the first included, so the leading values are read as the key
		// again.
		currentIndex = null;
		currentIndexCount = 0;
	}

	/// <summary>
	/// For the current row, take a column name and a data value and return the possibly tuned value.
	/// </summary>
	public string OnValue(string column, string value)
	{
		if (!enabled) return value;

		// The first indexCount values of a row are joined with "|" into the key looked up in data,
		// and are returned unchanged.
		if (currentIndexCount < indexCount) {
			if (currentIndex == null) currentIndex = value;
			else currentIndex += "|" + value;
			currentIndexCount ++;
			return value; // don't touch the index columns
		}

		Dictionary<string, string> d;
		if (!data.TryGetValue(currentIndex, out d)) {
			return value; // no tunings that match this index key
		}
		string newValue;
		if (!d.TryGetValue(column, out newValue))
		{
			return value; // no tunings that match this column
		}

		Debug.Log(string.Format("CsvTuner: patching {0} = {1} (was {2})", column, newValue, value));

		return newValue;
	}
}
