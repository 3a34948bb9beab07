// Part of the stand-in of the game server: the game's server that Brameren.ServerMessenger talks to over
// one WebSocket. It speaks the messenger's envelope ({id,index,payload} in, {index,ts,payload,error}
// out, pushes with a negative index) and the dataset messages of Brameren.Dataset, and keeps every
// dataset in memory for one run. A plain stand-in, not a rebuilt server.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace GameServer
{
	public class Server
	{
		public string sessionError;
		public int port { get; private set; }
		public string url { get { return "ws://127.0.0.1:" + port + "/"; } }

		internal readonly Tables data;
		// "<model>/<uid>" -> sections by key ("profile", "w_12")
		internal readonly Dictionary<string, Dictionary<string, JsonObject>> datasets = new Dictionary<string, Dictionary<string, JsonObject>>();
		internal readonly Dictionary<string, User> users = new Dictionary<string, User>();
		internal readonly Dictionary<string, Dictionary<string, JsonObject>> snapshots = new Dictionary<string, Dictionary<string, JsonObject>>();
		internal readonly Random random = new Random();
		internal int counter;
		readonly List<Connection> connections = new List<Connection>();
		// the last connection of each session id (sid): the client keeps its sid across reconnects
		readonly Dictionary<string, Connection> sessions = new Dictionary<string, Connection>();
		HttpServer wss;

		public Server(string dataFolder = null)
		{
			data = new Tables(dataFolder ?? FindData());
		}

		// The repo's data/ above the working folder, else the copy beside the assembly.
		static string FindData()
		{
			for (var dir = new DirectoryInfo(Directory.GetCurrentDirectory()); dir != null; dir = dir.Parent) {
				if (File.Exists(Path.Combine(dir.FullName, "data", "constants.csv"))) {
					return Path.Combine(dir.FullName, "data");
				}
			}
			return Path.Combine(AppContext.BaseDirectory, "data");
		}

		public int Start(int port = 0)
		{
			if (port == 0) {
				var probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				port = ((IPEndPoint)probe.LocalEndpoint).Port;
				probe.Stop();
			}
			this.port = port;
			wss = new HttpServer(IPAddress.Loopback, port);
			wss.AddWebSocketService<Connection>("/", c => c.server = this);
			// the client's public-IP check: a plain GET on the same address
			wss.OnGet += (sender, e) => {
				var ip = Encoding.UTF8.GetBytes(e.Request.RemoteEndPoint.Address.ToString());
				e.Response.ContentLength64 = ip.Length;
				e.Response.OutputStream.Write(ip, 0, ip.Length);
				e.Response.Close();
			};
			wss.Start();
			return port;
		}

		public void Stop()
		{
			if (wss != null) {
				wss.Stop();
				wss = null;
			}
		}

		internal static long Now { get { return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(); } }

		internal static string Str(JsonNode n)
		{
			return n == null ? "" : n.GetValueKind() == JsonValueKind.String ? n.GetValue<string>() : n.ToJsonString();
		}

		internal static Dictionary<string, JsonObject> Sections(JsonObject o)
		{
			return o.ToDictionary(kv => kv.Key, kv => kv.Value.DeepClone().AsObject());
		}

		internal static Dictionary<string, JsonObject> Clone(Dictionary<string, JsonObject> sections)
		{
			return sections.ToDictionary(kv => kv.Key, kv => kv.Value.DeepClone().AsObject());
		}

		void Handle(Connection c, string text)
		{
			if (text == "gu3ping") {
				c.Out("gu3pong");
				return;
			}
			var msg = JsonNode.Parse(text).AsObject();
			var p = msg["payload"] as JsonObject ?? new JsonObject();
			var reply = new JsonObject();
			string id = Str(msg["id"]), error = null;
			switch (id) {
				case "gu3session":
					c.session = p;
					// a reconnect resumes its session: the datasets it opened and its user stay
					Connection last;
					if (sessions.TryGetValue(Str(p["sid"]), out last)) {
						c.open = last.open;
						c.user = last.user;
					}
					sessions[Str(p["sid"])] = c;
					error = sessionError;
					// Buckets are numbers: ServerMessenger.ReadAbTests reads the node after every
					// string of ab, so a string as the last value would throw.
					if (error == null) {
						reply["_custom"] = new JsonObject { ["ab"] = data.Json("abtests") };
					}
					break;
				case "gu3dsopen":
					error = Open(c, p, reply);
					break;
				case "gu3dsexec":
					error = Exec(c, p, reply);
					break;
				case "gu3dsset":
					error = Set(c, p);
					break;
				case "gu3ip":
				case "gu3log":
				case "gu3analytics":
					break;
				default:
					error = "unknown message " + id;
					break;
			}
			if (msg["noreply"] == null) {
				c.Out(Envelope(null, msg["index"].GetValue<long>(), reply, error));
			}
		}

		static string Envelope(string id, long index, JsonObject payload, string error)
		{
			var o = new JsonObject();
			if (id != null) {
				o["id"] = id;
			}
			o["index"] = index;
			o["ts"] = Now;
			o["payload"] = payload;
			if (error != null) {
				o["error"] = error;
			}
			return o.ToJsonString();
		}

		// A user who sends no known uid is a new player, made from data/profile.json.
		string Open(Connection c, JsonObject p, JsonObject reply)
		{
			string model = Str(p["model"]), uid = Str(p["uid"]), token = "", assist = "";
			Dictionary<string, JsonObject> sections;
			if (model == "user") {
				User u;
				users.TryGetValue(uid, out u);
				if (u != null && Str(p["token"]) != u.token) {
					return "invalid token";
				}
				if (u == null) {
					u = new User { uid = (100000 + ++counter).ToString(), token = Guid.NewGuid().ToString("N"), created = Now };
					u.assist = u.token.Substring(0, 6).ToUpperInvariant();
					users[u.uid] = u;
					datasets["user/" + u.uid] = Sections(data.Json("profile"));
				}
				u.lastSignIn = Now;
				if (c.session != null) {
					long.TryParse(Str(c.session["build"]), out u.build);
					u.ver = Str(c.session["ver"]);
				}
				c.user = uid = u.uid;
				token = u.token;
				assist = u.assist;
			}
			string key = model + "/" + uid;
			if (!datasets.TryGetValue(key, out sections)) {
				datasets[key] = sections = model == "houseads" ? Sections(data.Json("houseads"))
					: model == "tuning" ? new Dictionary<string, JsonObject> { ["config"] = new JsonObject() }
					: new Dictionary<string, JsonObject>();
			}
			c.open.Add(key);
			var all = new JsonObject();
			foreach (var kv in sections) {
				all[kv.Key] = kv.Value.DeepClone();
			}
			reply["uid"] = uid;
			reply["token"] = token;
			reply["assist"] = assist;
			reply["sections"] = all;
			return null;
		}

		// The command works on a copy of the sections: an error leaves them as they were, success
		// replaces them and sends what changed.
		string Exec(Connection c, JsonObject p, JsonObject reply)
		{
			string key = Str(p["model"]) + "/" + Str(p["uid"]), name = Str(p["cmd"]);
			Dictionary<string, JsonObject> sections;
			if (!datasets.TryGetValue(key, out sections) || !c.open.Contains(key)) {
				return "dataset not open";
			}
			Action<Command> run;
			if (!Command.all.TryGetValue(name, out run)) {
				return "unknown command " + name;
			}
			var cmd = new Command(this, c, Str(p["uid"]), Clone(sections), p["args"] as JsonObject ?? new JsonObject());
			reply["result"] = cmd.result;
			try {
				run(cmd);
			} catch (Exception e) {
				return e.Message;
			}
			var changes = Diff(sections, cmd.s);
			datasets[key] = cmd.s;
			reply["changes"] = changes;
			Push(c, p, changes);
			return null;
		}

		string Set(Connection c, JsonObject p)
		{
			Dictionary<string, JsonObject> sections;
			if (!datasets.TryGetValue(Str(p["model"]) + "/" + Str(p["uid"]), out sections)) {
				return "dataset not open";
			}
			string s = Str(p["s"]), k = Str(p["k"]);
			JsonObject section;
			if (!sections.TryGetValue(s, out section)) {
				sections[s] = section = new JsonObject();
			}
			var change = new JsonObject { ["s"] = s, ["k"] = k };
			if (section.ContainsKey(k)) {
				change["o"] = section[k]?.DeepClone();
			}
			section[k] = p["v"]?.DeepClone();
			change["n"] = p["v"]?.DeepClone();
			Push(c, p, new JsonArray(change));
			return null;
		}

		// Every other connection that has the dataset open gets the changes.
		void Push(Connection from, JsonObject p, JsonArray changes)
		{
			string key = Str(p["model"]) + "/" + Str(p["uid"]);
			if (changes.Count == 0) {
				return;
			}
			var payload = new JsonObject { ["model"] = Str(p["model"]), ["uid"] = Str(p["uid"]), ["changes"] = changes.DeepClone() };
			string text = Envelope("gu3dschange", -1, payload, null);
			foreach (var c in connections) {
				if (c != from && c.open.Contains(key)) {
					c.Out(text);
				}
			}
		}

		static JsonArray Diff(Dictionary<string, JsonObject> from, Dictionary<string, JsonObject> to)
		{
			var changes = new JsonArray();
			foreach (var kv in from) {
				if (!to.ContainsKey(kv.Key)) {
					changes.Add(new JsonObject { ["s"] = kv.Key, ["op"] = "del" });
				}
			}
			foreach (var kv in to) {
				JsonObject old;
				if (!from.TryGetValue(kv.Key, out old)) {
					changes.Add(new JsonObject { ["s"] = kv.Key, ["op"] = "add", ["v"] = kv.Value.DeepClone() });
					continue;
				}
				foreach (var f in kv.Value) {
					JsonNode o;
					bool had = old.TryGetPropertyValue(f.Key, out o);
					if (had && JsonNode.DeepEquals(o, f.Value)) {
						continue;
					}
					var change = new JsonObject { ["s"] = kv.Key, ["k"] = f.Key };
					if (had) {
						change["o"] = o?.DeepClone();
					}
					change["n"] = f.Value?.DeepClone();
					changes.Add(change);
				}
				foreach (var f in old) {
					if (!kv.Value.ContainsKey(f.Key)) {
						changes.Add(new JsonObject { ["s"] = kv.Key, ["k"] = f.Key, ["op"] = "delk", ["o"] = f.Value?.DeepClone() });
					}
				}
			}
			return changes;
		}

		internal class Connection : WebSocketBehavior
		{
			internal Server server;
			internal string user;
			internal JsonObject session;
			internal HashSet<string> open = new HashSet<string>();

			protected override void OnOpen()
			{
				lock (server) {
					server.connections.Add(this);
				}
			}

			protected override void OnClose(CloseEventArgs e)
			{
				lock (server) {
					server.connections.Remove(this);
				}
			}

			protected override void OnMessage(MessageEventArgs e)
			{
				lock (server) {
					server.Handle(this, e.Data);
				}
			}

			internal void Out(string text)
			{
				if (State == WebSocketState.Open) {
					Send(text);
				}
			}
		}
	}

	class User
	{
		public string uid, token, assist, fbId, ver = "";
		public long created, lastSignIn, build, playtime, roundStart;
	}
}
