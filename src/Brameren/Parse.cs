using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Brameren {

	/// <summary>
	/// String is an object's key; a string value is Text.
	/// </summary>
	public enum ParseToken { Object, Array, String, Text, Number, True, False, Null }

	/// <summary>
	/// One JSON value. An object's value is a List of alternating key (String) and value nodes, an
	/// array's a List of nodes; an integer is a long, a fraction a double, true/false a bool. Keys and
	/// string values have their own tokens, so a scan for keys never takes a value for one.
	/// </summary>
	public class ParseNode {
		public ParseToken token;
		public object value;
	}

	public static class Parse {

		/// <summary>
		/// The JSON text as a list holding its root node.
		/// </summary>
		public static List<ParseNode> Tree(string json) {
			int pos = 0;
			var root = ReadValue(json, ref pos);
			return new List<ParseNode> { root };
		}

		static ParseNode ReadValue(string s, ref int pos) {
			SkipSpace(s, ref pos);
			if (pos >= s.Length) {
				throw new FormatException("JSON: unexpected end");
			}
			var c = s[pos];
			if (c == '{' || c == '[') {
				var close = c == '{' ? '}' : ']';
				var list = new List<ParseNode>();
				pos++;
				SkipSpace(s, ref pos);
				if (pos < s.Length && s[pos] == close) {
					pos++;
				} else {
					while (true) {
						var node = ReadValue(s, ref pos);
						list.Add(node);
						SkipSpace(s, ref pos);
						if (c == '{') {
							node.token = ParseToken.String;
							Expect(s, ref pos, ':');
							list.Add(ReadValue(s, ref pos));
							SkipSpace(s, ref pos);
						}
						if (pos < s.Length && s[pos] == ',') {
							pos++;
							continue;
						}
						Expect(s, ref pos, close);
						break;
					}
				}
				return new ParseNode { token = c == '{' ? ParseToken.Object : ParseToken.Array, value = list };
			}
			if (c == '"') {
				return new ParseNode { token = ParseToken.Text, value = ReadString(s, ref pos) };
			}
			if (Word(s, ref pos, "true")) {
				return new ParseNode { token = ParseToken.True, value = true };
			}
			if (Word(s, ref pos, "false")) {
				return new ParseNode { token = ParseToken.False, value = false };
			}
			if (Word(s, ref pos, "null")) {
				return new ParseNode { token = ParseToken.Null, value = null };
			}
			int start = pos;
			while (pos < s.Length && "+-0123456789.eE".IndexOf(s[pos]) >= 0) {
				pos++;
			}
			var text = s.Substring(start, pos - start);
			long l;
			if (long.TryParse(text, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out l)) {
				return new ParseNode { token = ParseToken.Number, value = l };
			}
			return new ParseNode { token = ParseToken.Number, value = double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture) };
		}

		static string ReadString(string s, ref int pos) {
			var sb = new StringBuilder();
			pos++;
			while (s[pos] != '"') {
				var c = s[pos++];
				if (c != '\\') {
					sb.Append(c);
					continue;
				}
				c = s[pos++];
				switch (c) {
					case 'n': sb.Append('\n'); break;
					case 'r': sb.Append('\r'); break;
					case 't': sb.Append('\t'); break;
					case 'b': sb.Append('\b'); break;
					case 'f': sb.Append('\f'); break;
					case 'u':
						sb.Append((char) int.Parse(s.Substring(pos, 4), NumberStyles.HexNumber));
						pos += 4;
						break;
					default: sb.Append(c); break;
				}
			}
			pos++;
			return sb.ToString();
		}

		static bool Word(string s, ref int pos, string word) {
			if (string.CompareOrdinal(s, pos, word, 0, word.Length) != 0) {
				return false;
			}
			pos += word.Length;
			return true;
		}

		static void Expect(string s, ref int pos, char c) {
			SkipSpace(s, ref pos);
			if (pos >= s.Length || s[pos] != c) {
				throw new FormatException(string.Format("JSON: '{0}' expected at {1}", c, pos));
			}
			pos++;
		}

		static void SkipSpace(string s, ref int pos) {
			while (pos < s.Length && char.IsWhiteSpace(s[pos])) {
				pos++;
			}
		}
	}

}
