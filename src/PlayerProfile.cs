/*
 * Keeps the player's state in step with a server-backed Dataset: currency, xp, wrestler cards, the
 * selected tag team, bout progress, daily rewards, surveys and messages. Start waits until
 * MetaGame is ready and a "profile" section exists, then subscribes OnSectionChange. That handler
 * sends modified sections to the Load/Add methods and deleted ones to the Remove methods; a Finish
 * change rebuilds the squad and raises profileChangeCallback. Local edits go back as keys on the
 * "profile" section through SaveProfile and SaveSquad, and server commands go through
 * userData.Execute with a request builder and a completion delegate. The query methods work out
 * levels, unlocked bouts, restriction checks and totals from this state and from the MetaGame.meta
 * definitions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Brameren;
using UnityEngine;

public class PlayerProfile : MonoBehaviour
{
	public new delegate void Callback();

	public delegate void CreateSnapshotCallback(string snapshotId);

	public delegate void ProfileChangeCallback(PlayerProfile p);

	public delegate void RestoreSnapshotCallback(bool success);

	public delegate void ResultCallback(bool success);

	public delegate void SquadChangeCallback();

	/// <summary>
	/// Stays null until Init runs, which is what ready reports. Cards are added and removed only by
	/// LoadWrestler and RemoveWrestler.
	/// </summary>
	private List<WrestlerCard> _wrestlers;

	public List<TagTeamCard> tagTeams;

	public List<BeltDef> belts = new List<BeltDef>();

	/// <summary>
	/// Starts as an empty delegate so LoadSquad can call it without a null check. Being static, it
	/// is shared by every instance.
	/// </summary>
	public static PlayerProfile.SquadChangeCallback squadChangeCallback = delegate
	{
	};

	public string nick;

	public int iaps;

	public int maxWrestlers;

	private int lastWrestlerId;

	public FilterSelection filterSelection;

	public GameSettings gameSettings;

	public BoutDef lastBossBout;

	/// <summary>
	/// Indexed by match position and sized to MetaGame.meta.matches.Count in LoadProfile. A slot is
	/// null when no bout is recorded for that match.
	/// </summary>
	public BoutDef[] lastRestrBouts;

	public BoutDef[] lastLadderBouts;

	/// <summary>
	/// Filled from "lec" when that key holds a list, otherwise set to a single 0.
	/// GetNextUnlockedBout only compares its Count with a match id.
	/// </summary>
	public List<int> lastEventCounter;

	public List<string> surveysTaken;

	public List<string> claimedPromotionPacks;

	public Dictionary<int, MessageDef> messages;

	public int freeContinues;

	public int freeRevives;

	/// <summary>
	/// May be null, so OnPlayerProfileChanged checks it before invoking.
	/// </summary>
	public static PlayerProfile.ProfileChangeCallback profileChangeCallback;

	public MetaGame meta;

	public Dataset userData;

	public long lastEarnedDailyRewardTime;

	public int freeDailyRewards;

	public int haveSeenFreeDailyRewards;

	public static readonly int TOTAL_DAILY_REWARDS = 42;

	private PlayerProfile()
	{
	}

	/// <summary>
	/// Yields the cards one by one so callers cannot change the list itself. Adding or removing
	/// cards while a caller iterates makes the List enumerator throw.
	/// </summary>
	public IEnumerable<WrestlerCard> wrestlers
	{
		get
		{
			foreach (WrestlerCard w in _wrestlers)
			{
				yield return w;
			}
			yield break;
		}
	}

	public int wrestlersCount
	{
		get
		{
			return _wrestlers.Count;
		}
	}

	public int xp
	{
		get;
		private set;
	}

	/// <summary>
	/// Recomputed from xp on every read through meta.levelsPlayer, so meta must be set before
	/// level, levelFraction or toNextLevel is read.
	/// </summary>
	public int level
	{
		get
		{
			return this.meta.levelsPlayer.FromXp(this.xp);
		}
	}

	public float levelFraction
	{
		get
		{
			return this.meta.levelsPlayer.LevelXpFraction(this.xp);
		}
	}

	public int toNextLevel
	{
		get
		{
			return this.meta.levelsPlayer.ToNextLevel(this.xp);
		}
	}

	public int gold
	{
		get;
		private set;
	}

	public int cash
	{
		get;
		private set;
	}

	public int lastSeenWrestlerId
	{
		get;
		private set;
	}

	public TagTeamCard selectedTagTeam
	{
		get;
		private set;
	}

	/// <summary>
	/// True once Awake has run Init and created the wrestler list.
	/// </summary>
	public bool ready
	{
		get
		{
			return this._wrestlers != null;
		}
	}

	public Dictionary<string, int> consumablesInventory
	{
		get;
		private set;
	}

	public List<string> earnedDailyRewards
	{
		get;
		private set;
	}

	public Dictionary<string, int> clearedTutorialGates
	{
		get;
		private set;
	}

	public Dictionary<string, int> remainingDailyRewards
	{
		get;
		private set;
	}

	public string dailyRewardWrestlerID
	{
		get;
		private set;
	}

	private void Awake()
	{
		// Runs in Awake so every collection exists before Start or any section change can touch
		// it.
		this.Init();
	}

	private void OnDestroy()
	{
		// Removes the same handler that Start subscribed.
		this.userData.Unsubscribe(new Dataset.OnSectionChange(this.OnSectionChange));
	}

	public void OnPlayerProfileChanged()
	{
		if (PlayerProfile.profileChangeCallback != null)
		{
			PlayerProfile.profileChangeCallback(this);
		}
	}

	/// <summary>
	/// Polls once per frame. Subscribing only after both waits means LoadProfile can rely on
	/// MetaGame.meta.matches and on the profile section being present.
	/// </summary>
	private IEnumerator Start()
	{
		while (!MetaGame.ready)
		{
			yield return null;
		}
		while (!this.userData.ready || this.userData.GetSection("profile") == null)
		{
			yield return null;
		}
		this.userData.Subscribe(new Dataset.OnSectionChange(this.OnSectionChange));
		yield break;
	}

	/// <summary>
	/// Created changes are ignored. Modified sections are matched by the "profile" id first, then
	/// by type. Finish rebuilds the squad after the batch so the slots can refer to wrestlers
	/// loaded earlier in it.
	/// </summary>
	private void OnSectionChange(SectionChange change, DataSection ds)
	{
		if (change != SectionChange.Created)
		{
			if (change != SectionChange.Deleted)
			{
				if (change != SectionChange.Modified)
				{
					if (change == SectionChange.Finish)
					{
						this.LoadSquad();
						this.OnPlayerProfileChanged();
					}
				}
				else if (ds.id == "profile")
				{
					this.LoadProfile(ds);
				}
				else if (ds.type == "w")
				{
					this.LoadWrestler(ds);
				}
				else if (ds.type == "device")
				{
					this.LoadSettings(ds);
				}
				else if (ds.type == "survey")
				{
					this.AddSurvey(ds);
				}
				else if (ds.type == "message")
				{
					this.AddMessage(ds);
				}
			}
			else if (ds.type == "w")
			{
				// If the id is unknown, FindWrestlerById returns null and nothing is removed.
				WrestlerCard wrestlerCard = this.FindWrestlerById(int.Parse(ds.id));
				if (wrestlerCard != null)
				{
					this.RemoveWrestler(wrestlerCard);
				}
			}
			else if (ds.type == "survey")
			{
				this.RemoveSurvey(ds);
			}
			else if (ds.type == "message")
			{
				this.RemoveMessage(ds);
			}
		}
	}

	/// <summary>
	/// The selected tag team is created here and added as the first entry of tagTeams, so
	/// FindTagTeamById and IsInTagTEam also see it.
	/// </summary>
	private void Init()
	{
		this._wrestlers = new List<WrestlerCard>();
		this.tagTeams = new List<TagTeamCard>();
		this.filterSelection = new FilterSelection();
		this.filterSelection.Load();
		this.gameSettings = new GameSettings();
		this.gameSettings.Load();
		this.selectedTagTeam = new TagTeamCard();
		this.tagTeams.Add(this.selectedTagTeam);
		this.belts = new List<BeltDef>();
		this.consumablesInventory = new Dictionary<string, int>();
		this.earnedDailyRewards = new List<string>();
		this.surveysTaken = new List<string>();
		this.messages = new Dictionary<int, MessageDef>();
		this.claimedPromotionPacks = new List<string>();
	}

	/// <summary>
	/// Each scalar is read with a default of 0 when the key is absent. Bout references are stored
	/// as 1 + match*100 + bout, with 0 meaning none; for example 205 gives (204)/100 = 2 and
	/// 204%100 = 4, so BoutDef.Find(2, 4).
	/// </summary>
	private void LoadProfile(DataSection ds)
	{
		int num;
		ds.Get("gold", out num, 0);
		this.gold = num;
		ds.Get("cash", out num, 0);
		this.cash = num;
		ds.Get("xp", out num, 0);
		this.xp = num;
		ds.Get("maxw", out this.maxWrestlers, 0);
		ds.Get("lsid", out num, 0);
		this.lastSeenWrestlerId = num;
		List<int> list = new List<int>();
		ds.Get("belts", list);
		// Rebuilt from the stored id list, adding whatever BeltDef.FindById returns for each id.
		this.belts.Clear();
		foreach (int id in list)
		{
			this.belts.Add(BeltDef.FindById(id));
		}
		// Cleared first so entries from a previous load do not remain after this one.
		this.claimedPromotionPacks.Clear();
		ds.Get("cpcks", this.claimedPromotionPacks);
		ds.Get("lbb", out num, 0);
		this.lastBossBout = ((num > 0) ? BoutDef.Find((num - 1) / 100, (num - 1) % 100) : null);
		this.lastEventCounter = new List<int>();
		// Older or missing data may hold something other than a list here, and then the counter
		// starts as a single 0.
		if (ds.Get("lec").type == DataType.List)
		{
			ds.Get("lec", this.lastEventCounter);
		}
		else
		{
			this.lastEventCounter.Add(0);
		}
		list.Clear();
		this.lastRestrBouts = new BoutDef[MetaGame.meta.matches.Count];
		ds.Get("lrb", list);
		num = 0;
		// Only as many slots as the stored list has are set; values of 0 or below leave the slot
		// null.
		while (num < list.Count)
		{
			this.lastRestrBouts[num] = ((num < list.Count && list[num] > 0) ? BoutDef.Find((list[num] - 1) / 100, (list[num] - 1) % 100) : null);
			num++;
		}
		list.Clear();
		this.lastLadderBouts = new BoutDef[MetaGame.meta.matches.Count];
		ds.Get("llb", list);
		num = 0;
		while (num < list.Count)
		{
			this.lastLadderBouts[num] = ((num < list.Count && list[num] > 0) ? BoutDef.Find((list[num] - 1) / 100, (list[num] - 1) % 100) : null);
			num++;
		}
		this.consumablesInventory = new Dictionary<string, int>();
		ds.Get("ci", this.consumablesInventory);
		this.earnedDailyRewards = new List<string>();
		ds.Get("edr", this.earnedDailyRewards);
		ds.Get("ldr", out this.lastEarnedDailyRewardTime, 0L);
		this.clearedTutorialGates = new Dictionary<string, int>();
		List<int> list2 = new List<int>();
		ds.Get("tutgates", list2);
		// Stored gate numbers are cast to TutorialGate and keyed by the enum name with a value of
		// 1.
		foreach (int num2 in list2)
		{
			TutorialGate key = (TutorialGate)num2;
			this.clearedTutorialGates[key.ToString()] = 1;
		}
		this.remainingDailyRewards = new Dictionary<string, int>();
		ds.Get("rwds", this.remainingDailyRewards);
		ds.Get("fdr", out this.freeDailyRewards, 0);
		ds.Get("fdrs", out this.haveSeenFreeDailyRewards, 0);
		string dailyRewardWrestlerID;
		ds.Get("wrwd", out dailyRewardWrestlerID, null);
		this.dailyRewardWrestlerID = dailyRewardWrestlerID;
		ds.Get("iaps", out this.iaps, 0);
		ds.Get("fcont", out this.freeContinues, 0);
		ds.Get("frevs", out this.freeRevives, 0);
	}

	/// <summary>
	/// Only lsid is written back; LoadProfile only reads the other profile keys.
	/// </summary>
	private void SaveProfile()
	{
		DataSection section = this.userData.GetSection("profile");
		section.Set("lsid", (long)this.lastSeenWrestlerId);
	}

	/// <summary>
	/// Does nothing during a round so the squad in use is not swapped mid-round.
	/// </summary>
	private void LoadSquad()
	{
		if (MetaGame.round != null && MetaGame.round.inProgress)
		{
			Debug.Logf("({0}): LoadSquad skipping because round is in progress.", new object[]
			{
				this
			});
			return;
		}
		DataSection section = this.userData.GetSection("profile");
		List<int> list = new List<int>();
		section.Get("w", list);
		// Slots beyond the stored list keep their current wrestler. An id with no card gives null
		// through FindWrestlerById.
		for (int i = 0; i < 3; i++)
		{
			if (i < list.Count)
			{
				this.selectedTagTeam.SetWrestler(i, this.FindWrestlerById(list[i]), false);
			}
		}
		// Raised after the wrestlers are placed but before their consumables are restored.
		PlayerProfile.squadChangeCallback();
		List<string> list2 = new List<string>();
		section.Get("c", list2);
		for (int j = 0; j < 3; j++)
		{
			WrestlerCard wrestlerCard = this.selectedTagTeam.wrestlers[j];
			if (wrestlerCard != null)
			{
				if (j < list2.Count)
				{
					// The consumable is cleared only when the stored list covers this slot, so an
					// empty or unknown id leaves the card without one.
					wrestlerCard.consumable = null;
					if (!string.IsNullOrEmpty(list2[j]))
					{
						MetaGame.meta.consumables.TryGetValue(list2[j], out wrestlerCard.consumable);
					}
				}
			}
		}
	}

	/// <summary>
	/// Always writes three entries, with 0 and null for empty slots, matching the layout LoadSquad
	/// reads.
	/// </summary>
	public void SaveSquad()
	{
		DataSection section = this.userData.GetSection("profile");
		List<int> list = new List<int>();
		List<string> list2 = new List<string>();
		for (int i = 0; i < 3; i++)
		{
			if (this.selectedTagTeam.wrestlers[i] == null)
			{
				list.Add(0);
				list2.Add(null);
			}
			else
			{
				list.Add(this.selectedTagTeam.wrestlers[i].id);
				list2.Add((this.selectedTagTeam.wrestlers[i].consumable != null) ? this.selectedTagTeam.wrestlers[i].consumable.id : null);
			}
		}
		section.Set("w", list);
		section.Set("c", list2);
	}

	/// <summary>
	/// A card with an unknown id is created and added before loading. If Load fails, the card is
	/// taken out of the list, whether it is new or already existed.
	/// </summary>
	private void LoadWrestler(DataSection ds)
	{
		WrestlerCard wrestlerCard = this.FindWrestlerById(int.Parse(ds.id));
		if (wrestlerCard == null)
		{
			wrestlerCard = new WrestlerCard(null, null);
			wrestlerCard.id = int.Parse(ds.id);
			this._wrestlers.Add(wrestlerCard);
		}
		if (!wrestlerCard.Load(ds))
		{
			this._wrestlers.Remove(wrestlerCard);
		}
	}

	private void LoadSettings(DataSection ds)
	{
	}

	public void SaveSettings()
	{
	}

	/// <summary>
	/// Each url is kept once; repeated Modified changes for the same survey are ignored.
	/// </summary>
	private void AddSurvey(DataSection ds)
	{
		string item;
		ds.Get("url", out item, null);
		if (this.surveysTaken.Contains(item))
		{
			return;
		}
		Debug.Logf("new survey taken: {0}", new object[]
		{
			item
		});
		this.surveysTaken.Add(item);
	}

	private void RemoveSurvey(DataSection ds)
	{
		string item;
		ds.Get("url", out item, null);
		Debug.Logf("removing survey taken: {0}", new object[]
		{
			item
		});
		this.surveysTaken.Remove(item);
	}

	/// <summary>
	/// Sections with a non-numeric id are skipped. An existing entry is kept as it is; only the log
	/// label changes to "modified".
	/// </summary>
	private void AddMessage(DataSection ds)
	{
		int num = 0;
		if (!int.TryParse(ds.id, out num))
		{
			return;
		}
		string text = "added";
		if (!this.messages.ContainsKey(num))
		{
			this.messages[num] = new MessageDef(num, ds);
		}
		else
		{
			text = "modified";
		}
		MessageDef messageDef = this.messages[num];
		Debug.Logf("message {4}: id={0}, text={1}, ctg={2}, seen={3}", new object[]
		{
			num,
			messageDef.text,
			messageDef.category,
			messageDef.seen,
			text
		});
	}

	private void RemoveMessage(DataSection ds)
	{
		int key = 0;
		if (!int.TryParse(ds.id, out key))
		{
			return;
		}
		Debug.Logf("removing message: id={0}", new object[]
		{
			key
		});
		this.messages.Remove(key);
	}

	/// <summary>
	/// Counts the messages whose seen value is 0.
	/// </summary>
	public int GetUnreadMessages()
	{
		int num = 0;
		foreach (KeyValuePair<int, MessageDef> keyValuePair in this.messages)
		{
			if (keyValuePair.Value.seen == 0)
			{
				num++;
			}
		}
		return num;
	}

	/// <summary>
	/// Stores the card's id and writes it straight to the profile section as lsid.
	/// </summary>
	public void SetLastSeenWrestler(WrestlerCard w)
	{
		this.lastSeenWrestlerId = w.id;
		this.SaveProfile();
	}

	/// <summary>
	/// True when the card's id is above lastSeenWrestlerId, the same comparison UnSeenWrestkerCount
	/// uses.
	/// </summary>
	public bool HasSeenWrestler(WrestlerCard w)
	{
		return w.id > this.lastSeenWrestlerId;
	}

	/// <summary>
	/// Counts cards with an id above lastSeenWrestlerId that have no tag team.
	/// </summary>
	public int UnSeenWrestkerCount()
	{
		int num = 0;
		for (int i = 0; i < this._wrestlers.Count; i++)
		{
			if (this._wrestlers[i].id > this.lastSeenWrestlerId && this._wrestlers[i].tagTeam == null)
			{
				num++;
			}
		}
		return num;
	}

	/// <summary>
	/// Only cards with dupes == 0 are ever assigned, so the result is the highest-id card among
	/// those. It is null when there is none.
	/// </summary>
	public WrestlerCard GetLastAddedWrestler()
	{
		WrestlerCard result = null;
		for (int i = 0; i < this._wrestlers.Count; i++)
		{
			if (result == null || this._wrestlers[i].id > result.id)
			{
				if (this._wrestlers[i].dupes == 0)
				{
					result = this._wrestlers[i];
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Clears local match, promotion-pack and share preferences, then sends "debug reset user" with
	/// an empty body. cb runs when the command completes, whether or not it reported an error.
	/// </summary>
	public void Reset(PlayerProfile.Callback cb = null)
	{
		Map.currentMatch = null;
		PromotionPackDef.Reset();
		ShareToFacebook.ResetPrefs();
		this.userData.Execute("debug reset user", (Json json) => { }, delegate(string error, Dictionary<string, ParseNode> recv, List<Dataset.DataChange> changes)
		{
			if (cb != null)
			{
				cb();
			}
		});
	}

	/// <summary>
	/// Polls once per frame until the messenger reports a connection, then calls cb once.
	/// </summary>
	private IEnumerator CallOnConnect(PlayerProfile.Callback cb)
	{
		while (!this.userData.messenger.connected)
		{
			yield return null;
		}
		cb();
		yield break;
	}

	/// <summary>
	/// The InProgress dialog is hidden on both paths. On success the new id and token are set, the
	/// code waits for the connection, the Facebook login runs, and only then is cb(true) called.
	/// </summary>
	public void SwitchAccount(string userId, PlayerProfile.ResultCallback cb)
	{
		Debug.Logf("swtching accounts from {0} to {1}", new object[]
		{
			Dataset.userUniqueId,
			userId
		});
		MetaGame.screens.ShowDialog("InProgress");
		this.userData.Execute("gu3gettoken", delegate(Json json)
		{
			json.Name("userId").Value(userId);
		}, delegate(string error, Dictionary<string, ParseNode> recv, List<Dataset.DataChange> changes)
		{
			if (error != null)
			{
				MetaGame.screens.HideDialog("InProgress");
				cb(false);
				return;
			}
			Debug.Log("token acquired successfully");
			this.userData.SetIdAndToken(userId, recv["userToken"].value as string);
			base.StartCoroutine(this.CallOnConnect(delegate
			{
				MetaGame.meta.facebook.Login(delegate
				{
					MetaGame.screens.HideDialog("InProgress");
					cb(true);
				});
			}));
		});
	}

	/// <summary>
	/// cb receives the snapshot id, or null when the command fails.
	/// </summary>
	public void CreateSnapshot(PlayerProfile.CreateSnapshotCallback cb)
	{
		this.userData.Execute("debug snapshot user", (Json json) => { }, delegate(string error, Dictionary<string, ParseNode> recv, List<Dataset.DataChange> changes)
		{
			cb((error != null) ? null : (recv["snapshot"].value as string));
		});
	}

	/// <summary>
	/// cb receives true only when the command returned no error.
	/// </summary>
	public void RestoreSnapshot(string snapshotId, PlayerProfile.RestoreSnapshotCallback cb)
	{
		this.userData.Execute("debug restore user", delegate(Json json)
		{
			json.Name("snapshot").Value(snapshotId);
		}, delegate(string error, Dictionary<string, ParseNode> recv, List<Dataset.DataChange> changes)
		{
			cb(error == null);
		});
	}

	/// <summary>
	/// Each pair is sent as the string "id,value,0"; for example a value of 5 gives "&lt;def
	/// id&gt;,5,0". onComplete runs regardless of error.
	/// </summary>
	public void Reset(List<KeyValuePair<WrestlerDef, int>> wrestlers, Action onComplete = null)
	{
		this.userData.Execute("debug reset user", delegate(Json json)
		{
			json.Name("w").BeginArray();
			for (int i = 0; i < wrestlers.Count; i++)
			{
				json.Value(string.Format("{0},{1},{2}", wrestlers[i].Key.id, wrestlers[i].Value, 0));
			}
			json.EndArray();
		}, delegate(string error, Dictionary<string, ParseNode> recv, List<Dataset.DataChange> changes)
		{
			if (onComplete != null)
			{
				onComplete();
			}
		});
	}

	/// <summary>
	/// On success the new card's id is taken from the old value of the "lwid" change, and the last
	/// such change wins. AddLevels then adds level - 1 levels, so level 1 adds none. onComplete
	/// receives null when the command fails or no id is found.
	/// </summary>
	public void AddWrestler(WrestlerDef def, int level, Action<WrestlerCard> onComplete = null)
	{
		MetaGame.meta.userData.Execute("debug add wrestler", delegate(Json json)
		{
			json.Name("id").Value(def.id);
		}, delegate(string err, Dictionary<string, ParseNode> res, List<Dataset.DataChange> ch)
		{
			if (err != null)
			{
				Debug.LogErrorf("Failed to add wrestler: {0}", new object[]
				{
					err
				});
				if (onComplete != null)
				{
					onComplete(null);
				}
			}
			else
			{
				int num = -1;
				for (int i = 0; i < ch.Count; i++)
				{
					if (ch[i].key == "lwid")
					{
						num = Convert.ToInt32(ch[i].oldv);
					}
				}
				if (num == -1)
				{
					Debug.LogError("Didn't find added wrestler id");
					if (onComplete != null)
					{
						onComplete(null);
					}
				}
				else
				{
					this.AddLevels(this.FindWrestlerById(num), level - 1, onComplete);
				}
				Debug.Log("wrestler " + ((err != null) ? "NOT added" : "added"));
			}
		});
	}

	/// <summary>
	/// onComplete receives the card even when levelling reported an error.
	/// </summary>
	private void AddLevels(WrestlerCard card, int levels, Action<WrestlerCard> onComplete = null)
	{
		MetaGame.meta.userData.Execute("debug add wrestler levels", delegate(Json json)
		{
			json.Name("id").Value((long)card.id);
			json.Name("levels").Value((long)levels);
		}, delegate(string err, Dictionary<string, ParseNode> res, List<Dataset.DataChange> ch)
		{
			Debug.Log("wrestler " + ((err != null) ? "NOT levelled" : "levelled"));
			if (onComplete != null)
			{
				onComplete(card);
			}
		});
	}

	public bool HasBelt(int id)
	{
		return this.belts.Find((BeltDef def) => def.id == id) != null;
	}

	/// <summary>
	/// True when the third boss bout of the first match is unlocked, or either of the two tutorial
	/// gates is cleared.
	/// </summary>
	public bool MeetsRequirementForBoost()
	{
		return this.HasUnlockedBout(BoutType.Boss, 0, 2) || MetaGame.tutorial.IsGateCleared(TutorialGate.DailyRewards) || MetaGame.tutorial.IsGateCleared(TutorialGate.UseBoost1);
	}

	/// <summary>
	/// A bout counts as completed when its uniqueId is at or below that of the last recorded bout
	/// of its type for that match. Boss progress is a single value, restricted progress is searched
	/// by match id, and ladder progress is indexed directly by matchId.
	/// </summary>
	public bool IsBoutCompleted(BoutDef bout)
	{
		if (bout.type == BoutType.Boss)
		{
			return this.lastBossBout != null && this.lastBossBout.uniqueId >= bout.uniqueId;
		}
		if (bout.type == BoutType.Restricted)
		{
			BoutDef lastRestrictionMatch = this.GetLastRestrictionMatch(bout.matchId);
			return lastRestrictionMatch != null && lastRestrictionMatch.uniqueId >= bout.uniqueId;
		}
		if (bout.type == BoutType.Ladder)
		{
			return this.lastLadderBouts[bout.matchId] != null && this.lastLadderBouts[bout.matchId].uniqueId >= bout.uniqueId;
		}
		return false;
	}

	/// <summary>
	/// Only Boss bouts are supported. It asks MetaGame.player rather than this instance. Earlier
	/// matches are unlocked, and so are bouts in the same match up to the next unlocked one; for
	/// example, with the next unlocked bout at match 1 bout 3, (1,3) is true, (1,4) is false and
	/// (2,0) is false.
	/// </summary>
	public bool HasUnlockedBout(BoutType boutType, int matchId, int boutId)
	{
		if (boutType != BoutType.Boss)
		{
			Debug.LogWarning("This function (HasUnlockedBout) doesn't support " + boutType);
			return false;
		}
		if (MetaGame.player.IsBoutTypeCompleted(MetaGame.meta.matches[matchId], boutType))
		{
			return true;
		}
		BoutDef nextUnlockedBout = this.GetNextUnlockedBout(MetaGame.meta.matches[matchId], boutType);
		if (nextUnlockedBout == null)
		{
			return false;
		}
		if (matchId >= nextUnlockedBout.matchId)
		{
			if (matchId != nextUnlockedBout.matchId)
			{
				return false;
			}
			if (boutId > nextUnlockedBout.boutId)
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Stays on the last boss bout's match while it has another boss bout or there is no next
	/// match; otherwise moves to the next match.
	/// </summary>
	public MatchDef GetNextUnlockedMatch()
	{
		if (this.lastBossBout == null)
		{
			return MetaGame.meta.matches[0];
		}
		return (this.lastBossBout.nextOfType != null || this.lastBossBout.match.next == null) ? this.lastBossBout.match : this.lastBossBout.match.next;
	}

	public MatchDef GetLastUnlockedMatch()
	{
		return (this.lastBossBout != null) ? this.lastBossBout.match : MetaGame.meta.matches[0];
	}

	public BoutDef GetNextUnlockedBout(MatchDef match, BoutType boutType)
	{
		int num;
		int num2;
		return this.GetNextUnlockedBout(match, boutType, out num, out num2);
	}

	/// <summary>
	/// Returns the first restricted entry recorded for the match, or null.
	/// </summary>
	private BoutDef GetLastRestrictionMatch(int matchId)
	{
		for (int i = 0; i < this.lastRestrBouts.Length; i++)
		{
			if (this.lastRestrBouts[i] != null && this.lastRestrBouts[i].matchId == matchId)
			{
				return this.lastRestrBouts[i];
			}
		}
		return null;
	}

	/// <summary>
	/// unlockRestriction uses 1-based match and bout ids, hence the -1. The bout shows as locked
	/// unless at least one listed bout is completed.
	/// </summary>
	public bool ShowBoutAsLocked(BoutDef b)
	{
		if (b == null || b.unlockRestriction == null || b.unlockRestriction.Count == 0)
		{
			return false;
		}
		bool result = true;
		for (int i = 0; i < b.unlockRestriction.Count; i++)
		{
			UnlockedMatchBout unlockedMatchBout = b.unlockRestriction[i];
			MatchDef matchDef = MetaGame.meta.matches[unlockedMatchBout.matchId - 1];
			if (this.IsBoutCompleted(matchDef.bouts[unlockedMatchBout.boutId - 1]))
			{
				result = false;
			}
		}
		return result;
	}

	/// <summary>
	/// Returns false for the last bout of its type or when nothing is unlocked. Otherwise it
	/// compares positions; for example, current index 1 with the next unlocked at index 1 gives 2
	/// &gt; 1, which is locked. A next bout that is not in the list gives -1, which also counts as
	/// locked.
	/// </summary>
	public bool IsNextBoutLocked(BoutDef currentBout)
	{
		MatchDef match = MetaGame.meta.matches[currentBout.matchId];
		List<BoutDef> boutsForType = this.GetBoutsForType(match, currentBout.type, false);
		int num = boutsForType.IndexOf(currentBout);
		if (num == boutsForType.Count - 1)
		{
			return false;
		}
		BoutDef nextUnlockedBout = this.GetNextUnlockedBout(match, currentBout.type);
		if (nextUnlockedBout == null)
		{
			return false;
		}
		int num2 = boutsForType.IndexOf(nextUnlockedBout);
		return num + 1 > num2;
	}

	/// <summary>
	/// Both outputs start at 0. numCompleted is filled only when the last recorded bout is in this
	/// match.
	/// </summary>
	public BoutDef GetNextUnlockedBout(MatchDef match, BoutType boutType, out int numCompleted, out int numTotal)
	{
		numCompleted = (numTotal = 0);
		if (match == null)
		{
			return null;
		}
		BoutDef boutDef = this.lastBossBout;
		if (boutType == BoutType.Restricted)
		{
			boutDef = this.GetLastRestrictionMatch(match.matchId);
			// This loop overwrites the earlier lookup, so the last matching restricted entry is
			// the one used.
			for (int i = 0; i < this.lastRestrBouts.Length; i++)
			{
				if (this.lastRestrBouts[i] != null && this.lastRestrBouts[i].matchId == match.matchId)
				{
					boutDef = this.lastRestrBouts[i];
				}
			}
		}
		else if (boutType == BoutType.Ladder)
		{
			boutDef = this.lastLadderBouts[match.matchId];
		}
		if (boutType == BoutType.Boss || boutType == BoutType.Restricted || boutType == BoutType.Ladder)
		{
			// If nothing is recorded, or the last bout is in the previous match, the first bout of
			// the type is returned. A last bout in another match, or one with no next of its type,
			// gives null.
			numCompleted = ((boutDef != null && boutDef.matchId == match.matchId) ? match.GetIndex(boutDef, boutType) : 0);
			numTotal = match.GetCount(boutType);
			if (boutDef == null)
			{
				return match.GetFirstBout(boutType);
			}
			BoutDef boutDef2 = boutDef.nextOfType;
			if (boutDef.match == match.prev)
			{
				return match.GetFirstBout(boutType);
			}
			if (boutDef2 == null || boutDef.match != match)
			{
				return null;
			}
			return boutDef2;
		}
		else
		{
			List<BoutDef> list = new List<BoutDef>();
			for (int j = 0; j < match.bouts.Count; j++)
			{
				if (match.bouts[j].type == boutType)
				{
					list.Add(match.bouts[j]);
				}
			}
			if (list.Count == 0)
			{
				return null;
			}
			// Bouts of types other than Event are chosen at random on each call.
			if (boutType != BoutType.Event)
			{
				return list[UnityEngine.Random.Range(0, list.Count)];
			}
			// Event bouts rotate by time slot, computed as now divided by
			// changeEventMinutes*60*1000; for example, with 30 minutes that divisor is 1,800,000,
			// a now of 9,000,000 gives slot 5, and 3 bouts give index 2.
			if (this.lastEventCounter.Count > match.matchId)
			{
				int num2 = MetaGame.meta.changeEventMinutes * 60 * 1000;
				int num3 = (int)(TimeHelper.now / (long)num2);
				return list[num3 % list.Count];
			}
			return list[0];
		}
	}

	/// <summary>
	/// Returns the first Training bout with that difficulty, in match order, or null.
	/// </summary>
	public BoutDef GetBoutForDifficulty(MatchDef match, BoutDifficulty difficulty)
	{
		List<BoutDef> boutsForType = this.GetBoutsForType(match, BoutType.Training, false);
		for (int i = 0; i < boutsForType.Count; i++)
		{
			if (boutsForType[i].difficulty == difficulty)
			{
				return boutsForType[i];
			}
		}
		return null;
	}

	/// <summary>
	/// Keeps match order. With unlockedOnly, HasUnlockedBout returns false for any type except
	/// Boss, so the list is empty for those types.
	/// </summary>
	public List<BoutDef> GetBoutsForType(MatchDef match, BoutType boutType, bool unlockedOnly = false)
	{
		List<BoutDef> list = new List<BoutDef>();
		for (int i = 0; i < match.bouts.Count; i++)
		{
			if (match.bouts[i].type == boutType)
			{
				if (unlockedOnly)
				{
					if (this.HasUnlockedBout(boutType, match.matchId, match.bouts[i].boutId))
					{
						list.Add(match.bouts[i]);
					}
				}
				else
				{
					list.Add(match.bouts[i]);
				}
			}
		}
		return list;
	}

	public int GetBoutCountForType(MatchDef match, BoutType boutType)
	{
		List<BoutDef> boutsForType = this.GetBoutsForType(match, boutType, false);
		if (boutsForType != null)
		{
			return boutsForType.Count;
		}
		return 0;
	}

	/// <summary>
	/// Goes through HasUnlockedBout, so only Boss bouts can return a next bout.
	/// </summary>
	public BoutDef GetNextBout(BoutDef currentBout)
	{
		if (currentBout.nextOfType != null && this.HasUnlockedBout(currentBout.type, currentBout.matchId, currentBout.nextOfType.boutId))
		{
			return currentBout.nextOfType;
		}
		return null;
	}

	public BoutDef GetPreviousBout(BoutDef currentBout)
	{
		return currentBout.prevOfType;
	}

	/// <summary>
	/// The text is wrapped in a red rich-text color tag when the selected squad fails the
	/// restriction.
	/// </summary>
	public string GetDescriptionForRestriction(BoutDef def)
	{
		bool flag = this.IsMeetingRestriction(def);
		string text = def.GetRestrictionDescription();
		if (!flag)
		{
			text = string.Format("<color=#FF0000>{0}</color>", text);
		}
		return text;
	}

	public bool IsExcludedByRestriction(BoutDef boutDef, WrestlerCard wrestlerCard)
	{
		// An empty slot never excludes the squad.
		if (wrestlerCard == null)
		{
			return false;
		}
		switch (boutDef.restriction)
		{
			case BoutRestriction.Boys:
				return wrestlerCard.def.infoGender != "M";
			case BoutRestriction.Girls:
				return wrestlerCard.def.infoGender != "F";
			case BoutRestriction.Faces:
				return wrestlerCard.alignment != WrestlerAlignment.Face;
			case BoutRestriction.Heels:
				return wrestlerCard.alignment != WrestlerAlignment.Heel;
			case BoutRestriction.Tier:
				return !boutDef.IsMeetingRestrictionAmount(wrestlerCard.def.tier);
			case BoutRestriction.Age:
				return !boutDef.IsMeetingRestrictionAmount(wrestlerCard.def.infoAge);
			case BoutRestriction.Role:
				return !boutDef.IsMeetingRestriction(wrestlerCard.def.role);
			default:
				return false;
		}
	}

	/// <summary>
	/// Every slot of the selected team must pass; a bout with no restriction always passes.
	/// </summary>
	public bool IsMeetingRestriction(BoutDef def)
	{
		if (def.restriction == BoutRestriction.None)
		{
			return true;
		}
		TagTeamCard tagTeamCard = this.selectedTagTeam;
		foreach (WrestlerCard wrestlerCard in tagTeamCard.wrestlers)
		{
			if (this.IsExcludedByRestriction(def, wrestlerCard))
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// A type with no bouts in the match counts as completed.
	/// </summary>
	public bool IsBoutTypeCompleted(MatchDef match, BoutType boutType)
	{
		List<BoutDef> boutsForType = this.GetBoutsForType(match, boutType, false);
		foreach (BoutDef bout in boutsForType)
		{
			if (!this.IsBoutCompleted(bout))
			{
				return false;
			}
		}
		return true;
	}

	public bool HasWrestler(WrestlerDef def)
	{
		foreach (WrestlerCard wrestlerCard in this._wrestlers)
		{
			if (wrestlerCard.def == def)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// A null wrestler just clears the slot. If the chosen wrestler already sits elsewhere in the
	/// team, the two swap; for example, [A,B,C] with C placed at 0 becomes [C,B,A]. Every path ends
	/// with SaveSquad.
	/// </summary>
	public void ReplaceWrestlerInTagTeam(TagTeamCard tagTeam, int position, WrestlerCard selectedWrestler)
	{
		Debug.Logf(this, "({0}): ReplaceWrestlerInTagTeam tagTeam={1}, position={2}, selectedWrestler={3}", new object[]
		{
			this,
			tagTeam,
			position,
			selectedWrestler
		});
		if (selectedWrestler == null)
		{
			tagTeam.SetWrestler(position, selectedWrestler, false);
			this.SaveSquad();
			return;
		}
		WrestlerCard wrestlerCard = null;
		if (tagTeam.wrestlers[position] != null)
		{
			wrestlerCard = tagTeam.wrestlers[position];
			wrestlerCard.tagTeam = null;
		}
		int num = -1;
		for (int i = 0; i < tagTeam.wrestlers.Length; i++)
		{
			if (tagTeam.wrestlers[i] != null && tagTeam.wrestlers[i].id == selectedWrestler.id)
			{
				num = i;
				if (tagTeam.wrestlers[i].tagTeam != null)
				{
					tagTeam.SetWrestler(i, null, true);
				}
			}
		}
		tagTeam.SetWrestler(position, selectedWrestler, num != -1);
		if (num == -1)
		{
			this.SaveSquad();
			return;
		}
		if (num != -1 && wrestlerCard != null)
		{
			tagTeam.SetWrestler(num, wrestlerCard, true);
		}
		this.SaveSquad();
	}

	private void RemoveWrestler(WrestlerCard wrestler)
	{
		// The card is detached from its tag team before it leaves the list, so no slot keeps a
		// removed card.
		if (wrestler.tagTeam != null)
		{
			wrestler.tagTeam.RemoveWrestler(wrestler);
		}
		this._wrestlers.Remove(wrestler);
	}

	/// <summary>
	/// Returns the first card whose def id matches, or null.
	/// </summary>
	public WrestlerCard FindWrestlerByDef(string defId)
	{
		for (int i = 0; i < this._wrestlers.Count; i++)
		{
			if (this._wrestlers[i].def.id == defId)
			{
				return this._wrestlers[i];
			}
		}
		return null;
	}

	public WrestlerCard FindWrestlerById(int id)
	{
		for (int i = 0; i < this._wrestlers.Count; i++)
		{
			if (this._wrestlers[i].id == id)
			{
				return this._wrestlers[i];
			}
		}
		return null;
	}

	public TagTeamCard FindTagTeamById(int id)
	{
		for (int i = 0; i < this.tagTeams.Count; i++)
		{
			if (this.tagTeams[i].id == id)
			{
				return this.tagTeams[i];
			}
		}
		return null;
	}

	/// <summary>
	/// Looks for another card, with a different id, that has the same def id.
	/// </summary>
	public WrestlerCard FindDuplicate(WrestlerCard wrestler)
	{
		foreach (WrestlerCard wrestlerCard in this.wrestlers)
		{
			if (wrestlerCard.id != wrestler.id && wrestlerCard.def.id == wrestler.def.id)
			{
				return wrestlerCard;
			}
		}
		return null;
	}

	/// <summary>
	/// cost is always 0 here. Tier 5 and above cannot be promoted. Otherwise the card is rebuilt
	/// from the same character's definition one tier higher, so tier 2 looks up tier 3.
	/// </summary>
	public WrestlerCard GetPromotedWrestlerCardAndCost(WrestlerCard wrestler, out int cost)
	{
		cost = 0;
		if (wrestler.def.tier >= 5)
		{
			return null;
		}
		WrestlerDef wrestlerDef = WrestlerDef.FindByCharacter(wrestler.def.character, wrestler.def.tier + 1);
		if (wrestlerDef == null)
		{
			return null;
		}
		WrestlerCard result = new WrestlerCard(wrestler, wrestlerDef);
		return result;
	}

	/// <summary>
	/// Premium amounts are checked against gold, others against cash.
	/// </summary>
	public bool HasSufficientCurrency(int amount, bool premium)
	{
		if (premium)
		{
			return this.gold >= amount;
		}
		return this.cash >= amount;
	}

	/// <summary>
	/// Returns the first level above the current one tagged "wrestlerslot", or 0 if none up to
	/// MaxLevel.
	/// </summary>
	public int GetNextWrestlerUnlockLevel()
	{
		for (int i = this.level + 1; i <= MetaGame.meta.levelsPlayer.MaxLevel; i++)
		{
			if (MetaGame.meta.levelsPlayer.IsLevelTagged(i, "wrestlerslot"))
			{
				return i;
			}
		}
		return 0;
	}

	/// <summary>
	/// Compares by reference across every tag team's slots.
	/// </summary>
	public bool IsInTagTEam(WrestlerCard w)
	{
		foreach (TagTeamCard tagTeamCard in this.tagTeams)
		{
			for (int i = 0; i < tagTeamCard.wrestlers.Length; i++)
			{
				if (w == tagTeamCard.wrestlers[i])
				{
					return true;
				}
			}
		}
		return false;
	}

	public int GetTotalPower()
	{
		int num = 0;
		for (int i = 0; i < this._wrestlers.Count; i++)
		{
			num += this._wrestlers[i].power;
		}
		return num;
	}

	public int GetTotalConsumables()
	{
		int num = 0;
		// Sums over MetaGame.player's inventory rather than this instance's.
		foreach (KeyValuePair<string, int> keyValuePair in MetaGame.player.consumablesInventory)
		{
			num += keyValuePair.Value;
		}
		return num;
	}

	public bool HasReachedMinimumWrestlerAmount()
	{
		// True when three or fewer wrestlers are owned.
		return this.wrestlersCount <= 3;
	}

	/// <summary>
	/// Sorts a copy by power in descending order and sums the top three; for example, powers 10,
	/// 40, 25 and 30 give 95. Fewer than three cards always gives false.
	/// </summary>
	public bool HasEnoughPower(int requiredPower)
	{
		bool result = false;
		if (this._wrestlers.Count >= 3)
		{
			List<WrestlerCard> list = new List<WrestlerCard>(this._wrestlers);
			list.Sort((WrestlerCard x, WrestlerCard y) => y.power.CompareTo(x.power));
			result = (list[0].power + list[1].power + list[2].power >= requiredPower);
		}
		return result;
	}
}
