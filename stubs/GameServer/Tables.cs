// Part of the stand-in of the game server: the tables of data/ that it prices and rewards from. They
// are the CSV files that the game's MetaGame.LoadDefs reads too, and the JSON of a new player's
// sections, the house ads and the A/B test buckets.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;

namespace GameServer
{
	class Tables
	{
		readonly string folder;
		readonly Dictionary<string, List<Dictionary<string, string>>> tables = new Dictionary<string, List<Dictionary<string, string>>>();

		public Tables(string folder)
		{
			this.folder = folder;
		}

		public List<Dictionary<string, string>> Rows(string name)
		{
			List<Dictionary<string, string>> rows;
			if (!tables.TryGetValue(name, out rows)) {
				tables[name] = rows = Parse(File.ReadAllText(Path.Combine(folder, name + ".csv")));
			}
			return rows;
		}

		public Dictionary<string, string> Row(string name, string column, string value)
		{
			return Rows(name).FirstOrDefault(r => Get(r, column) == value);
		}

		// A missing column or an empty cell gives the default, as the game's CSVReader does.
		public static string Get(Dictionary<string, string> row, string column, string def = "")
		{
			string v;
			return row != null && row.TryGetValue(column, out v) && v != "" ? v : def;
		}

		// A value of a name,value table (constants, dailyreward).
		public string Value(string name, string key)
		{
			return Get(Row(name, "name", key), "value");
		}

		public double Number(string name, string key)
		{
			return double.Parse(Value(name, key), CultureInfo.InvariantCulture);
		}

		public JsonObject Json(string name)
		{
			return JsonNode.Parse(File.ReadAllText(Path.Combine(folder, name + ".json"))).AsObject();
		}

		// The rows of levelingcurves that make levels of a curve: those with a positive xp.
		public List<Dictionary<string, string>> LevelRows(string curve)
		{
			long xp;
			return Rows("levelingcurves").Where(r => long.TryParse(Get(r, curve), out xp) && xp > 0).ToList();
		}

		public List<long> Curve(string curve)
		{
			return LevelRows(curve).Select(r => long.Parse(r[curve])).ToList();
		}

		// 1-based level for an xp, as LevelingCurves.FromXp counts it.
		public static int Level(List<long> curve, long xp)
		{
			int level = 0;
			foreach (long threshold in curve) {
				level++;
				if (xp < threshold) {
					return level;
				}
			}
			return level;
		}

		// The xp at which a level starts, as LevelingCurves.GetXPForLevel; capped at the last level.
		public static long XpFor(List<long> curve, int level)
		{
			level = Math.Min(level, curve.Count + 1);
			return level <= 1 ? 0 : curve[level - 2];
		}

		// RFC 4180: a quoted cell may hold commas, doubled quotes and line breaks. The header row names
		// the columns, in lower case.
		static List<Dictionary<string, string>> Parse(string text)
		{
			var lines = new List<List<string>>();
			var line = new List<string>();
			var cell = new StringBuilder();
			bool quoted = false;
			for (int i = 0; i < text.Length; i++) {
				char ch = text[i];
				if (quoted) {
					if (ch != '"') {
						cell.Append(ch);
					} else if (i + 1 < text.Length && text[i + 1] == '"') {
						cell.Append('"');
						i++;
					} else {
						quoted = false;
					}
				} else if (ch == '"') {
					quoted = true;
				} else if (ch == ',') {
					line.Add(cell.ToString());
					cell.Clear();
				} else if (ch == '\n' || ch == '\r') {
					if (ch == '\r' && i + 1 < text.Length && text[i + 1] == '\n') {
						i++;
					}
					line.Add(cell.ToString());
					cell.Clear();
					lines.Add(line);
					line = new List<string>();
				} else {
					cell.Append(ch);
				}
			}
			if (cell.Length > 0 || line.Count > 0) {
				line.Add(cell.ToString());
				lines.Add(line);
			}
			var header = lines[0].Select(h => h.Trim().ToLowerInvariant()).ToList();
			var rows = new List<Dictionary<string, string>>();
			foreach (var l in lines.Skip(1)) {
				if (l.Count == 1 && l[0] == "") {
					continue;
				}
				var row = new Dictionary<string, string>();
				for (int c = 0; c < header.Count && c < l.Count; c++) {
					row[header[c]] = l[c];
				}
				rows.Add(row);
			}
			return rows;
		}
	}
}
