// Part of the stand-in of the game server: the commands that the game sends with Dataset.Execute, each
// with the plain effect that its name and the client's reading of the reply imply, priced and rewarded
// from data/. A command works on a copy of the dataset's sections (s); throwing leaves them unchanged.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
	/// <summary>
	/// Commands are looked up by name in the all table, and each entry calls one method on a
	/// Command built from the server, the connection, the dataset's uid, its sections s and the
	/// command's arguments. Values are read through N, which gives 0 for a missing or empty value,
	/// 1 and 0 for true and false, and otherwise truncates a parsed number. A method changes s and
	/// its profile section in place, writes any reply into result, and reports a failure by
	/// throwing the InvalidOperationException that Err builds. List and Dict create a missing array
	/// or object field while reading it, so a read can also add the field, and Pay charges cash for
	/// any currency other than gold. ResetUser and Restore assign a new dictionary to s, so a
	/// caller that kept its own reference to the old one would not see their result.
	/// </summary>
	class Command
	{
		const int DailyRewards = 42;	// PlayerProfile.TOTAL_DAILY_REWARDS

		internal static readonly Dictionary<string, Action<Command>> all = new Dictionary<string, Action<Command>> {
			["round begin"] = c => c.RoundBegin(),
			["round end"] = c => c.RoundEnd(),
			["promote wrestler"] = c => c.Promote(),
			["sell wrestler"] = c => c.Sell(),
			["equip belt"] = c => c.EquipBelt(),
			["recover from knockout"] = c => c.Recover(),
			["claim inbox message"] = c => c.Claim(),
			["gacha"] = c => c.Gacha(),
			["expand gym"] = c => c.Buy("se.brameren.tmh.expandgym", "maxw"),
			["buy cash"] = c => c.Buy("se.brameren.tmh.cash", "cash"),
			["buy consumable"] = c => c.Buy("se.brameren.tmh.consumable", null),
			["consume"] = c => c.Consume(),
			["update daily reward"] = c => c.UpdateDailyReward(),
			["select daily reward"] = c => c.SelectDailyReward(),
			["purchase daily reward"] = c => c.PurchaseDailyReward(),
			["reset daily rewards"] = c => c.ResetDailyRewards(),
			["take survey"] = c => c.TakeSurvey(),
			["make a comeback"] = c => c.Comeback(),
			["clear tutorial gate"] = c => c.ClearGate(),
			["gu3gettoken"] = c => c.result["userToken"] = c.OtherUser().token,
			["debug reset user"] = c => c.ResetUser(),
			["debug snapshot user"] = c => c.Snapshot(),
			["debug restore user"] = c => c.Restore(),
			["debug add wrestler"] = c => c.AddWrestlers(),
			["debug add wrestler levels"] = c => c.AddLevels(c.Card(c.args["id"]), N(c.args["levels"])),
			["debug max out wrestler"] = c => c.MaxOut(),
			["debug grant belt"] = c => c.List(c.P, "belts").Add(N(c.Belt(c.args["bid"])["id"])),
			["debug add currency"] = c => { c.Add(c.P, "gold", N(c.args["gold"])); c.Add(c.P, "cash", N(c.args["cash"])); },
			["debug unlock all matches"] = c => c.P["lbb"] = c.data.Rows("bouts").Where(r => Tables.Get(r, "type", "Boss") == "Boss").Max(r => Code(r)),
			["debug reset daily reward date"] = c => c.P["ldr"] = 0L,
			["brameren iap begin"] = c => c.result["evid"] = "ev" + ++c.server.counter,
			["brameren iap finish"] = c => { throw Err("purchase not verified"); },
			["brameren get linked users"] = c => c.LinkedUsers(),
			["get linked user stats"] = c => c.LinkedUserStats(),
			["facebook login"] = c => c.FacebookLogin(),
			["brameren wtchannel open"] = c => { var unused = c.Config; },
			["brameren wtchannel reset"] = c => { c.s.Clear(); var unused = c.Config; },
			["brameren wtchannel end"] = c => { c.Chunk("trend"); c.Config["open"] = 0L; },
			["brameren wtchannel send"] = c => c.WtSend(),
		};

		readonly Server server;
		readonly Server.Connection conn;
		readonly string uid;
		readonly JsonObject args;
		internal Dictionary<string, JsonObject> s;
		internal readonly JsonObject result = new JsonObject();

		internal Command(Server server, Server.Connection conn, string uid, Dictionary<string, JsonObject> s, JsonObject args)
		{
			this.server = server;
			this.conn = conn;
			this.uid = uid;
			this.s = s;
			this.args = args;
		}

		Tables data { get { return server.data; } }
		JsonObject P { get { return s["profile"]; } }
		User user { get { return server.users[uid]; } }

		static Exception Err(string message)
		{
			return new InvalidOperationException(message);
		}

		static long N(JsonNode n)
		{
			string t = Server.Str(n).Trim('"');
			return t == "" ? 0 : t == "true" ? 1 : t == "false" ? 0 : (long)double.Parse(t, CultureInfo.InvariantCulture);
		}

		long Get(JsonObject o, string k) { return N(o[k]); }
		void Add(JsonObject o, string k, long v) { o[k] = Get(o, k) + v; }
		double C(string constant) { return data.Number("constants", constant); }

		JsonArray List(JsonObject o, string k)
		{
			var a = o[k] as JsonArray;
			if (a == null) {
				o[k] = a = new JsonArray();
			}
			return a;
		}

		JsonObject Dict(JsonObject o, string k)
		{
			var d = o[k] as JsonObject;
			if (d == null) {
				o[k] = d = new JsonObject();
			}
			return d;
		}

		void Pay(string currency, long amount)
		{
			string field = currency.ToLowerInvariant() == "gold" ? "gold" : "cash";
			if (Get(P, field) < amount) {
				throw Err("not enough " + field);
			}
			Add(P, field, -amount);
		}

		// 1-based match*100+bout+1, as profile lbb/lrb/llb store bouts.
		static long Code(Dictionary<string, string> bout)
		{
			return (long.Parse(bout["match"]) - 1) * 100 + long.Parse(bout["bout"]);
		}

		Dictionary<string, string> Bout()
		{
			return data.Rows("bouts").FirstOrDefault(r => long.Parse(r["match"]) == N(args["match"]) + 1 && long.Parse(r["bout"]) == N(args["bout"]) + 1) ?? throw Err("no such bout");
		}

		Dictionary<string, string> Belt(JsonNode id)
		{
			return data.Row("belts", "id", Server.Str(id)) ?? throw Err("no such belt");
		}

		User OtherUser()
		{
			User u;
			return server.users.TryGetValue(Server.Str(args["userId"]), out u) ? u : throw Err("no such user");
		}

		// Wrestler cards: w_<id> sections.
		JsonObject Card(JsonNode id)
		{
			JsonObject w;
			return s.TryGetValue("w_" + N(id), out w) ? w : throw Err("no such wrestler card");
		}

		Dictionary<string, string> Def(JsonObject card)
		{
			return data.Row("wrestlers", "id", Server.Str(card["def"]));
		}

		List<long> Curve(JsonObject card)
		{
			return data.Curve(Tables.Get(Def(card), "levelingcurve") == "fast" ? "fastwrestler" : "defaultwrestler");
		}

		int MaxLevel(JsonObject card)
		{
			return int.Parse(Def(card)["maxlvl"]) + (int)(Get(card, "dupes") * C("levels per duplicate"));
		}

		int Level(JsonObject card)
		{
			return Math.Min(Tables.Level(Curve(card), Get(card, "xp")), MaxLevel(card));
		}

		void SetLevel(JsonObject card, int level)
		{
			card["xp"] = Math.Max(Get(card, "xp"), Tables.XpFor(Curve(card), level));
		}

		void AddLevels(JsonObject card, long levels)
		{
			SetLevel(card, Tables.Level(Curve(card), Get(card, "xp")) + (int)levels);
		}

		long FansThreshold(JsonObject card)
		{
			var thresholds = data.Value("constants", "promote fans thresholds").Split(',');
			int tier = int.Parse(Def(card)["tier"]);
			return tier <= thresholds.Length ? long.Parse(thresholds[tier - 1]) : long.MaxValue;
		}

		static long Alignment(Dictionary<string, string> def)
		{
			return Array.IndexOf(new[] { "Heel", "Face", "Neutral" }, def["alignment"]);
		}

		// A new card takes the profile's next card id (lwid), so lwid's old value names the new card.
		long NewCard(string defId)
		{
			var def = data.Row("wrestlers", "id", defId) ?? throw Err("no such wrestler " + defId);
			long id = Get(P, "lwid");
			P["lwid"] = id + 1;
			s["w_" + id] = new JsonObject { ["def"] = long.Parse(defId), ["xp"] = 0L, ["fans"] = 0L, ["dupes"] = 0L, ["align"] = Alignment(def) };
			return id;
		}

		// A wrestler the player already has is a duplicate: the card gains a dupe and its levels.
		long Grant(string defId, out bool dupe)
		{
			foreach (var kv in s) {
				if (kv.Key.StartsWith("w_") && Server.Str(kv.Value["def"]) == defId) {
					dupe = true;
					Add(kv.Value, "dupes", 1);
					AddLevels(kv.Value, (long)C("levels per duplicate"));
					return long.Parse(kv.Key.Substring(2));
				}
			}
			dupe = false;
			return NewCard(defId);
		}

		void RoundBegin()
		{
			Bout();
			user.roundStart = Server.Now;
		}

		// Rewards of bouts.csv (replay ones for a beaten Boss bout; a part of them for a loss, none for
		// quitting) to the profile and the squad's cards, with the fans the client reports for each (its
		// knock-outs and MVP fans); the squad's boosts are spent.
		void RoundEnd()
		{
			var bout = Bout();
			string type = Tables.Get(bout, "type", "Boss");
			long match = N(args["match"]), code = Code(bout);
			bool win = N(args["win"]) != 0, quit = N(args["quit"]) != 0;
			string replay = type == "Boss" && Get(P, "lbb") >= code ? " replay" : "";
			Func<string, long> reward = what => long.Parse(Tables.Get(bout, what + replay + " reward", "0"));
			long xp = reward("xp"), cash = reward("cash"), gold = reward("gold"), fans = reward("fans"), belt = reward("belt");
			if (!win) {
				xp = quit ? 0 : (long)(xp * C("xp consolation prize ratio"));
				cash = quit ? 0 : (long)(cash * C("cash consolation prize ratio"));
				gold = fans = belt = 0;
			}

			var squad = List(P, "w");
			var boosts = List(P, "c");
			var earned = args["fans"] as JsonArray ?? new JsonArray();
			for (int i = 0; i < squad.Count; i++) {
				JsonObject w;
				if (!s.TryGetValue("w_" + N(squad[i]), out w)) {
					continue;
				}
				var boost = i < boosts.Count ? data.Row("consumables", "id", Server.Str(boosts[i])) : null;
				Add(w, "xp", (long)(xp * double.Parse(Tables.Get(boost, "xp mult", "1"), CultureInfo.InvariantCulture)));
				Add(w, "fans", (long)(((i < earned.Count ? N(earned[i]) : 0) + fans) * double.Parse(Tables.Get(boost, "extra fans mult", "1"), CultureInfo.InvariantCulture)));
			}
			foreach (var id in args["ko"] as JsonArray ?? new JsonArray()) {
				var w = Card(id);
				w["kot"] = Server.Now;
				Add(w, "tko", 1);
			}
			P["c"] = new JsonArray(null, null, null);

			var curve = data.Curve("player");
			int before = Tables.Level(curve, Get(P, "xp"));
			Add(P, "xp", xp);
			Add(P, "cash", cash);
			Add(P, "gold", gold);
			if (belt != 0) {
				List(P, "belts").Add(belt);
			}
			var levels = data.LevelRows("player");
			for (int l = before + 1; l <= Tables.Level(curve, Get(P, "xp")); l++) {
				var row = levels[l - 1];
				foreach (var r in new[] { Tables.Get(row, "playerreward1").Split(':'), Tables.Get(row, "playerreward2").Split(';') }) {
					if (r[0] == "gold" || r[0] == "cash") {
						Add(P, r[0], r.Length > 1 ? long.Parse(r[1]) : 1);
					}
				}
				if (Tables.Get(row, "playertags").Split(',').Any(t => t.Trim() == "wrestlerslot") && Get(P, "maxw") != -1) {
					Add(P, "maxw", 1);
				}
			}

			if (user.roundStart > 0) {
				user.playtime += (Server.Now - user.roundStart) / 1000;
				user.roundStart = 0;
			}
			if (!win) {
				return;
			}
			if (type == "Boss") {
				P["lbb"] = Math.Max(Get(P, "lbb"), code);
			} else if (type == "Restricted" || type == "Ladder" || type == "Event") {
				var a = List(P, type == "Restricted" ? "lrb" : type == "Ladder" ? "llb" : "lec");
				while (a.Count <= match) {
					a.Add(0L);
				}
				a[(int)match] = type == "Event" ? N(a[(int)match]) + 1 : Math.Max(N(a[(int)match]), code);
			}
		}

		// The card gets the next tier's form of its character (of the chosen alignment; the client
		// names none for Heel), keeping id, fans, dupes and belt; it needs the fans, the level and a
		// belt of its tier.
		void Promote()
		{
			result["wid"] = Server.Str(args["id"]);
			var card = Card(args["id"]);
			var def = Def(card);
			int tier = int.Parse(def["tier"]);
			if (tier >= int.Parse(def["maxtier"])) {
				throw Err("wrestler is at the top tier");
			}
			if (Get(card, "fans") < FansThreshold(card)) {
				throw Err("not enough fans");
			}
			if (Level(card) < int.Parse(def["maxlvl"])) {
				throw Err("level too low");
			}
			if (Tables.Get(data.Row("belts", "id", Server.Str(card["belt"])), "tier") != def["tier"]) {
				throw Err("no belt of the wrestler's tier");
			}
			string alignment = args["alignment"] == null ? "Heel" : Server.Str(args["alignment"]);
			var forms = data.Rows("wrestlers").Where(r => r["character"] == def["character"] && int.Parse(r["tier"]) == tier + 1).ToList();
			var next = forms.FirstOrDefault(r => r["alignment"] == alignment) ?? forms.FirstOrDefault() ?? throw Err("no next tier");
			card["def"] = long.Parse(next["id"]);
			card["xp"] = 0L;
			card["align"] = Alignment(next);
			card.Remove("kot");
		}

		// Sold for WrestlerCard.salePrice; the card leaves the squad.
		void Sell()
		{
			var card = Card(args["id"]);
			long price = long.Parse(Def(card)["saleprice"]);
			Add(P, "cash", (long)(price + (float)Level(card) / MaxLevel(card) * price + 0.5f));
			s.Remove("w_" + N(args["id"]));
			var squad = List(P, "w");
			for (int i = 0; i < squad.Count; i++) {
				if (N(squad[i]) == N(args["id"])) {
					squad[i] = 0L;
				}
			}
		}

		// The belt moves from the profile's belts to the card; the card's old belt goes back.
		void EquipBelt()
		{
			var card = Card(args["wid"]);
			var belts = List(P, "belts");
			var belt = belts.FirstOrDefault(b => N(b) == N(args["bid"])) ?? throw Err("belt not owned");
			belts.Remove(belt);
			if (Get(card, "belt") != 0) {
				belts.Add(Get(card, "belt"));
			}
			card["belt"] = N(args["bid"]);
		}

		// Free with a free revive, else WrestlerCard.ComputeRecoverCost in the knockout currency.
		void Recover()
		{
			var card = Card(args["wid"]);
			int tier = int.Parse(Def(card)["tier"]);
			double koSeconds = C("knockout time per tier") * tier, passed = (Server.Now - Get(card, "kot")) / 1000.0;
			if (Get(card, "kot") <= 0 || passed >= koSeconds) {
				throw Err("wrestler is not knocked out");
			}
			if (Get(P, "frevs") > 0) {
				Add(P, "frevs", -1);
			} else {
				double fraction = Math.Ceiling(koSeconds / 60 - passed / 60) / Math.Ceiling(koSeconds / 60);
				double cost = C("knockout recover cost") * tier * (1 + C("knockout recover cost increase") * (Get(card, "tko") - 1)) * fraction;
				Pay(data.Value("constants", "knockout recover currency"), (long)Math.Floor(Math.Min(cost, C("knockout recover cost max"))));
			}
			card["kot"] = 0L;
		}

		// The message's items (gold, cash, consumables) go to the profile; it is marked claimed.
		void Claim()
		{
			JsonObject m;
			if (!s.TryGetValue("message_" + N(args["messageId"]), out m) || Get(m, "claimed") != 0 || Get(m, "active") == 0) {
				throw Err("message expired");
			}
			foreach (var item in m["items"] as JsonObject ?? new JsonObject()) {
				if (item.Key == "gold" || item.Key == "cash") {
					Add(P, item.Key, N(item.Value));
				} else if (data.Row("consumables", "id", item.Key) != null) {
					Add(Dict(P, "ci"), item.Key, N(item.Value));
				}
			}
			m["claimed"] = 1L;
		}

		// A pack of gachapacks.csv draws wrestlers of its tier (the tier column) at its price.
		void Gacha()
		{
			var pack = data.Row("gachapacks", "id", Server.Str(args["id"]));
			if (Tables.Get(pack, "active") == "") {
				throw Err("no such pack");
			}
			bool multi = N(args["multi"]) != 0;
			long cost = long.Parse(Tables.Get(pack, multi ? "costamountmulti" : "costamount", multi ? "-1" : "0"));
			int count = multi ? int.Parse(Tables.Get(pack, "wrestlercountmulti", "0")) : 1;
			if (cost < 0 || count <= 0) {
				throw Err("pack has no multi draft");
			}
			Pay(Tables.Get(pack, multi ? "costtypemulti" : "costtype"), cost);
			var pool = data.Rows("wrestlers").Where(r => r["tier"] == Tables.Get(pack, "tier", "1")).ToList();
			var ids = new JsonArray();
			var dupes = new JsonArray();
			for (int i = 0; i < count; i++) {
				bool dupe;
				ids.Add(Grant(pool[server.random.Next(pool.Count)]["id"], out dupe));
				dupes.Add(dupe ? 1L : 0L);
			}
			result["ids"] = ids;
			result["dupes"] = dupes;
		}

		// A store item of skus.csv with the command's prefix: its cost paid, its amount added to the
		// profile field (maxw, cash) or, for boosts, to the inventory under its key.
		void Buy(string prefix, string field)
		{
			var item = data.Row("skus", "sku", Server.Str(args["sku"]));
			if (item == null || !item["sku"].StartsWith(prefix) || field == null && data.Row("consumables", "id", Tables.Get(item, "key")) == null) {
				throw Err("no such item");
			}
			Pay(Tables.Get(item, "currency"), long.Parse(Tables.Get(item, "cost", "0")));
			Add(field == null ? Dict(P, "ci") : P, field ?? item["key"], long.Parse(item["amount"]));
		}

		void Consume()
		{
			var ci = Dict(P, "ci");
			string id = Server.Str(args["id"]);
			if (Get(ci, id) < 1) {
				throw Err("no " + id + " left");
			}
			Add(ci, id, -1);
		}

		long Daily(string name)
		{
			return (long)data.Number("dailyreward", name);
		}

		JsonObject Board()
		{
			return new JsonObject { ["cash"] = Daily("cash rewards"), ["gold"] = Daily("gold rewards"), ["consumable"] = Daily("consumable rewards") };
		}

		// Once the reward timeout has passed since the last grant, new free gifts.
		void UpdateDailyReward()
		{
			if (Server.Now - Get(P, "ldr") < Daily("reward timeout")) {
				return;
			}
			P["fdr"] = Daily("free rewards");
			P["fdrs"] = 0L;
			P["ldr"] = Server.Now;
		}

		void SelectDailyReward()
		{
			if (Get(P, "fdr") <= 0) {
				throw Err("no free gift left");
			}
			Add(P, "fdr", -1);
			OpenGift();
		}

		void PurchaseDailyReward()
		{
			Pay(data.Value("dailyreward", "retry currency"), Daily("retry cost"));
			OpenGift();
		}

		void ResetDailyRewards()
		{
			Pay(data.Value("dailyreward", "reset currency"), Daily("reset cost"));
			P["edr"] = new JsonArray();
			P["rwds"] = Board();
		}

		// A random gift of those left on the board (rwds counts, and the board's wrestler wrwd until
		// drawn); the slot and the gift's code go to edr. An emptied board starts again.
		void OpenGift()
		{
			long idx = N(args["idx"]);
			var edr = List(P, "edr");
			var left = Dict(P, "rwds");
			if (idx < 0 || idx >= DailyRewards || edr.Where((e, i) => i % 2 == 0).Any(e => N(e) == idx)) {
				throw Err("gift already opened");
			}
			string wrestler = Server.Str(P["wrwd"]), code = null;
			bool wrestlerLeft = wrestler != "" && !edr.Any(e => Server.Str(e).StartsWith("w"));
			var kinds = new[] { "cash", "gold", "consumable" };
			long roll = server.random.NextInt64(Math.Max(1, kinds.Sum(k => Get(left, k)) + (wrestlerLeft ? 1 : 0))), amount = 1;
			foreach (var kind in kinds) {
				if (code == null && roll < Get(left, kind)) {
					Add(left, kind, -1);
					amount = Daily(kind + " amount");
					if (kind == "consumable") {
						var boosts = data.Rows("consumables");
						code = boosts[server.random.Next(boosts.Count)]["id"];
						Add(Dict(P, "ci"), code, amount);
					} else {
						code = kind.Substring(0, 1);
						Add(P, kind, amount);
					}
				}
				roll -= Get(left, kind);
			}
			if (code == null) {
				if (!wrestlerLeft) {
					throw Err("no gift left");
				}
				bool dupe;
				Grant(wrestler, out dupe);
				code = "w" + wrestler;
			}
			edr.Add(idx.ToString());
			edr.Add(code);
			if (edr.Count >= DailyRewards * 2) {
				P["edr"] = new JsonArray();
				P["rwds"] = Board();
			}
			result["reward"] = code;
			result["amount"] = amount;
		}

		// The survey of the constants (survey url): a survey section, and survey reward 1 in gold.
		void TakeSurvey()
		{
			string url = data.Value("constants", "survey url");
			if (url == "" || s.Any(kv => kv.Key.StartsWith("survey_") && Server.Str(kv.Value["url"]) == url)) {
				throw Err("no survey to take");
			}
			s["survey_" + (s.Keys.Count(k => k.StartsWith("survey_")) + 1)] = new JsonObject { ["url"] = url };
			var reward = data.Value("constants", "survey reward 1").Split(',');
			if (reward.Length > 1) {
				Add(P, "gold", long.Parse(reward[reward.Length - 1]));
			}
		}

		void Comeback()
		{
			if (Get(P, "fcont") > 0) {
				Add(P, "fcont", -1);
			} else {
				Pay(data.Value("constants", "comeback currency"), (long)C("comeback cost"));
			}
		}

		// The gate's number (tutorialgates.csv) joins or leaves the profile's tutgates.
		void ClearGate()
		{
			var row = data.Row("tutorialgates", "gate", Server.Str(args["id"])) ?? throw Err("no such tutorial gate");
			long number = long.Parse(row["number"]);
			var gates = List(P, "tutgates");
			var have = gates.FirstOrDefault(g => N(g) == number);
			if (N(args["setting"]) == 0) {
				gates.Remove(have);
			} else if (have == null) {
				gates.Add(number);
			}
		}

		// A new player's sections again; with w ("defId,level,fans" each) that roster and squad instead.
		void ResetUser()
		{
			s = Server.Sections(data.Json("profile"));
			var roster = args["w"] as JsonArray;
			if (roster == null) {
				return;
			}
			foreach (var key in s.Keys.Where(k => k.StartsWith("w_")).ToList()) {
				s.Remove(key);
			}
			P["lwid"] = 1L;
			var squad = new JsonArray();
			foreach (var spec in roster) {
				var parts = Server.Str(spec).Split(',');
				long id = NewCard(parts[0].Trim());
				if (parts.Length > 1) {
					SetLevel(s["w_" + id], int.Parse(parts[1]));
				}
				if (parts.Length > 2) {
					s["w_" + id]["fans"] = long.Parse(parts[2]);
				}
				if (squad.Count < 3) {
					squad.Add(id);
				}
			}
			while (squad.Count < 3) {
				squad.Add(0L);
			}
			P["w"] = squad;
		}

		void Snapshot()
		{
			string id = "snapshot" + ++server.counter;
			server.snapshots[id] = Server.Clone(s);
			result["snapshot"] = id;
		}

		void Restore()
		{
			Dictionary<string, JsonObject> snapshot;
			if (!server.snapshots.TryGetValue(Server.Str(args["snapshot"]), out snapshot)) {
				throw Err("no such snapshot");
			}
			s = Server.Clone(snapshot);
		}

		void AddWrestlers()
		{
			foreach (var id in args["ids"] as JsonArray ?? new JsonArray(args["id"]?.DeepClone())) {
				NewCard(Server.Str(id));
			}
		}

		// Ready for promotion but for the belt: the card's top level and its tier's fans.
		void MaxOut()
		{
			var card = Card(args["id"]);
			SetLevel(card, MaxLevel(card));
			card["fans"] = Math.Max(Get(card, "fans"), FansThreshold(card));
		}

		// Users linked to the same Facebook id (and the user itself).
		void LinkedUsers()
		{
			var me = user;
			var linked = new JsonObject();
			foreach (var u in server.users.Values) {
				if (u == me || me.fbId != null && u.fbId == me.fbId) {
					linked[u.uid] = new JsonObject { ["created"] = u.created, ["lastSignIn"] = u.lastSignIn, ["lastSignInBuild"] = u.build, ["lastSignInVer"] = u.ver };
				}
			}
			result["fbdata"] = linked;
		}

		void LinkedUserStats()
		{
			var u = OtherUser();
			var sections = server.datasets["user/" + u.uid];
			result["gold"] = Get(sections["profile"], "gold");
			result["cash"] = Get(sections["profile"], "cash");
			result["wrestlers"] = (long)sections.Keys.Count(k => k.StartsWith("w_"));
			result["playtime"] = u.playtime;
			result["lbb"] = Get(sections["profile"], "lbb");
		}

		// Links the Facebook id to the user. A first link grants the facebook reward wrestler; another
		// user already linked to the id is the previous account.
		void FacebookLogin()
		{
			string fbId = Server.Str(args["fbId"]);
			if (fbId == "") {
				throw Err("no facebook id");
			}
			var me = user;
			var previous = server.users.Values.Where(u => u != me && u.fbId == fbId).OrderByDescending(u => u.lastSignIn).FirstOrDefault();
			string reward = "";
			if (me.fbId == null) {
				reward = "w:" + data.Value("constants", "facebook reward");
				NewCard(data.Value("constants", "facebook reward"));
			}
			me.fbId = fbId;
			result["prevUid"] = previous == null ? "" : previous.uid;
			result["reward"] = reward;
		}

		// A wtchannel dataset ("wt1-<uidA>-<uidB>"): config{session,open,from,to}, sessions s_<n>
		// {uid1,data1,uid2,data2} and the chunks p_<n>{data} of the current transmission.
		JsonObject Config
		{
			get {
				JsonObject config;
				if (!s.TryGetValue("config", out config)) {
					s["config"] = config = new JsonObject { ["session"] = 0L, ["open"] = 0L, ["from"] = "", ["to"] = "" };
				}
				return config;
			}
		}

		// Chunks are numbered on from the last one, also across transmissions.
		long Chunk(string chunk, long n = 0)
		{
			n = Math.Max(n, s.Keys.Where(k => k.StartsWith("p_")).Select(k => long.Parse(k.Substring(2))).DefaultIfEmpty(0).Max() + 1);
			s["p_" + n] = new JsonObject { ["data"] = chunk };
			return n;
		}

		void WtSend()
		{
			string me = conn.user ?? throw Err("not signed in"), chunk = Server.Str(args["data"]);
			var config = Config;
			if (N(args["newSession"]) != 0) {
				long n = s.Keys.Count(k => k.StartsWith("s_")) + 1;
				s["s_" + n] = new JsonObject { ["uid1"] = me, ["data1"] = chunk, ["uid2"] = "", ["data2"] = "" };
				config["session"] = n;
			} else if (args["acceptSession"] != null) {
				JsonObject session;
				if (!s.TryGetValue("s_" + N(args["acceptSession"]), out session)) {
					throw Err("no such session");
				}
				session["uid2"] = me;
				session["data2"] = chunk;
			} else {
				long n = 0;
				if (N(args["newMessage"]) != 0) {
					n = Chunk("trbegin") + 1;
					foreach (var key in s.Keys.Where(k => k.StartsWith("p_") && k != "p_" + (n - 1)).ToList()) {
						s.Remove(key);
					}
					var peers = uid.Split('-');
					config["open"] = 1L;
					config["from"] = me;
					config["to"] = peers[1] == me ? peers[2] : peers[1];
				}
				Chunk(chunk, n);
			}
		}
	}
}
