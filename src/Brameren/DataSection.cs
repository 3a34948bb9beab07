/*
 * Holds one server section's fields as loosely typed objects and reads them into ints, longs,
 * strings, lists and dictionaries, giving def when a field is absent. Each Set widens ints to
 * longs, the form parsed server integers take. Write then stores the value locally and passes it
 * to the owning Dataset's SendSet, so the local copy and the server get the same value. Dataset
 * creates sections and replaces their fields as changes arrive.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Brameren {

	/// <summary>
	/// One section of a Dataset: its fields hold long, double, string, null, List&lt;object&gt; and
	/// Dictionary&lt;string, object&gt; values as the server sent them. Getters give def (and false)
	/// for a missing field; Set writes the field here and on the server.
	/// </summary>
	public class DataSection {

		internal string key;
		public string type;
		public string id;
		internal Dictionary<string, object> fields = new Dictionary<string, object>();
		Dataset dataset;

		internal DataSection(Dataset dataset, string key) {
			this.dataset = dataset;
			this.key = key;
			// "w_12" is section 12 of type "w"; "profile" has no type
			var i = key.IndexOf('_');
			type = i < 0 ? string.Empty : key.Substring(0, i);
			// With no underscore i is -1, so id is the whole key.
			id = key.Substring(i + 1);
		}

		public class Field {
			public DataType type;
		}

		public Field Get(string k) {
			object v;
			fields.TryGetValue(k, out v);
			var f = new Field();
			// A missing or null field, like any string, reports Str.
			f.type = v is long ? DataType.Int : v is double ? DataType.Float : v is List<object> ? DataType.List :
				v is Dictionary<string, object> ? DataType.Dictionary : DataType.Str;
			return f;
		}

		public bool Get(string k, out int v, int def = 0) {
			object o;
			// False, with v set to def, when the field is absent or null; a stored double rounds
			// to the nearest int, halves to even.
			v = fields.TryGetValue(k, out o) && o != null ? Convert.ToInt32(o, CultureInfo.InvariantCulture) : def;
			return o != null;
		}

		public bool Get(string k, out long v, long def = 0) {
			object o;
			v = fields.TryGetValue(k, out o) && o != null ? Convert.ToInt64(o, CultureInfo.InvariantCulture) : def;
			return o != null;
		}

		public bool Get(string k, out string v, string def = null) {
			object o;
			v = fields.TryGetValue(k, out o) && o != null ? Convert.ToString(o, CultureInfo.InvariantCulture) : def;
			return o != null;
		}

		public void Get(string k, List<int> into) {
			// Items are appended to into; a missing or non-list field adds nothing.
			foreach (var o in List(k)) {
				into.Add(Convert.ToInt32(o, CultureInfo.InvariantCulture));
			}
		}

		public void Get(string k, List<string> into) {
			foreach (var o in List(k)) {
				into.Add(o == null ? null : Convert.ToString(o, CultureInfo.InvariantCulture));
			}
		}

		public void Get(string k, Dictionary<string, int> into) {
			foreach (var kv in Dict(k)) {
				into[kv.Key] = Convert.ToInt32(kv.Value, CultureInfo.InvariantCulture);
			}
		}

		public void Get(string k, Dictionary<string, string> into) {
			foreach (var kv in Dict(k)) {
				into[kv.Key] = kv.Value == null ? null : Convert.ToString(kv.Value, CultureInfo.InvariantCulture);
			}
		}

		public void Set(string k, long v) {
			Write(k, v);
		}

		public void Set(string k, List<int> v) {
			// Ints become boxed longs, matching how parsed server integers are stored in fields.
			Write(k, v.ConvertAll(x => (object) (long) x));
		}

		public void Set(string k, List<string> v) {
			Write(k, v.ConvertAll(x => (object) x));
		}

		public void Set(string k, Dictionary<string, int> v) {
			var d = new Dictionary<string, object>();
			foreach (var kv in v) {
				d[kv.Key] = (long) kv.Value;
			}
			Write(k, d);
		}

		void Write(string k, object v) {
			// The local field changes before the value is sent, without waiting for a reply.
			fields[k] = v;
			dataset.SendSet(key, k, v);
		}

		List<object> List(string k) {
			object o;
			fields.TryGetValue(k, out o);
			return o as List<object> ?? new List<object>();
		}

		Dictionary<string, object> Dict(string k) {
			object o;
			fields.TryGetValue(k, out o);
			return o as Dictionary<string, object> ?? new Dictionary<string, object>();
		}
	}

}
