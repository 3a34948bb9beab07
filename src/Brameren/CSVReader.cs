using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Brameren {

	/// <summary>
	/// Reads a CSV table row by row. The first row names the columns (matched without regard to
	/// case); cells may be quoted ("a, b" and "" for a quote); backslashes are left as they are.
	/// </summary>
	public class CSVReader {

		public bool ignoreMissingColumns = false;

		List<List<string>> lines;
		Dictionary<string, int> columns = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
		HashSet<string> reported = new HashSet<string>();
		CsvTuner tuner;
		List<string> row;
		int next = 1;

		/// <summary>
		/// The game's table: the TextAsset of that name (data/&lt;name&gt;.csv), each cell passed
		/// through the tuner.
		/// </summary>
		public static CSVReader LoadFromFile(string name, CsvTuner tuner) {
			var reader = LoadFromString(Resources.Load<TextAsset>(name).text);
			reader.tuner = tuner;
			return reader;
		}

		public static CSVReader LoadFromString(string text) {
			var reader = new CSVReader();
			reader.lines = Split(text);
			if (reader.lines.Count > 0) {
				var header = reader.lines[0];
				for (int i = 0; i < header.Count; i++) {
					reader.columns[header[i]] = i;
				}
			}
			return reader;
		}

		/// <summary>
		/// Moves to the next row; false after the last one.
		/// </summary>
		public bool NextLine() {
			if (next >= lines.Count) {
				row = null;
				return false;
			}
			row = lines[next++];
			var header = lines[0];
			while (row.Count < header.Count) {
				row.Add(string.Empty);
			}
			if (tuner != null) {
				tuner.OnRow();
				for (int i = 0; i < header.Count; i++) {
					row[i] = tuner.OnValue(header[i], row[i]);
				}
			}
			return true;
		}

		public bool ContainsColumn(string column) {
			return columns.ContainsKey(column);
		}

		/// <summary>
		/// The cell of this row, or def when the column is missing or the cell is empty.
		/// </summary>
		public string Get(string column, string def) {
			int i;
			if (!columns.TryGetValue(column, out i)) {
				if (!ignoreMissingColumns && reported.Add(column)) {
					Debug.LogWarning(string.Format("CSVReader: no column {0}", column));
				}
				return def;
			}
			return string.IsNullOrEmpty(row[i]) ? def : row[i];
		}

		public bool Get(string column, out int v, int def) {
			var s = Get(column, null);
			if (s == null || !int.TryParse(s, out v)) {
				v = def;
				return false;
			}
			return true;
		}

		public bool Get(string column, out bool v, bool def) {
			var s = Get(column, null);
			if (s == null || !bool.TryParse(s, out v)) {
				v = def;
				return false;
			}
			return true;
		}

		static List<List<string>> Split(string text) {
			var lines = new List<List<string>>();
			var line = new List<string>();
			var cell = new StringBuilder();
			bool quoted = false;
			for (int i = 0; i < text.Length; i++) {
				var c = text[i];
				if (quoted) {
					if (c != '"') {
						cell.Append(c);
					} else if (i + 1 < text.Length && text[i + 1] == '"') {
						cell.Append('"');
						i++;
					} else {
						quoted = false;
					}
				} else if (c == '"') {
					quoted = true;
				} else if (c == ',') {
					line.Add(cell.ToString());
					cell.Length = 0;
				} else if (c == '\n' || c == '\r') {
					if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n') {
						i++;
					}
					EndLine(lines, line, cell);
					line = new List<string>();
				} else {
					cell.Append(c);
				}
			}
			EndLine(lines, line, cell);
			return lines;
		}

		static void EndLine(List<List<string>> lines, List<string> line, StringBuilder cell) {
			// a blank line is no row
			if (line.Count > 0 || cell.Length > 0) {
				line.Add(cell.ToString());
				lines.Add(line);
			}
			cell.Length = 0;
		}
	}

}
