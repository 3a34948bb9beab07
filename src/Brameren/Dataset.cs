using System;
using System.Collections.Generic;
using UnityEngine;

namespace Brameren {

	/// <summary>
	/// The sections of one server data model (model + uniqueId), kept in sync through the messenger:
	/// opened on every connect, changed by Execute replies and pushed changes. Subscribers hear
	/// Added (then Modified) for a new section, Modified for a changed one, Deleted, then Finish.
	/// The user model keeps its id and token in the Keychain.
	/// </summary>
	public class Dataset : MonoBehaviour {

		public string model;
		public string uniqueId;
		public ServerMessenger messenger;
		public bool ready = false;

		public static string userUniqueId;
		public static string userAssistId;

		string token;
		bool started = false;
		OnSectionChange subscribers = delegate {};
		Dictionary<string, DataSection> sections = new Dictionary<string, DataSection>();

		void Start() {
			Init();
		}

		public void Init() {
			if (started) {
				return;
			}
			started = true;
			if (model == "user") {
				uniqueId = Keychain.Get("uid");
				token = Keychain.Get("token");
			}
			messenger.onConnect += Open;
			messenger.onPushMessage += OnPush;
			if (messenger.connected) {
				Open();
			}
		}

		public DataSection GetSection(string key) {
			DataSection ds;
			sections.TryGetValue(key, out ds);
			return ds;
		}

		/// <summary>
		/// Every section of that type, or every section when type is null.
		/// </summary>
		public void EnumSections(string type, Action<DataSection> cb) {
			foreach (var ds in sections.Values) {
				if (type == null || ds.type == type) {
					cb(ds);
				}
			}
		}

		/// <summary>
		/// The new subscriber first hears the sections there are: Added and Modified each, then Finish.
		/// </summary>
		public void Subscribe(OnSectionChange cb) {
			subscribers += cb;
			foreach (var ds in sections.Values) {
				cb(SectionChange.Added, ds);
				cb(SectionChange.Modified, ds);
			}
			cb(SectionChange.Finish, null);
		}

		public void Unsubscribe(OnSectionChange cb) {
			subscribers -= cb;
		}

		/// <summary>
		/// Runs a server command with the arguments args writes; the reply's changes are applied and
		/// told to the subscribers before cb runs.
		/// </summary>
		public void Execute(string cmd, Action<Json> args, ResultCallback cb) {
			var json = Header().Name("cmd").Value(cmd).Name("args").BeginObject();
			args(json);
			json.EndObject().EndObject();
			messenger.Send("gu3dsexec", json, delegate(string error, List<ParseNode> payload) {
				var reply = Pairs(payload);
				var changes = ReadChanges(Get(reply, "changes") as List<ParseNode>);
				Apply(changes);
				cb(error, Pairs(Get(reply, "result") as List<ParseNode>), changes);
			});
		}

		/// <summary>
		/// Signs in as another user: keeps the credentials and opens the data again.
		/// </summary>
		public void SetIdAndToken(string userId, string token) {
			uniqueId = userUniqueId = userId;
			this.token = token;
			Keychain.Set("uid", userId);
			Keychain.Set("token", token);
			Open();
		}

		internal void SendSet(string section, string k, object v) {
			var json = Header().Name("s").Value(section).Name("k").Value(k).Name("v").Value(v).EndObject();
			messenger.Send("gu3dsset", json, delegate(string error, List<ParseNode> payload) {});
		}

		Json Header() {
			return new Json().BeginObject().Name("model").Value(model).Name("uid").Value(uniqueId);
		}

		void Open() {
			var json = new Json().BeginObject().Name("model").Value(model);
			if (model == "user") {
				json.Name("uid").Value(uniqueId).Name("token").Value(token);
			} else if (!string.IsNullOrEmpty(uniqueId)) {
				json.Name("uid").Value(uniqueId);
			}
			json.EndObject();
			// right after the session, before the messages waiting to be sent again
			messenger.SetMessagePriority(messenger.Send("gu3dsopen", json, OnOpen), 50);
		}

		/// <summary>
		/// The reply holds every section: what differs from the sections here is applied as changes.
		/// </summary>
		void OnOpen(string error, List<ParseNode> payload) {
			if (error != null) {
				return;
			}
			var reply = Pairs(payload);
			if (reply.ContainsKey("uid")) {
				uniqueId = (string) Get(reply, "uid");
			}
			if (model == "user") {
				token = (string) Get(reply, "token");
				userUniqueId = uniqueId;
				userAssistId = (string) Get(reply, "assist");
				Keychain.Set("uid", uniqueId);
				Keychain.Set("token", token);
			}
			var fresh = Pairs(Get(reply, "sections") as List<ParseNode>);
			var changes = new List<DataChange>();
			foreach (var ds in sections.Values) {
				if (!fresh.ContainsKey(ds.key)) {
					changes.Add(new DataChange { section = ds.key, op = "del" });
				}
			}
			foreach (var kv in fresh) {
				var fields = (Dictionary<string, object>) Value(kv.Value);
				var ds = GetSection(kv.Key);
				if (ds == null) {
					changes.Add(new DataChange { section = kv.Key, op = "add", newv = fields });
					continue;
				}
				foreach (var f in fields) {
					object old;
					if (!ds.fields.TryGetValue(f.Key, out old) || new Json().Value(old).ToString() != new Json().Value(f.Value).ToString()) {
						changes.Add(new DataChange { section = kv.Key, key = f.Key, oldv = old, newv = f.Value });
					}
				}
				foreach (var f in ds.fields) {
					if (!fields.ContainsKey(f.Key)) {
						changes.Add(new DataChange { section = kv.Key, key = f.Key, op = "delk", oldv = f.Value });
					}
				}
			}
			Apply(changes);
			ready = true;
		}

		void OnPush(string id, List<ParseNode> payload) {
			var push = Pairs(payload);
			if (id != "gu3dschange" || (string) Get(push, "model") != model || ((string) Get(push, "uid") ?? "") != (uniqueId ?? "")) {
				return;
			}
			Apply(ReadChanges(Get(push, "changes") as List<ParseNode>));
		}

		void Apply(List<DataChange> changes) {
			if (changes.Count == 0) {
				return;
			}
			var modified = new List<DataSection>();
			foreach (var ch in changes) {
				var ds = GetSection(ch.section);
				if (ch.op == "del") {
					if (ds != null) {
						sections.Remove(ch.section);
						modified.Remove(ds);
						subscribers(SectionChange.Deleted, ds);
					}
					continue;
				}
				var added = ds == null;
				if (added) {
					ds = new DataSection(this, ch.section);
					sections[ch.section] = ds;
				}
				if (ch.op == "add") {
					ds.fields = (Dictionary<string, object>) ch.newv;
				} else if (ch.op == "delk") {
					ds.fields.Remove(ch.key);
				} else {
					ds.fields[ch.key] = ch.newv;
				}
				if (added) {
					subscribers(SectionChange.Added, ds);
				}
				if (!modified.Contains(ds)) {
					modified.Add(ds);
				}
			}
			foreach (var ds in modified) {
				subscribers(SectionChange.Modified, ds);
			}
			subscribers(SectionChange.Finish, null);
		}

		static List<DataChange> ReadChanges(List<ParseNode> nodes) {
			var changes = new List<DataChange>();
			if (nodes == null) {
				return changes;
			}
			foreach (var node in nodes) {
				var c = Pairs((List<ParseNode>) node.value);
				var ch = new DataChange();
				ch.section = (string) Get(c, "s");
				ch.op = (string) Get(c, "op");
				ch.key = (string) Get(c, "k");
				ch.oldv = c.ContainsKey("o") ? Value(c["o"]) : null;
				ch.newv = c.ContainsKey("v") ? Value(c["v"]) : c.ContainsKey("n") ? Value(c["n"]) : null;
				changes.Add(ch);
			}
			return changes;
		}

		/// <summary>
		/// An object's key and value nodes by key.
		/// </summary>
		static Dictionary<string, ParseNode> Pairs(List<ParseNode> nodes) {
			var d = new Dictionary<string, ParseNode>();
			for (int i = 0; nodes != null && i + 1 < nodes.Count; i += 2) {
				d[(string) nodes[i].value] = nodes[i + 1];
			}
			return d;
		}

		static object Get(Dictionary<string, ParseNode> d, string k) {
			ParseNode n;
			return d.TryGetValue(k, out n) ? n.value : null;
		}

		/// <summary>
		/// A node as a field value: objects become Dictionary&lt;string, object&gt;, arrays
		/// List&lt;object&gt;, true/false 1/0.
		/// </summary>
		static object Value(ParseNode n) {
			var list = n.value as List<ParseNode>;
			switch (n.token) {
				case ParseToken.Object:
					var d = new Dictionary<string, object>();
					foreach (var kv in Pairs(list)) {
						d[kv.Key] = Value(kv.Value);
					}
					return d;
				case ParseToken.Array:
					return list.ConvertAll(Value);
				case ParseToken.True:
					return 1L;
				case ParseToken.False:
					return 0L;
			}
			return n.value;
		}

		public delegate void OnSectionChange(SectionChange change, DataSection ds);
		public delegate void ResultCallback(string err, Dictionary<string, ParseNode> res, List<DataChange> changes);

		/// <summary>
		/// One change of a batch: a field set (op null, key, oldv absent when new, newv), a field
		/// removed ("delk"), a section added ("add", newv its fields) or deleted ("del").
		/// </summary>
		public class DataChange {
			public string section;
			public string op;
			public string key;
			public object oldv;
			public object newv;
		}
	}

}
