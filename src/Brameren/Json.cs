/*
 * Builds JSON text in one StringBuilder through chained calls, tracking only whether the next item
 * needs a leading comma, so callers must nest Begin and End calls correctly themselves.
 * Value(object) picks the typed writer by runtime type and recurses into dictionaries and
 * collections; Verbatim is the common tail for numbers and booleans.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Text;

namespace Brameren {

	/// <summary>
	/// Chained JSON writer: commas between members and items are put in by itself, a Name is followed
	/// by one value or Begin, and every string is escaped.
	/// </summary>
	public class Json {

		StringBuilder sb = new StringBuilder();
		/// <summary>
		/// True after a finished value or closed container: BeginObject, Name("a"), Value(1),
		/// Name("b"), Value(2), EndObject writes {"a":1,"b":2}.
		/// </summary>
		bool comma = false;

		public Json BeginObject() {
			Sep();
			sb.Append('{');
			comma = false;
			return this;
		}

		public Json EndObject() {
			sb.Append('}');
			comma = true;
			return this;
		}

		public Json BeginArray() {
			Sep();
			sb.Append('[');
			comma = false;
			return this;
		}

		public Json EndArray() {
			sb.Append(']');
			comma = true;
			return this;
		}

		public Json Name(string name) {
			Sep();
			Quote(name);
			sb.Append(':');
			// Cleared so the value after the colon gets no comma.
			comma = false;
			return this;
		}

		public Json Value(string v) {
			Sep();
			if (v == null) {
				sb.Append("null");
			} else {
				Quote(v);
			}
			comma = true;
			return this;
		}

		public Json EscapedValue(string v) {
			return Value(v);
		}

		public Json Value(long v) {
			return Verbatim(v.ToString(CultureInfo.InvariantCulture));
		}

		public Json Value(int v) {
			return Value((long) v);
		}

		public Json Value(bool v) {
			return Verbatim(v ? "true" : "false");
		}

		public Json Value(double v) {
			// R round-trips the number, so a parsed value equals the one written.
			return Verbatim(v.ToString("R", CultureInfo.InvariantCulture));
		}

		public Json Value(float v) {
			return Verbatim(v.ToString("R", CultureInfo.InvariantCulture));
		}

		/// <summary>
		/// By the runtime type: dictionaries become objects, other collections arrays.
		/// </summary>
		public Json Value(object v) {
			// Enums are written as their names in quotes, null as bare null.
			if (v == null || v is Enum) {
				return Value(v == null ? null : v.ToString());
			}
			switch (Type.GetTypeCode(v.GetType())) {
				case TypeCode.String: return Value((string) v);
				case TypeCode.Boolean: return Value((bool) v);
				case TypeCode.Single: return Value((float) v);
				case TypeCode.Double:
				// Decimal goes through double and can lose digits beyond double precision.
				case TypeCode.Decimal: return Value(Convert.ToDouble(v));
				case TypeCode.SByte: case TypeCode.Byte: case TypeCode.Int16: case TypeCode.UInt16:
				case TypeCode.Int32: case TypeCode.UInt32: case TypeCode.Int64: case TypeCode.UInt64:
					// A ulong above long.MaxValue makes Convert.ToInt64 throw OverflowException.
					return Value(Convert.ToInt64(v));
			}
			// Tested before IEnumerable, since a dictionary is enumerable too and would otherwise
			// become an array of entries.
			var dict = v as IDictionary;
			if (dict != null) {
				BeginObject();
				foreach (DictionaryEntry e in dict) {
					Name(e.Key.ToString()).Value(e.Value);
				}
				return EndObject();
			}
			var list = v as IEnumerable;
			if (list != null) {
				BeginArray();
				foreach (var item in list) {
					Value(item);
				}
				return EndArray();
			}
			return Value(v.ToString());
		}

		/// <summary>
		/// Raw JSON text put in as one value.
		/// </summary>
		public Json Verbatim(string raw) {
			Sep();
			sb.Append(raw);
			comma = true;
			return this;
		}

		public void Clear() {
			sb.Length = 0;
			comma = false;
		}

		public override string ToString() {
			return sb.ToString();
		}

		void Sep() {
			if (comma) {
				sb.Append(',');
			}
		}

		void Quote(string s) {
			sb.Append('"');
			foreach (var c in s) {
				switch (c) {
					case '"': sb.Append("\\\""); break;
					case '\\': sb.Append("\\\\"); break;
					case '\n': sb.Append("\\n"); break;
					case '\r': sb.Append("\\r"); break;
					case '\t': sb.Append("\\t"); break;
					default:
						if (c < ' ') {
							sb.Append("\\u").Append(((int) c).ToString("x4"));
						} else {
							sb.Append(c);
						}
						break;
				}
			}
			sb.Append('"');
		}
	}

}
