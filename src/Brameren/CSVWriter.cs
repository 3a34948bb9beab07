/*
 * Collects cells into per-row dictionaries and renders them as CSV, one newline-ended line per
 * row. Set writes into the last row, so NewLine must come first.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Brameren {

	/// <summary>
	/// Builds a CSV table row by row; the header is every column set in any row, in the order
	/// first set.
	/// </summary>
	public class CSVWriter {

		List<string> columns = new List<string>();
		List<Dictionary<string, string>> rows = new List<Dictionary<string, string>>();

		public void NewLine() {
			rows.Add(new Dictionary<string, string>());
		}

		public void Set(string column, object value) {
			if (!columns.Contains(column)) {
				columns.Add(column);
			}
			// Invariant culture writes 1.5 with a dot whatever the device locale.
			rows[rows.Count - 1][column] = Convert.ToString(value, CultureInfo.InvariantCulture);
		}

		public override string ToString() {
			var sb = new StringBuilder();
			Append(sb, columns);
			foreach (var row in rows) {
				var cells = new List<string>();
				foreach (var column in columns) {
					string cell;
					// A column this row never set gives null, written as an empty cell.
					row.TryGetValue(column, out cell);
					cells.Add(cell);
				}
				Append(sb, cells);
			}
			return sb.ToString();
		}

		static void Append(StringBuilder sb, List<string> cells) {
			for (int i = 0; i < cells.Count; i++) {
				var cell = cells[i] ?? string.Empty;
				if (i > 0) {
					sb.Append(',');
				}
				// Such a cell is quoted with inner quotes doubled: a"b becomes "a""b".
				if (cell.IndexOfAny(new[] { ',', '"', '\n', '\r' }) >= 0) {
					cell = "\"" + cell.Replace("\"", "\"\"") + "\"";
				}
				sb.Append(cell);
			}
			sb.Append('\n');
		}
	}

}
