/*
 * Acts as the persistent hub of the game's meta layer: one MonoBehaviour whose Start coroutine
 * waits for tuning data, loads every CSV-backed definition table and tuning constant, then waits
 * for the user profile and house-ad data before setting ready and firing onReady. Player actions
 * such as starting and finishing bouts, promotion, selling, gacha pulls, purchases and daily
 * rewards go to the server as named commands through userData.Execute. Connection-error dialogs
 * are allowed while each request is pending, and a callback reports the outcome. Shared static
 * state (player, screens, round, the gacha result lists) links calls that must run in order:
 * StartBout creates round, OnBoutFinished fills in its earnings, and ReopenMetaGame reads its
 * result.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Security.Cryptography;
using Brameren;



public class MetaGame : MonoBehaviour
{
    /// <summary>
    /// Generic completion callback for server commands; most methods below pass true when the
    /// command came back with a null error.
    /// </summary>
    public delegate void MetaCallback(bool success);
    /// <summary>
    /// Used by PromoteWrestler, which passes the card found by the id the server returns, or null
    /// when the call failed or no owned card has that id.
    /// </summary>
    public delegate void PromoCallback(bool success, WrestlerCard promotedWrestler);
    /// <summary>
    /// Reward callbacks receive the reward name and amount read from the server response, or an
    /// empty string and 0 when the call failed.
    /// </summary>
    public delegate void RewardCallback(bool success, string reward, int amount);
    public delegate void WrestlerCallback(bool success, List<WrestlerCard> list);

    /// <summary>
    /// One entry in the reveal queue built from a gacha pull. isNew marks a card to be shown once
    /// as newly gained. dupeNumber starts at -1, meaning no duplicate reveal is pending, and counts
    /// up from 0 for each duplicate of the same card folded into this entry by AddGachaWrestler.
    /// </summary>
    public class GachaWrestlerCard
    {
        public WrestlerCard wrestler;
        public bool isNew;
        public int dupeNumber = -1;

    }
	
    /// <summary>
    /// State of one bout attempt, created by StartBout before the server is asked and completed by
    /// OnBoutFinished once the "round end" command answers. The earned* fields are differences
    /// between player values captured before that command and the values afterwards, so they are
    /// only meaningful after its callback has run.
    /// </summary>
    public class Round
    {
        /// <summary>
        /// Possible outcomes; the win and lose properties below fold the two PvP values into the
        /// ordinary win and lose cases.
        /// </summary>
        public enum ResultType
        {
            InProgress = 0,
			AwaitContinue,
			Win,
            Lose,
            Quit,
			PvPRemotePlayerWin,
			PvPLocalPlayerWin
        }

        /// <summary>
        /// Per-wrestler result supplied by the arena. consumable is settable so OnBoutFinished can
        /// copy the boost a wrestler carried into the result before clearing it from the card.
        /// </summary>
        public interface IWrestlerResult
        {
            WrestlerCard card { get; }
            int fans { get; }
            ConsumableDef consumable { get; set; }
        }

        public ResultType result = ResultType.InProgress;

        public float timeStart;
        public float timeFinish;
        
        public bool playedBoutBefore;

        public TagTeamCard tagTeam;
		public List<WrestlerCard> startTeam;
        public List<ConsumableDef> startBoosts;
        public BoutDef bout;

        public MatchDef match;
        public int roundNumber;
        /// <summary>
        /// Filled by OnBoutFinished with one entry per tag-team slot in slot order; empty slots get
        /// 0, so index i matches tagTeam.wrestlers[i].
        /// </summary>
        public List<int> earnedWrestlerXp;
        public int earnedPlayerLevels;
        public int earnedPlayerXp;
        public int earnedTagTeamLevels;
        public int earnedTagTeamXp;
        public int earnedTagTeamSlots;
        public int earnedWrestlerSlots;
        public BeltDef earnedBelt;
        public int earnedGold;
        public int earnedCash;

        public List<WrestlerCard> capturedWrestlers;
        public List<WrestlerCard> knockedOutWrestlers;
        public IEnumerable<IWrestlerResult> wrestlerResults;
        public WrestlerCard mvp;
		public int playerFlings;
		public int aiFlings;
        public int continues;
        public int remainingEnemies;
        /// <summary>
        /// timeStart and timeFinish start equal, so timePlayed reads 0 until OnBoutFinished stamps
        /// timeFinish. playedBoutBefore snapshots bout.played before the server can mark the bout
        /// as played.
        /// </summary>
        public Round(BoutDef bout, TagTeamCard tagTeam)
        {
            result = ResultType.InProgress;
            this.bout = bout;
            this.match = bout.match;
            this.tagTeam = tagTeam;

            this.timeStart = this.timeFinish = Time.time;

            this.playedBoutBefore = bout.played;

            this.capturedWrestlers = new List<WrestlerCard>();
            this.knockedOutWrestlers = new List<WrestlerCard>();
            this.earnedWrestlerXp = new List<int>();

			// Each occupied slot becomes a new WrestlerCard built from the team's card, and each
			// empty slot becomes null in both lists. Index i of startTeam and startBoosts
			// therefore always matches slot i of tagTeam.wrestlers, including a team of three with
			// a gap in the middle.
			startTeam = new List<WrestlerCard>();
            startBoosts = new List<ConsumableDef>();
			for (int i = 0; i < tagTeam.wrestlers.Length; i++) {
				if (tagTeam.wrestlers[i] != null) {
					WrestlerCard w = new WrestlerCard(tagTeam.wrestlers[i]);
					startTeam.Add(w);
                    startBoosts.Add(tagTeam.wrestlers[i].consumable);
				} else {
					startTeam.Add(null);
                    startBoosts.Add(null);
				}
			}
        }

        public bool quit
        {
            get { return this.result == ResultType.Quit; }
        }
        /// <summary>
        /// A remote player's PvP win counts as a loss here. Quit is counted as neither a win nor a
        /// loss, so callers must check quit separately.
        /// </summary>
        public bool lose
        {
            get { return this.result == ResultType.Lose || this.result == ResultType.PvPRemotePlayerWin; }
        }

        public bool win
        {
            get { return this.result == ResultType.Win || this.result == ResultType.PvPLocalPlayerWin; }
        }

        /// <summary>
        /// AwaitContinue still counts as in progress, so a round waiting on a continue decision is
        /// not yet finished.
        /// </summary>
        public bool inProgress
        {
            get { return this.result == ResultType.InProgress || this.result == ResultType.AwaitContinue; }
        }

        /// <summary>
        /// Seconds of Time.time between construction and OnBoutFinished; for example, a start at
        /// 12.5 and a finish at 140.0 gives 127.5.
        /// </summary>
        public float timePlayed {
            get { return timeFinish - timeStart; }

        }
    }

    /// <summary>
    /// Base for every row type loaded through LoadDefs. Instances are made with
    /// Activator.CreateInstance&lt;T&gt;, so a subclass needs a public parameterless constructor,
    /// and Load must read its fields from the reader's current line.
    /// </summary>
    public abstract class MetaDef
    {
        /// <summary>
        /// Gives definition classes access to the same lazily created singleton as MetaGame.meta.
        /// </summary>
        static public MetaGame meta {
            get { return MetaGame.meta; }
        }

        public abstract void Load(CSVReader csv);
    }

	/// <summary>
	/// Assigned only in Start, so meta can still return null after Create has been called and
	/// before Start has run.
	/// </summary>
	private static MetaGame _instance = null;
    /// <summary>
    /// The daily reward values are read from the "dailyreward" table in LoadDefs.
    /// dailyRewardTimeout is compared with TimeHelper.now minus the player's last reward time in
    /// OnApplicationFocus.
    /// </summary>
    public string dailyRewardCurrency {get;private set;}

    public int dailyRewardCost {get;private set;}

    public string dailyRewardResetCurrency {get;private set;}

    public int dailyRewardResetCost {get;private set;}

    public long dailyRewardTimeout {get;private set;}
	
	/// <summary>
	/// Returns true when any store item's key equals the consumable's id, using a linear scan;
	/// storeItems must already have been loaded by LoadDefs.
	/// </summary>
	public bool CanSellConsumable(ConsumableDef def)
	{
		for(int i=0;i< storeItems.Count;i++)
		{
			if(storeItems[i].key == def.id)
				return true;
		}
		return false;
	}

    /// <summary>
    /// Keyed by the numeric section id and kept current by OnHouseAdsSectionChange as the house-ads
    /// dataset reports additions, updates and removals.
    /// </summary>
    internal Dictionary<int, HouseAdDef> houseAds = new Dictionary<int, HouseAdDef>();
    
    // defs
    internal SortedDictionary<string, WrestlerDef> wrestlers;
    /// <summary>
    /// Each sorted dictionary here is keyed by a CSV column chosen in LoadDefs, for example roles
    /// by "role", pickup rates by "pickuprateid" and belts by a numeric "id"; a repeated key keeps
    /// the last row read.
    /// </summary>
    internal SortedDictionary<string, RoleDef> roles;
	internal SortedDictionary<string, AbilityDef> abilities;
    /// <summary>
    /// abilitiesList keeps file order and each ability's index equals its position in it, while
    /// abilities maps ids to the same objects.
    /// </summary>
    internal List<AbilityDef> abilitiesList;
    internal List<MatchDef> matches;
    internal List<BoutDef> bouts;
    internal List<RoundDef> rounds;
    public List<TierDef> tiers;
    public List<GachaPackDef> gachaPacks;
    public List<PromotionPackDef> promotionPacks;
    public List<LocationsDef> locations;
    public List<CreditsDef> credits;
    internal SortedDictionary<string, PickupRateDef> pickupRates;
    internal LevelingCurves levelsDefaultWrestler;
    internal LevelingCurves levelsFastWrestler;
    internal LevelingCurves levelsPlayer;
    internal LevelingCurves levelsTagTeam;
    internal SortedDictionary<int, BeltDef> belts;
    public List<StoreItemDef> storeItems;
    public SortedDictionary<string, ConsumableDef> consumables;

    // tuning constants
    internal float fusionXPRatio;
    /// <summary>
    /// Every tuning value is parsed in LoadDefs from the constants table by exact row name. Start
    /// sets the invariant culture first, so a value such as 1.5 parses the same on every device
    /// locale.
    /// </summary>
    internal float aoeRadius;
	internal float aerialRadius;
    internal float damageAoEMultiplier;
    internal float damageAiMultiplier;
    internal float damageBossMultiplier;
    internal float hpAiMultiplier;
    internal float hpBossMultiplier;
    internal float constitutionMultiplier;
    internal float constitutionAiMultiplier;
    internal float constitutionAiCountdownMultiplier;
    internal float chargeAiMultiplier;
    internal float oppositeAlignmentMultiplier;
    internal float roundHealthRecovery;
    internal float weaknessMultiplier;
    internal float teamMatchedModifier;
    internal int playerMaxWrestlers;
    internal int playerGold;
    internal int playerCash;
    /// <summary>
    /// Parallel lists built from the "player wrestler N" rows; index i of ids, levels and fans
    /// together describes one wrestler.
    /// </summary>
    internal List<string> playerWrestlersIds;
    internal List<int> playerWrestlersLevels;
    internal List<int> playerWrestlersFans;
    /// <summary>
    /// Each entry holds exactly three ids, because LoadDefs discards any '+'-joined group of a
    /// different size.
    /// </summary>
    internal List<string[]> playerTagTeams;
    internal float atkIncreasePerPoint;
    internal float hpIncreasePerPoint;
    internal float spdIncreasePerPoint;
    internal float atkMaxEver;
    internal float hpMaxEver;
    internal float spdMaxEver;
    internal float conMaxEver;
    internal float pointsPerStatPerLevel;
    internal float xpConsolationRatio;
    internal float cashConsolationRatio;
    internal int levelsPerDuplicate;
    /// <summary>
    /// LoadDefs expects one fewer threshold than drop rates, for example 2 thresholds for 3 drop
    /// rates, but it only logs an error when the counts differ.
    /// </summary>
    internal List<int> healthPickupThresholds;
    internal List<int> healthPickupDropRates;
    internal List<int> healthPickupStrengths;
    internal List<int> healthPickupTeammateStrengths;
    internal List<int> promoteFansThresholds;
    internal List<int> powerBasePerTier;
    internal string knockoutRecoverCurrency;
    internal int knockoutRecoverCost;
    internal float knockoutRecoverCostIncrease;
    internal int knockoutRecoverCostMax;
    internal int changeEventMinutes;
    internal string FacebookRewardWrestlerID;
    internal string comebackCurrency;
    internal int comebackCost;
    internal List<int> fansPerKnockout;
    internal int mvpFans;
    internal SurveyDef surveyDef;


    /// <summary>
    /// Set true only at the very end of Start, after definitions, profile and house ads have all
    /// arrived.
    /// </summary>
    static bool _ready = false;
    public static PlayerProfile player;
    public static ScreenManager screens;
    public static MetaAnalytics analytics;
    public static IAP store;
    public static MetaTutorial tutorial;
    public ServerMessenger messenger;
    public Dataset userData;
    public Dataset tuningData;
    public Dataset houseAdsData;
    public IAP iap;
    public FacebookHelper facebook;
    /// <summary>
    /// The bout in play, shared by StartBout, OnBoutFinished and ReopenMetaGame; it is replaced on
    /// every StartBout.
    /// </summary>
    public static Round round;
	public static Arena.Mode minigameMode;
	public static string pvpWithUserId;
    public static List<WrestlerCard> gachaWrestlers;
    /// <summary>
    /// Reveal queue filled by GetGacha through AddGachaWrestler and consumed one entry at a time by
    /// GetNextGachaWrestler and GetNewlyAddedWrestler.
    /// </summary>
    public static List<GachaWrestlerCard> gachaWrestlers2;
    public static List<WrestlerCard> gachaDuplicate;
    public static GachaPackDef gachaPack;
    public static List<WrestlerCard> infoCardWrestlers;
    public static WrestlerCard inspectingWrestler;
    /// <summary>
    /// Invoked once, at the end of Start, after ready becomes true.
    /// </summary>
    public static System.Action onReady;

    /// <summary>
    /// Loaded from the "knockout time per tier" constant.
    /// </summary>
    internal float knockoutTimePerTier {get;private set;}

    // helpers
    internal float maxRangeEver { get { return spdMaxEver * conMaxEver * WrestlerCard.rangeMultiplier; } }

    /// <summary>
    /// Lazy accessor: when no instance is registered it asks Create to set things up, but it still
    /// returns null until this component's Start has assigned _instance.
    /// </summary>
    public static MetaGame meta
    {
        get
        {
            if (_instance == null) {
                Create();
            }
            return _instance; 
        }
    }

    /// <summary>
    /// True only after Start has both registered the instance and finished all its waiting and
    /// loading.
    /// </summary>
    public static bool ready {
        get { return meta != null && _ready; }
    }

    public static AssetsHolder _pucks;

    /// <summary>
    /// Unity objects compare as false when null or destroyed, so the getter searches the scene for
    /// a "Pucks" object again whenever the cached holder is gone, and stays null if none exists.
    /// </summary>
    public static AssetsHolder pucks
    {
        get { if (!_pucks) { MakePucks(); } return _pucks; }
        set { _pucks = value; }
    }

   
    /// <summary>
    /// Guards Create so ScreenManager.Create runs at most once per process; Awake also sets it, so
    /// a component placed in a scene blocks a second creation.
    /// </summary>
    static bool creating = false;

    /// <summary>
    /// Sets the invariant culture on the calling thread before anything else, then triggers the
    /// one-time screen manager creation.
    /// </summary>
    public static void Create()
    {
        // ensure that we use the invariant culture from the start
        System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;

        if (!creating)
        {
            creating = true;
            ScreenManager.Create();
            Debug.Log("MetaGame: create");
        }
    }

    /// <summary>
    /// Runs before Start, so player is available to other components as soon as the object exists.
    /// </summary>
    void Awake()
    {
        creating = true;
        player = GetComponent<PlayerProfile>();
    }

    /// <summary>
    /// Startup coroutine. It waits for optional expansion data on Android, pins the culture, keeps
    /// the object across scene loads, hooks messenger and Facebook events, then waits in three
    /// stages: tuning config, then user profile, then house-ads config. Definitions load between
    /// the first and second waits because the store registration right after them needs storeItems.
    /// </summary>
    IEnumerator Start()
    {
        // When expansion data is in use and a path exists but the download is incomplete, the
        // coroutine polls every frame until it completes and then waits one extra second before
        // continuing.
        if (BuildVersion.useObb && DeviceHelper.RunningOnAndroid()) {
            string obbPath = DeviceHelper.GetObbPath();
            if (obbPath != null && !DeviceHelper.IsObbDownloaded()) {
                Debug.Logf("MetaGame: waiting for obb file to get downloaded...");
                while (!DeviceHelper.IsObbDownloaded()) {
                    yield return null;
                }
                yield return new WaitForSeconds(1);
                Debug.Logf("MetaGame: loading obb from {0}", obbPath);
            }
        }
        // ensure that we use the invariant culture 
        System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
    
        Debug.Log("MetaGame: Start (c16274)");
    
        // stops us being destroyed, and also loading scenes will restore DDOL things
        DontDestroyOnLoad(this.gameObject);
        // The user dataset lives on its own object, so it must also be marked to survive scene
        // loads or it would be destroyed on the next load.
        DontDestroyOnLoad(userData.gameObject);

        // without a main scene, we create this as needed
        if (screens == null) {
            ScreenManager.Create();
        }
    
        // Registering here, rather than in Create, is what makes meta return this component from
        // now on.
        _instance = this;

        // subsystems
        analytics = GetComponent<MetaAnalytics>();
        tutorial = GetComponent<MetaTutorial>();

        // Messenger events route connection, maintenance and forced-upgrade notices to dialogs;
        // ShowConnectionError only shows anything while a request has allowed connection errors.
        messenger.onDisconnect += ShowConnectionError;
        messenger.onMaintenance += ShowMaintenanceDialog;
        messenger.onUpgradeClient += ShowForceUpgradeDialog;

        Debug.Logf("MetaGame: waiting for tuning data");
    
        // Polls each frame until the "config" section exists; yielding a plain value waits one
        // frame in a Unity coroutine.
        while (tuningData.GetSection("config") == null) {
            yield return false;
        }

        // Any missing constant name or malformed number inside LoadDefs throws, ending this
        // coroutine before ready is set.
        this.LoadDefs();      
        
        facebook.onLogin += OnFbLogin;
        facebook.onFirstLogin += OnFirstFBLogin;
        facebook.onPreviousAccount += OnPrevFbAccount;
        
        // The static store alias lets static code reach the same IAP component that this instance
        // holds.
        store = iap;

		List<IAP.SKU> skus = new List<IAP.SKU>();
        foreach (StoreItemDef item in this.storeItems)
        {
			// Only items whose sku starts with one of these two prefixes are registered with the
			// IAP store; each is passed with its suffix, amount, cost as text, name and
			// description.
			if (item.sku.StartsWith("se.brameren.tmh.gold") || item.sku.StartsWith("se.brameren.tmh.promopacks")) {
                skus.Add(new IAP.SKU(item.sku, item.suffix, item.amount, item.cost.ToString(), item.name, item.description));
            }
        }

        store.Init(skus);

        // Looks up the shared asset holder now that the scene is set up; the pucks getter repeats
        // this lazily if it is still missing.
        MakePucks();

        Debug.Logf("MetaGame: waiting for user profile");
        while (userData.GetSection("profile") == null) {
            yield return false;
        }

        Debug.Logf("MetaGame: waiting for house ads");
        while (houseAdsData.GetSection("config") == null) {
            yield return false;
        }
        // Subscribing only after the config section exists means later house-ad changes arrive
        // through OnHouseAdsSectionChange.
        houseAdsData.Subscribe(OnHouseAdsSectionChange);

        Debug.Logf("MetaGame: ready!" + houseAds.Count.ToString());

        _ready = true;
        
        // Saved game settings are applied only once the profile is loaded, since they come from
        // the player profile.
        if (player.gameSettings != null) {
            player.gameSettings.Apply();
        }

        if (onReady != null)
            onReady();

    }
    
    void OnEnable() {
    }

    /// <summary>
    /// Keeps houseAds in step with the dataset. Only sections of type "had" whose id parses to a
    /// nonzero integer are handled; a failed parse leaves id at 0, so it is rejected by the same
    /// check.
    /// </summary>
    void OnHouseAdsSectionChange(SectionChange change, DataSection ds)
    {
        int id = 0;

        if (ds == null)
            return;

        if (ds.type != "had")
            return;

        if (!int.TryParse(ds.id, out id) || id == 0)
            return;

        // a house add has been added, updated or removed

        if (change == SectionChange.Deleted)
        {
            if (houseAds.ContainsKey(id))
            {
                Debug.Logf("MetaGame: house ad removed id={0}", id);
                houseAds.Remove(id);
            }
            return;
        }
        
        // if added or updated...
        if (change == SectionChange.Modified)
        {
            // Both new and updated ads arrive as Modified, and assigning by key replaces any
            // earlier def for the same id. Any other change kind leaves houseAds untouched.
            HouseAdDef def = new HouseAdDef(id, ds);
            houseAds[id] = def;
            Debug.Logf("MetaGame: new house ad id={0}, image={1}, active={2}", id, def.imageUrl, def.active);
        }
    }

    /// <summary>
    /// Schedules a single "wrestlers recovered" notification for when the last knocked-out wrestler
    /// recovers. Recovery time left is the def's knockout time minus the seconds since the
    /// knockout; for example 600 - 120 = 480 seconds. Only the largest such value is used.
    /// </summary>
    public void SetLocalNotifications()
    {
        if (player != null) {
            // find wrestler who will recover last
            int latestSeconds = 0;
            foreach (WrestlerCard w in player.wrestlers) {
                if (!w.knockedOut) {
                    continue;   
                }
                float recoverIn = w.def.knockOutTime - TimeHelper.secondsSince(w.knockOutTime);
                if (recoverIn > latestSeconds) {
                    latestSeconds = (int)recoverIn;
                }
            }

            // schedule a local message if any wrestler is recovering
            if (latestSeconds > 30) {
                // Recoveries due within 30 seconds or less schedule nothing.
                DeviceHelper.SetLocalNotification(latestSeconds, TextDef.Get("notifications", "wrestlersrecoveredtitle"), TextDef.Get("notifications", "wrestlersrecoveredtext"));
            }
        }
    }

    /// <summary>
    /// Going to the background schedules the recovery notification, and OnApplicationFocus cancels
    /// all notifications again when focus returns.
    /// </summary>
    void OnApplicationPause(bool pause) {
        if (pause) {
            SetLocalNotifications();
        }
    }

    /// <summary>
    /// On losing focus after startup, the daily reward is refreshed once the timeout has passed
    /// since the last reward, for example when now minus last is 86400 and the timeout is 86400;
    /// the result is ignored.
    /// </summary>
    void OnApplicationFocus(bool focus) {
        if (focus) {
            DeviceHelper.CancelAllLocalNotifications();
        }
        if (!focus && ready) {
            long lastRewardTime = player.lastEarnedDailyRewardTime;
            if ((TimeHelper.now - lastRewardTime) >= meta.dailyRewardTimeout) {
                MetaGame.meta.UpdateDailyReward(delegate (bool ok) {
                });
            }
        }
    }

    void OnDisable()
    {
    }
    
    /// <summary>
    /// Caches the AssetsHolder on the scene object named "Pucks"; leaves the cache unchanged when
    /// no such object exists.
    /// </summary>
    static void MakePucks()
    {
        var pucks = GameObject.Find("Pucks");
        if (pucks) {
            _pucks = pucks.GetComponent<AssetsHolder>();
        }
    }

    /// <summary>
    /// Keeps only ASCII letters and digits of the device identifier, in their order; for example
    /// "AB-12_c" becomes "AB12c".
    /// </summary>
    public static string GetDeviceName()
    {
        string uid = SystemInfo.deviceUniqueIdentifier;
        StringBuilder ret = new StringBuilder();
        for (int i = 0, imax = uid.Length; i < imax; i++) {
            if (
                (uid[i] >= 'A' && uid[i] <= 'Z') ||
                (uid[i] >= 'a' && uid[i] <= 'z') ||
                (uid[i] >= '0' && uid[i] <= '9')
            )
            {
                ret.Append(uid[i]);
            }
        }
        return ret.ToString();
    }

    public static string GetDeviceId()
    {
        return SystemInfo.deviceUniqueIdentifier;
    }

    /// <summary>
    /// Every table is read through a CsvTuner built from tuningData and the table name, so all
    /// LoadDefs overloads share one source of CSV rows.
    /// </summary>
    public CSVReader LoadCsvFromFile(string csvFile)
    {
        return CSVReader.LoadFromFile(csvFile, new CsvTuner(tuningData, csvFile));
    }

    /// <summary>
    /// Builds a list with one definition per CSV line. A line whose Load throws is logged with its
    /// 1-based line count and skipped, so the list can be shorter than the file without the caller
    /// being told.
    /// </summary>
    public static void LoadDefs<T>(string csvFile, out List<T> list)
        where T : MetaDef
    {
        list = new List<T>();

        CSVReader reader = meta.LoadCsvFromFile(csvFile);

        int count = 0;
        while (reader.NextLine())
        {
            count++;
            try
            {
                T item = System.Activator.CreateInstance<T>();            
                item.Load(reader);
                list.Add(item);
            }
            catch (System.Exception e)
            {
                Debug.LogErrorf("Caught exception on line {0} of {1}: {2}", count, csvFile, e);
            }
        }
    }

    /// <summary>
    /// Like the list overload but keyed by the integer in the named column. Load runs before the
    /// key is parsed, so a row with a missing or non-numeric key throws, is logged and is dropped;
    /// a repeated key overwrites the earlier row.
    /// </summary>
    void LoadDefs<T>(string csvFile, string key, out SortedDictionary<int, T> dict)
        where T : MetaDef
    {
        dict = new SortedDictionary<int, T>();

        CSVReader reader = this.LoadCsvFromFile(csvFile);

        int count = 0;
        while (reader.NextLine())
        {
            count++;
            try
            {
                T item = System.Activator.CreateInstance<T>();            
                item.Load(reader);
                dict[int.Parse(reader.Get(key, string.Empty))] = item;
            }
            catch (System.Exception e)
            {
                Debug.LogErrorf("Caught exception on line {0} of {1}: {2}", count, csvFile, e);
            }
        }
    }

    /// <summary>
    /// String-keyed variant; a missing key column yields an empty-string key, and a repeated key
    /// keeps the last row.
    /// </summary>
    void LoadDefs<T>(string csvFile, string key, out SortedDictionary<string, T> dict)
        where T : MetaDef
    {
        dict = new SortedDictionary<string, T>();

        CSVReader reader = this.LoadCsvFromFile(csvFile);

        int count = 0;
        while (reader.NextLine())
        {
            count++;
            try
            {
                T item = System.Activator.CreateInstance<T>();            
                item.Load(reader);
                dict[reader.Get(key, string.Empty)] = item;
            }
            catch (System.Exception e)
            {
                Debug.LogErrorf("Caught exception on line {0} of {1}: {2}", count, csvFile, e);
            }
        }
    }

    /// <summary>
    /// Loads all tuning constants and definition tables. Constants come first because later steps
    /// read them, abilities are indexed before wrestlers, and texts load before wrestler
    /// definitions.
    /// </summary>
    void LoadDefs()
    {
        SortedDictionary<string, ConstantDef> constants;
        
        // Constants are keyed by their "name" column; every lookup below by an absent name throws
        // KeyNotFoundException.
        LoadDefs<ConstantDef>("constants", "name", out constants);

        this.fusionXPRatio = float.Parse(constants["fusion xp ratio"].val);
        this.aoeRadius = float.Parse(constants["aoe radius"].val);
        this.aerialRadius = float.Parse(constants["aerial radius"].val);
        this.damageAoEMultiplier = float.Parse(constants["damage aoe multiplier"].val);
        this.damageAiMultiplier = float.Parse(constants["damage ai multiplier"].val);
        this.damageBossMultiplier = float.Parse(constants["damage boss multiplier"].val);
        this.hpAiMultiplier = float.Parse(constants["hp ai multiplier"].val);
        this.hpBossMultiplier = float.Parse(constants["hp boss multiplier"].val);
        this.constitutionMultiplier = float.Parse(constants["constitution multiplier"].val);
        this.constitutionAiMultiplier = float.Parse(constants["constitution ai multiplier"].val);
        this.constitutionAiCountdownMultiplier = float.Parse(constants["constitution ai countdown multiplier"].val);
        this.chargeAiMultiplier = float.Parse(constants["charge ai multiplier"].val);
        this.oppositeAlignmentMultiplier = float.Parse(constants["opposite alignment multiplier"].val);
        this.roundHealthRecovery = float.Parse(constants["round health recovery"].val);
        this.weaknessMultiplier = float.Parse(constants["weakness multiplier"].val);
        this.teamMatchedModifier = float.Parse(constants["team matched modifier"].val);
        this.playerMaxWrestlers = int.Parse(constants["player max wrestlers"].val);
        this.playerGold = int.Parse(constants["player gold"].val);
        this.playerCash = int.Parse(constants["player cash"].val);
        this.atkIncreasePerPoint = float.Parse(constants["atk increase per point"].val);
        this.hpIncreasePerPoint = float.Parse(constants["hp increase per point"].val);
        this.spdIncreasePerPoint = float.Parse(constants["spd increase per point"].val);
        this.atkMaxEver = float.Parse(constants["atk max ever"].val);
        this.spdMaxEver = float.Parse(constants["spd max ever"].val);
        this.hpMaxEver = float.Parse(constants["hp max ever"].val);
        this.conMaxEver = float.Parse(constants["con max ever"].val);
        this.pointsPerStatPerLevel = float.Parse(constants["points per stat per level"].val);
        this.xpConsolationRatio = float.Parse(constants["xp consolation prize ratio"].val);
        this.cashConsolationRatio = float.Parse(constants["cash consolation prize ratio"].val);
        this.levelsPerDuplicate = int.Parse(constants["levels per duplicate"].val);
        this.knockoutTimePerTier = float.Parse(constants["knockout time per tier"].val);
        
        this.playerWrestlersIds = new List<string>();
        this.playerWrestlersLevels = new List<int>();
        this.playerWrestlersFans = new List<int>();

        this.playerTagTeams = new List<string[]>();

        string[] parts;
        // Reads "player wrestler 1", "player wrestler 2" and so on until a row is missing or
        // empty, so numbering must be contiguous from 1; a gap ends the list early.
        int i = 1;
        while (true)
        {
            ConstantDef def;

            if (!constants.TryGetValue("player wrestler " + i, out def) || string.IsNullOrEmpty(def.val)) {
                break;
            }
            parts = def.val.Split(',');
            string id = parts[0].Trim();
            // by default, players get a lv 1 wrestler
            int level = 1;
            int fans = 0;
            // A value "x, 3, 50" gives id "x", level 3 and 50 fans. A missing or unparsable level
            // leaves 0, which becomes 1 below, and missing fans stay 0.
            if (parts.Length > 1) {
                int.TryParse(parts[1].Trim(), out level);
            }
            if (parts.Length > 2) {
                int.TryParse(parts[2].Trim(), out fans);
            }
            playerWrestlersIds.Add(id);
            playerWrestlersLevels.Add(level == 0 ? 1 : level);
            playerWrestlersFans.Add(fans);
            i++;
        }

        // Teams are comma-separated groups of '+'-joined ids, such as "a+b+c,d+e+f"; a group
        // without exactly three ids is logged and skipped.
        parts = constants["player tag teams"].val.Split(',');
        for (i = 0; i < parts.Length; i++)
        {
            string[] team = parts[i].Split('+');
            if (team.Length != 3)
            {
                Debug.LogErrorf("MetaGame: error parsing player tag teams: {0}", constants["player tag teams"].val);
                continue;
            }
            playerTagTeams.Add(team);
        }

        // These list constants are comma-separated integers with spaces trimmed, for example "10,
        // 20, 30" gives [10, 20, 30]; any non-numeric entry throws.
        parts = constants["fans per knockout"].val.Split(',');
        this.fansPerKnockout = new List<int>();
        for (i = 0; i < parts.Length; i++) {
            this.fansPerKnockout.Add(int.Parse(parts[i].Trim()));
        }

        parts = constants["health pickup thresholds"].val.Split(',');
        this.healthPickupThresholds = new List<int>();
        for (i = 0; i < parts.Length; i++) {
            this.healthPickupThresholds.Add(int.Parse(parts[i].Trim()));
        }
        parts = constants["health pickup drop rates"].val.Split(',');
        this.healthPickupDropRates = new List<int>();
        for (i = 0; i < parts.Length; i++) {
            this.healthPickupDropRates.Add(int.Parse(parts[i].Trim()));
        }
        parts = constants["health pickup strengths"].val.Split(',');
        this.healthPickupStrengths = new List<int>();
        for (i = 0; i < parts.Length; i++) {
            this.healthPickupStrengths.Add(int.Parse(parts[i].Trim()));
        }
        parts = constants["health pickup teammate strengths"].val.Split(',');
        this.healthPickupTeammateStrengths = new List<int>();
        for (i = 0; i < parts.Length; i++) {
            this.healthPickupTeammateStrengths.Add(int.Parse(parts[i].Trim()));
        }

        // The count mismatch is only logged, and loading continues with the lists as read.
        if (this.healthPickupThresholds.Count != this.healthPickupDropRates.Count-1) {
            Debug.LogError("MetaGame: the number of pickup thresholds and drop rates does not match!");
        }
        
        parts = constants["promote fans thresholds"].val.Split(',');
        this.promoteFansThresholds = new List<int>();
        for (i = 0; i < parts.Length; i++) {
            this.promoteFansThresholds.Add(int.Parse(parts[i].Trim()));
        }

        parts = constants["base power by tier"].val.Split(',');
        this.powerBasePerTier = new List<int>();
        for (i = 0; i < parts.Length; i++) {
            this.powerBasePerTier.Add(int.Parse(parts[i].Trim()));
        }

        this.knockoutRecoverCurrency = constants["knockout recover currency"].val;
        this.knockoutRecoverCost = int.Parse(constants["knockout recover cost"].val);
        this.knockoutRecoverCostIncrease = float.Parse(constants["knockout recover cost increase"].val);
        this.knockoutRecoverCostMax = int.Parse(constants["knockout recover cost max"].val);
        this.changeEventMinutes = int.Parse(constants["change event minutes"].val);
        this.FacebookRewardWrestlerID = constants["facebook reward"].val;
        this.comebackCurrency = constants["comeback currency"].val;
        this.comebackCost = int.Parse(constants["comeback cost"].val);
        this.mvpFans = int.Parse(constants["mvp fans"].val);

        // The survey definition reads its own settings from the same constants dictionary.
        this.surveyDef = new SurveyDef();
        this.surveyDef.Load(constants);

        CSVReader csv;
        
        // levels
        csv = LoadCsvFromFile("levelingcurves");
        // Each CSV line is offered to all four curves, so each curve picks its own column from
        // every row of the shared table.
        this.levelsDefaultWrestler = new LevelingCurves("defaultwrestler");
        this.levelsFastWrestler = new LevelingCurves("fastwrestler");
        this.levelsPlayer = new LevelingCurves("player");
        this.levelsTagTeam = new LevelingCurves("tagteam");
        while (csv.NextLine())
        {
            this.levelsDefaultWrestler.Load(csv);
            this.levelsFastWrestler.Load(csv);
            this.levelsPlayer.Load(csv);
            this.levelsTagTeam.Load(csv);
        }

        // load ability defs
        this.abilities = new SortedDictionary<string, AbilityDef>();
        // Gives each ability its list position as index and, when it has a prefab, points that
        // prefab back at its definition.
        LoadDefs<AbilityDef>("abilities", out abilitiesList);
        for (i = 0; i < abilitiesList.Count; i ++) {
            AbilityDef ability = this.abilitiesList[i];
            this.abilities[ability.id] = ability;
            ability.index = i;
            
            if (ability.abilityPrefab) {
                ability.abilityPrefab.def = ability;
            }
        }
    
        // load localization texts
		TextDef.Load("texts");
        
        // load wrestler defs
		
        LoadDefs<WrestlerDef>("wrestlers", "id", out this.wrestlers);
        // Wrestlers are keyed by "id", roles by "role" and belts by a numeric "id".
        LoadDefs<RoleDef>("roles", "role", out this.roles);
        LoadDefs<BeltDef>("belts", "id", out this.belts);
		
        LoadDefs<MatchDef>("matches", out this.matches);
        LoadDefs<BoutDef>("bouts", out this.bouts);
        LoadDefs<RoundDef>("rounds", out this.rounds);
        LoadDefs<PickupRateDef>("pickuprates", "pickuprateid", out this.pickupRates);

        LoadDefs<TierDef>("tier", out this.tiers);
        LoadDefs<GachaPackDef>("gachapacks", out this.gachaPacks);
        LoadDefs<PromotionPackDef>("promotionpacks", out this.promotionPacks);
        LoadDefs<LocationsDef>("locations", out this.locations);
        LoadDefs<CreditsDef>("credits", out this.credits);
        
        LoadDefs<StoreItemDef>("skus", out this.storeItems);
        LoadDefs<ConsumableDef>("consumables", "id", out this.consumables);

        SortedDictionary<string, ConstantDef> dailyRewardConfig;

        // The daily reward table uses the same name/value layout as the constants table.
        LoadDefs<ConstantDef>("dailyreward", "name", out dailyRewardConfig);

        this.dailyRewardCurrency = dailyRewardConfig["retry currency"].val;
        this.dailyRewardCost = int.Parse(dailyRewardConfig["retry cost"].val);
        this.dailyRewardResetCurrency = dailyRewardConfig["reset currency"].val;
        this.dailyRewardResetCost = int.Parse(dailyRewardConfig["reset cost"].val);
        this.dailyRewardTimeout = long.Parse(dailyRewardConfig["reward timeout"].val);

        // Every sheet row must name a TutorialGate value; an unknown name makes Enum.Parse throw,
        // which nothing here catches. A number that differs from the enum value is only logged.
        csv = LoadCsvFromFile("tutorialgates");
        List<TutorialGate> gates = new List<TutorialGate>();
        while (csv.NextLine()) {
            TutorialGate gate = (TutorialGate)System.Enum.Parse(typeof(TutorialGate), csv.Get("gate", string.Empty));
            gates.Add(gate);
            int num = int.Parse(csv.Get("number", string.Empty));
            if (num != (int)gate) {
                Debug.LogErrorf("Found mismatch in tutorial gates {0} = {1} in code but got {2} from sheets", gate, (int)gate, num);
            }
        }
        // Enum values that no sheet row names are logged, so the check runs both ways.
        foreach (TutorialGate gate in System.Enum.GetValues(typeof(TutorialGate))) {
            if (!gates.Contains(gate)) {
                Debug.LogErrorf("Found gate {0} ({1}) in enum, but not in data from sheets", gate, (int)gate);
            }
        }

        Debug.Logf("MetaGame: wrestlers:{0}, matches:{1}, bouts:{2}, gachas:{3}, locations:{4} tiers:{5} Belts{6}",
                    this.wrestlers.Count, this.matches.Count, this.bouts.Count, this.gachaPacks.Count, this.locations.Count, this.tiers.Count, this.belts.Count );

    }

    /// <summary>
    /// Tier is 1-based: with thresholds [100, 500, 2000], tier 2 gives 500 and tier 4 gives -1
    /// because it exceeds the list length.
    /// </summary>
    public int GetFansTresholdForTier(int tier)
    {
        if (tier > this.promoteFansThresholds.Count) {
            return -1;
        }
        return this.promoteFansThresholds[tier - 1];
    }
    
    /// <summary>
    /// Nesting counter for the in-progress dialog; for example two Show calls followed by one Hide
    /// leave it at 1, so the dialog stays up.
    /// </summary>
    internal int inProgressCount = 0;

    /// <summary>
    /// Shows the dialog at most once, and only while a request has allowed connection errors and
    /// the messenger is disconnected.
    /// </summary>
    void ShowConnectionError()
    {
        if (this.allowConnectionErrors && !messenger.connected && screens != null && !showingConnectionError) {
            screens.ShowDialog("ConnectionError");
            showingConnectionError = true;
        }    
    }

    void HideConnectionError()
    {
        if (screens != null && showingConnectionError) {
            screens.HideDialog("ConnectionError");
            showingConnectionError = false;
        }
    }

    /// <summary>
    /// Shows or hides the maintenance dialog as the messenger reports; it does nothing when no
    /// screen manager exists.
    /// </summary>
    void ShowMaintenanceDialog(bool on)
    {
        if (screens == null) {
            return;
        }
        if (on) {
            screens.ShowDialog("Maintenance");
        } else {
            screens.HideDialog("Maintenance");
        }
    }

    void ShowForceUpgradeDialog()
    {
        if (screens != null) {
            screens.ShowDialog("ForceUpgrade");
        }
    }

    public void ShowInProgressDialog()
    {
        inProgressCount ++;
        if (screens != null) {
            screens.ShowDialog("InProgress");
        }
    }

    /// <summary>
    /// Hides only when the counter reaches zero or below, so each Show needs a matching Hide.
    /// </summary>
    public void HideInProgressDialog() {
        inProgressCount --;
        if (screens != null && inProgressCount <= 0) {
            screens.HideDialog("InProgress");
        }
    }

    bool allowConnectionErrors = false;
    bool showingConnectionError = false;

    /// <summary>
    /// Allowing errors immediately shows the dialog if the messenger is already disconnected;
    /// disallowing hides any dialog this class showed.
    /// </summary>
    void AllowConnectionErrors(bool allow)
    {
        allowConnectionErrors = allow;

        if (allow) {
            ShowConnectionError();
        }
        else {
            HideConnectionError();
        }
    }
    
    /// <summary>
    /// Starts a bout: swaps in a tutorial bout if needed, creates the static round, then asks the
    /// server with "round begin". Only the server callback fades out and opens the arena, so the
    /// round exists before play even if the request fails.
    /// </summary>
    public void StartBout(BoutDef bout, TagTeamCard tagTeam, bool ignoreServerErrors, string withUserId, Dataset.ResultCallback cb)
    {
        // check for tutorial bouts
        int tutBoutToUse = -1;
        // The first uncleared gate among the three bout gates picks tutorial bout 0, 1 or 2; once
        // all three are cleared the caller's bout is used.
        if (!tutorial.IsGateCleared(TutorialGate.Bout1Played)) {
            tutBoutToUse = 0;
        }
        else if (!tutorial.IsGateCleared(TutorialGate.Bout2Played)) {
            tutBoutToUse = 1;
        }
        else if (!tutorial.IsGateCleared(TutorialGate.Bout3Played)) {
            tutBoutToUse = 2;
        }
        if (tutBoutToUse >= 0) {
            Debug.Logf("MetaGame: Replacing bout for tutorial bout {0}!", tutBoutToUse);
            // Tutorial bouts are taken from the first match's bouts of type Tutorial, by position.
            MatchDef match = meta.matches[0];
            List<BoutDef> bouts = player.GetBoutsForType(match, BoutType.Tutorial);
            bout = bouts[tutBoutToUse];
        }

        Debug.Logf("MetaGame: entering match {0} ({5}), bout {1}, wrestlers {2}/{3}/{4} ({5}) vs {6}",
            bout.matchId,
            bout.boutId,
            tagTeam.wrestlers[0] != null ? tagTeam.wrestlers[0].def.id : "null",
            tagTeam.wrestlers[1] != null ? tagTeam.wrestlers[1].def.id : "null",
            tagTeam.wrestlers[2] != null ? tagTeam.wrestlers[2].def.id : "null",
            bout.played ? "old" : "new",
            withUserId);
        
        // Back navigation stays disabled from here until the server callback decrements the
        // counter.
        ScreenHelper.disableBackCount ++;
        
        round = new Round(bout, tagTeam);
        foreach (WrestlerCard w in round.capturedWrestlers) {
            Debug.Logf("MetaGame: {0} ({1}) will be captured", w.def.nameEn, w.def.id);
        }

        AllowConnectionErrors(true);
        userData.Execute(
            "round begin",
            json => {
                json.Name("match").Value(bout.matchId);
                json.Name("bout").Value(bout.boutId);
            },
            (err,res,changes) => {
                ScreenHelper.disableBackCount--;
                AllowConnectionErrors(false);
                // On a server error the arena opens only when ignoreServerErrors is set; otherwise
                // the method returns with round already created.
                if (err != null && !ignoreServerErrors) {
                    return;
                }
                // Autoreconnect is turned off once the arena is shown, and OnBoutFinished turns it
                // back on.
                ScreenFader.instance.FadeToBlack(() => { 
                    ScreenManager.ShowMiniGame(Arena.Mode.Normal, withUserId);
                    MetaAnalytics.OnBoutStarted();
                    messenger.autoreconnect = false;
               });
            }
        );
    }

    /// <summary>
    /// Completes the round started by StartBout. It records the result, snapshots player values,
    /// detaches boosts, and sends "round end". The callback computes the earned amounts as
    /// after-minus-before differences and then calls cb. round must be non-null, so StartBout has
    /// to run first.
    /// </summary>
    public void OnBoutFinished(Round.ResultType result, WrestlerCard mvp, IEnumerable<Round.IWrestlerResult> wrestlerResults, Dataset.ResultCallback cb)
    {
		messenger.autoreconnect = true;

        round.result = result;
        round.timeFinish = Time.time;
        round.mvp = mvp;
        round.wrestlerResults = wrestlerResults;

		// to work out how much player and wrestlers gained
        int oldPlayerLevel = player.level;
		int oldPlayerXp = player.xp;
        // These snapshots must be taken before the request because the server's changes update the
        // player while the command is answered.
        int oldGold = player.gold;
        int oldCash = player.cash;
        List<int> oldWrestlerXp = new List<int>();
        int oldWrestlerSlots = player.maxWrestlers;
        int oldBeltsCount = player.belts.Count;

        // For each slot, the boost carried into the bout is copied to the matching result, then
        // cleared from the card.
        List<ConsumableDef> consumables = new List<ConsumableDef>();
        foreach (WrestlerCard w in round.tagTeam.wrestlers) {
            oldWrestlerXp.Add(w == null ? 0 : w.xp);
            foreach(Round.IWrestlerResult wr in wrestlerResults){
                if(wr.card == w) {
                    wr.consumable = w.consumable;
                }
            }
            consumables.Add(w != null ? w.consumable : null);
            if (w != null) {
                w.consumable = null;
            }
        }

        AllowConnectionErrors(true);
        player.userData.Execute(
            "round end",
            json => {
                json.Name("win").Value(round.win ? 1 : 0);
                json.Name("quit").Value(round.quit ? 1 : 0);
                json.Name("match").Value(round.bout.matchId);
                json.Name("bout").Value(round.bout.boutId);
                // An absent MVP is sent as id 0.
                json.Name("mvp").Value(mvp == null ? 0 : mvp.id);
                // One fans value per tag-team slot, in slot order; an empty slot or a card with no
                // matching result sends 0.
                json.Name("fans").BeginArray();
                for (int i=0; i<round.tagTeam.wrestlers.Length; i++) {
                    int fans = 0;
                    foreach (Round.IWrestlerResult r in wrestlerResults) {
                        if (round.tagTeam.wrestlers[i] == r.card) {
                            fans = r.fans;
                        }
                    }
                    json.Value(fans);
                }
                json.EndArray();
                json.Name("ko").BeginArray();
                // Knocked-out wrestlers are reported only for non-tutorial bouts; tutorial bouts
                // send an empty array.
                if (round.bout.type != BoutType.Tutorial) {
                    for (int i=0; i<round.knockedOutWrestlers.Count; i++) {
                        json.Value(round.knockedOutWrestlers[i].id);
                    }
                }
                json.EndArray();
            },
            (error,res,changes) => {
                AllowConnectionErrors(false);
                // These differences are computed in the callback even when the request failed, in
                // which case they reflect whatever the profile holds.
                round.earnedPlayerLevels = player.level - oldPlayerLevel;
				round.earnedPlayerXp = player.xp - oldPlayerXp;
                round.earnedGold = player.gold - oldGold;
                round.earnedCash = player.cash - oldCash;
                for (int i=0; i<round.tagTeam.wrestlers.Length; i++) {
                    WrestlerCard w = round.tagTeam.wrestlers[i];
                    round.earnedWrestlerXp.Add(w == null ? 0 : w.xp - oldWrestlerXp[i]);
                }
                round.earnedWrestlerSlots = player.maxWrestlers - oldWrestlerSlots;
                // A change in belt count is taken to mean the newest belt, the last in the list,
                // was earned.
                if (oldBeltsCount != player.belts.Count) {
                    round.earnedBelt = player.belts[player.belts.Count-1];
                }

                // Gold is reported as a rank-up reward only when levels were gained too.
                if (round.earnedPlayerLevels > 0 && round.earnedGold > 0) {
                    MetaAnalytics.OnGetReward("gold", round.earnedGold, "player rank up");
                }
                if (round.earnedBelt != null) {
                    MetaAnalytics.OnGetReward("belt", round.earnedBelt.tier, "player rank up");
                }
                Debug.Logf(
                    "MetaGame: {8} earned XP {0}, levels {1}, wrestler slots {2}, cash {6}, gold {7}, belt {9}",
                    round.earnedPlayerXp,
                    round.earnedPlayerLevels,
					round.earnedWrestlerSlots,
                    0,
					0,
					0,
                    round.earnedCash, 
                    round.earnedGold,
                    round.result,
                    round.earnedBelt != null ? "tier" + round.earnedBelt.tier : "none"
                );
                MetaAnalytics.OnBoutFinished();
            
                cb(error, res, changes);
            }
        );
    }

    /// <summary>
    /// Chooses the screen to return to: the simulation screen when a simulation exists, the map
    /// after a quit, otherwise the default tab with "tabeor".
    /// </summary>
    public void ReopenMetaGame()
    {
        Mixer.instance.modeName = "metagame";
        
        if (Simulation.Exists) {
            ScreenManager.ShowMetaGame("simulation", null);
        }
        else if (round.result == Round.ResultType.Quit) {
            ScreenManager.ShowMetaGame("map", null);
        }
        else {
            ScreenManager.ShowMetaGame(null, "tabeor");
        }
    }
    
    /// <summary>
    /// Sends "promote wrestler" with the card's id. The callback searches the player's wrestlers
    /// for the id the server returned and passes that card, or null on failure, to cb.
    /// </summary>
    public void PromoteWrestler(WrestlerCard wrestler, WrestlerAlignment alignment, PromoCallback cb)
    {
        string oldDefId = wrestler.def.id;
		int oldLevel = wrestler.level;
		AllowConnectionErrors(true);
        userData.Execute(
            "promote wrestler",
            json => {
                json.Name("id").Value(wrestler.id);
                // player must select alignment for promotion into rank 3
                if (alignment == WrestlerAlignment.Neutral || alignment == WrestlerAlignment.Face) {
                    json.Name("alignment").Value(alignment.ToString());    
                }
            },
            (err, res, ch) => {
                // The "wid" value is read only when err is null. The card is looked up by that id
                // after promotion.
                string wid = err == null ? (string)res["wid"].value : null;
				// oldDefId and oldLevel were captured before the request, while wrestler.def.id is
				// read after the server's changes, so analytics gets both the before and after
				// definitions.
				MetaAnalytics.OnPromoteWrestler(oldDefId, oldLevel, wrestler.def.id);
                AllowConnectionErrors(false);
                if (err == null) {
                    Debug.Logf("wrestler promoted");
                } else {
                    Debug.LogErrorf("promote wrestler failed, err={0}", err);
                }
                // The id comes back as a string and is parsed for each comparison; when wid is
                // null no card matches and null is passed on.
                var card = null as WrestlerCard;
                foreach (WrestlerCard w in MetaGame.player.wrestlers) {
                    if (wid != null && w.id == int.Parse(wid)) {
                        card = w;
                        break;
                    }    
                }
                cb(err == null, card);                
            }
        );
    }

    /// <summary>
    /// Returns null at max tier; otherwise it returns the next tier's definitions for this
    /// character in neutral, heel and face order, leaving out any that don't exist.
    /// </summary>
    public List<WrestlerDef> GetPromotionOptions(WrestlerDef def)
    {
        if (def.tier >= def.maxTier) {
            return null;
        }
        // only cache rather than looking up every time, in case player has changed devices in between
        bool cached = (def.nextNeutral != null || def.nextHeel != null || def.nextFace != null);
        // If all three lookups return null, nothing counts as cached and the lookup repeats on the
        // next call.
        if (!cached) {
            def.nextNeutral = WrestlerDef.FindByCharacter(def.character, def.tier+1, WrestlerAlignment.Neutral);
            def.nextHeel = WrestlerDef.FindByCharacter(def.character, def.tier+1, WrestlerAlignment.Heel);
            def.nextFace = WrestlerDef.FindByCharacter(def.character, def.tier+1, WrestlerAlignment.Face);
        }
        List<WrestlerDef> list = new List<WrestlerDef>();
        if (def.nextNeutral != null) {
            list.Add(def.nextNeutral);
        }
        if (def.nextHeel != null) {
            list.Add(def.nextHeel);
        }
        if (def.nextFace != null) {
            list.Add(def.nextFace);
        }
        return list;
    }

    /// <summary>
    /// Returns the first ability of the promoted definition that is not among the current
    /// definition's abilities, compared by reference, or null when none is new.
    /// </summary>
    public AbilityDef GetNewAbility(WrestlerDef current, WrestlerDef promoted)
    {
        for (int i=0; i<promoted.abilities.Length; i++) {
            AbilityDef pa = promoted.abilities[i];
            bool found = false;
            for (int j=0; j<current.abilities.Length; j++) {
                if (pa == current.abilities[j]) {
                    found = true;
                }
            }
            if (!found) {
                return pa;
            }
        }
        return null;
    }

    /// <summary>
    /// Sends "sell wrestler". The cash difference reported to analytics is measured from the cash
    /// captured before the request.
    /// </summary>
    public void SellWrestler(WrestlerCard wrestler, MetaCallback cb)
    {
        int oldCash = player.cash;
		int oldLevel = wrestler.level;
		string oldId = wrestler.def.id;
		AllowConnectionErrors(true);
        userData.Execute(
            "sell wrestler",
            json => {
                json.Name("id").Value(wrestler.id);
            },
            (err, res, ch) => {

				MetaAnalytics.OnSellWrestler(oldId, oldLevel, player.cash - oldCash);
                AllowConnectionErrors(false);
                if (err == null) {
                    Debug.Logf("wrestler sold");
                } else {
                    Debug.LogErrorf("sell wrestler failed, err={0}", err);
                }
                cb(err == null);                
            }
        );
    }

    /// <summary>
    /// Sends the belt and wrestler ids; cb gets true when the server reported no error.
    /// </summary>
    public void EquipBelt(WrestlerCard wrestler, BeltDef belt, MetaCallback cb)
    {
		userData.Execute(
			"equip belt",
			json => { 
				json.Name("bid").Value(belt.id);
				json.Name("wid").Value(wrestler.id);
			},
			(err,res,ch) => {
				if (err == null) {
					Debug.Logf("belt equipped");
				} else {
					Debug.LogErrorf("equip belt failed, err={0}", err);
				}
				cb(err == null);
			}
		);
	}

    /// <summary>
    /// Asks the server to end the wrestler's knockout; the profile changes arrive through the
    /// server response.
    /// </summary>
    public void RecoverFromKnockout(WrestlerCard wrestler, MetaCallback cb)
    {
        userData.Execute(
            "recover from knockout",
            json => { json.Name("wid").Value(wrestler.id); },
            (err,res,ch) => {
                if (err == null) {
                    Debug.Logf("wrestler recovered");
                } else {
                    Debug.LogErrorf("wrestler recover failed, err={0}", err);
                }
                cb(err == null);
            }
        );
    }

    /// <summary>
    /// Sends the message id; when the error string is null or empty the profile-changed handler
    /// runs after cb.
    /// </summary>
    public void ClaimInboxRewards(MessageDef def, MetaCallback cb)
    {
        userData.Execute(
            "claim inbox message",
            json => { json.Name("messageId").Value(def.id); },
            (err,res,ch) => {
                var success = string.IsNullOrEmpty(err);
                cb(!success);
				if(success)
				{
					player.OnPlayerProfileChanged();
				}
            }
        );
    }

    /// <summary>
    /// Requests one or several wrestlers from a pack. The response's "ids" list gives the cards
    /// gained and "dupes" says which of them were duplicates. Both static result lists are reset
    /// before the request, so they are empty if the call fails.
    /// </summary>
    public void GetGacha(GachaPackDef selectedgachaPack, bool multi, WrestlerCallback cb)
    {
        AllowConnectionErrors(true);
        gachaWrestlers = new List<WrestlerCard>();
        gachaWrestlers2 = new List<GachaWrestlerCard>();
        userData.Execute(
            "gacha",
            json => {
                json.Name("id").Value(selectedgachaPack.id);
                json.Name("multi").Value(multi ? 1 : 0);
            },
            (err,res,ch) => {
                AllowConnectionErrors(false);

                List<WrestlerCard> gachaResult = new List<WrestlerCard>();
                if (err == null)
                {
                    // The profile is refreshed before cards are looked up by id, so newly granted
                    // wrestlers can be found.
                    List<ParseNode> wrestlerIds = res["ids"].value as List<ParseNode>;
                    List<ParseNode> wrestlerDupes = res["dupes"].value as List<ParseNode>;
                    player.OnPlayerProfileChanged(); 
                    foreach (ParseNode node in wrestlerIds)
                    {
                        if (node.token != ParseToken.Number) {
                            continue;
                        }
                        // Numeric ids arrive as long and are narrowed to int; a card that isn't
                        // found is added as null.
                        WrestlerCard d = player.FindWrestlerById((int)((long)node.value));
                        gachaResult.Add(d);
                    }
                    gachaWrestlers2 = new List<GachaWrestlerCard>();
                    int index = -1;
                    // Assumes the numeric entries of "dupes" pair by position with the numeric
                    // entries of "ids"; a nonzero value marks that card as a duplicate.
                    foreach (ParseNode node in wrestlerDupes)
                    {
                        if (node.token != ParseToken.Number) {
                            continue;
                        }
                        index ++;
                        AddGachaWrestler(gachaResult[index], (long)node.value != 0);
                    }

                    tutorial.ClearGate(TutorialGate.Gacha, null);
                }
                cb(err == null, gachaResult);
            }
            );
    }

    /// <summary>
    /// Folds a duplicate into an existing entry for the same card only when that entry is no longer
    /// marked new. For A, A, A with dupes 0, 1, 1: the first A makes a new entry, the second makes
    /// a separate entry at dupeNumber 0, and the third raises that entry to 1.
    /// </summary>
    private void AddGachaWrestler(WrestlerCard w, bool isDupe)
    {
        for(int i =0; i < gachaWrestlers2.Count; i ++)
        {
            if (gachaWrestlers2[i].wrestler == w && isDupe && gachaWrestlers2[i].isNew == false)
            {
                gachaWrestlers2[i].dupeNumber ++;
                return;
            }
        }

        GachaWrestlerCard gwc = new GachaWrestlerCard();
        gwc.wrestler = w;
        if (isDupe)
        {
            gwc.dupeNumber++;
        }
        else
        {
            gwc.isNew = true;
        }
        gachaWrestlers2.Add(gwc);
     }

	/// <summary>
	/// Returns a newly gained card first. Otherwise it returns a snapshot of the first entry for
	/// this card that has pending duplicates and counts that entry down by one. An entry at 1
	/// yields 1 and then 0, after which it is at -1 and is skipped.
	/// </summary>
	public GachaWrestlerCard GetNextGachaWrestler(WrestlerCard w)
	{
		if (gachaWrestlers2 == null) {
			return null;
		}
        //Check if there is a new wrestler first
        GachaWrestlerCard newGWC = GetNewlyAddedWrestler(w);
        if (newGWC != null) {
            return newGWC;
        }
        
		//Check all unprocessed scenes for any duplicate of the current wrestler
		for (int i =0; i < gachaWrestlers2.Count; i ++)
		{

			GachaWrestlerCard currentGWC = gachaWrestlers2[i];
			if (currentGWC.wrestler == w  &&  currentGWC.dupeNumber != -1)
			{

				GachaWrestlerCard nextGWC = new GachaWrestlerCard();
				nextGWC.wrestler = currentGWC.wrestler;
				nextGWC.dupeNumber = currentGWC.dupeNumber;
				
                if (currentGWC.dupeNumber > -1) {
					currentGWC.dupeNumber--;
                }
                
				return nextGWC;
			}
		}
		return null;
	}

    /// <summary>
    /// Returns an entry only once, because it clears isNew on the entry it finds.
    /// </summary>
    public GachaWrestlerCard GetNewlyAddedWrestler(WrestlerCard w)
    {
		if (gachaWrestlers2 == null) {
			return null;
		}
		for (int i =0; i < gachaWrestlers2.Count; i ++)
		{
			GachaWrestlerCard currentGWC = gachaWrestlers2[i];
			if (currentGWC.wrestler == w && currentGWC.isNew)
			{
				currentGWC.isNew = false;
				return currentGWC;
			}
		}
		return null;
	}

	/// <summary>
	/// Builds a copy of a card as it was before some duplicates were applied. dupeCount is the
	/// number of duplicates to keep; each removed duplicate takes away levelsPerDuplicate levels'
	/// worth of XP.
	/// </summary>
	public WrestlerCard GetRewindedDuplicatedWrestler(WrestlerCard currentWrestler, int dupeCount)
	{
		WrestlerCard previousWrestler = new WrestlerCard(currentWrestler);

		int actualDupeCount = previousWrestler.dupes - dupeCount;
		if(actualDupeCount == 0)
			return currentWrestler;

		previousWrestler.dupes = previousWrestler.dupes - actualDupeCount;

		int level = currentWrestler.level;
		// With 3 dupes, dupeCount 1, level 20 and 5 levels per duplicate: 2 duplicates are
		// removed, levelRewind is 20 - 10 = 10, and the copy loses the XP between level 10 and
		// level 20.
		int levelRewind = previousWrestler.level - meta.levelsPerDuplicate *actualDupeCount;
		int xpToRewind = previousWrestler.levelsCurve.GetXPForLevel(levelRewind);
		int nextLevelXp = previousWrestler.levelsCurve.GetXPForLevel(level);
		int actualXpToReduce = nextLevelXp - xpToRewind; 
		previousWrestler.xp = previousWrestler.xp - actualXpToReduce;

		return previousWrestler;
	}

    /// <summary>
    /// Returns a copy whose xp is set to exactly the XP of the given level; for example xp 1500
    /// with level 5 at 1000 removes 500.
    /// </summary>
    public WrestlerCard GetWrestlerForLevel(WrestlerCard currentWrestler, int level)
    {
        WrestlerCard newWrestler = new WrestlerCard(currentWrestler);
        newWrestler.xp = currentWrestler.xp;
        newWrestler.dupes = currentWrestler.dupes;

        var xpTorewind = currentWrestler.xp - currentWrestler.levelsCurve.GetXPForLevel(level);
        newWrestler.xp -= xpTorewind;

        return newWrestler;
    }

	/// <summary>
	/// Sends the gym expansion sku; on success the matching store item is reported as bought.
	/// </summary>
	public void ExpandGym(string sku, MetaCallback cb) {
		AllowConnectionErrors(true);
		gachaWrestlers = new List<WrestlerCard>();
		userData.Execute(
			"expand gym",
			json => {
				json.Name("sku").Value(sku);
			},
			(err,res,ch) => {
				AllowConnectionErrors(false);
				if (err == null)
				{
					MetaAnalytics.OnBuyItem(StoreItemDef.FindBySku(sku));
				}
				cb(err == null);
			}
			);
	}

    /// <summary>
    /// Purchases through the platform store rather than a server command. A non-empty receipt
    /// counts as success and is sent to analytics with the SKU.
    /// </summary>
    public void Buy(string sku, MetaCallback cb)
    {
        MetaAnalytics.OnPurchase("PURCHASE_PROMPT", iap.FindSKU(sku), null);
        AllowConnectionErrors(true);
        store.Purchase(sku, receipt => {
            bool success = !string.IsNullOrEmpty(receipt);
            if (success)
            {
                MetaAnalytics.OnPurchase("PURCHASE_DONE", iap.FindSKU(sku), receipt);
            }
			AllowConnectionErrors(false);
            cb(success);
        });
    }

    /// <summary>
    /// Server-side purchases bought with in-game currency; the store item is looked up by sku for
    /// analytics only on success.
    /// </summary>
    public void BuyCash(string sku, MetaCallback cb)
    {
        AllowConnectionErrors(true);
        userData.Execute(
            "buy cash",
            json => {
                json.Name("sku").Value(sku);
            },
            (error,recv,changes) => {
                if (error == null)
                {
                    MetaAnalytics.OnBuyItem(StoreItemDef.FindBySku(sku));
                }
                AllowConnectionErrors(false);
                cb(error == null);
            }
        );
    }

    public void BuyConsumable(string sku, MetaCallback cb)
    {
        AllowConnectionErrors(true);
        userData.Execute(
            "buy consumable",
            json => {
                json.Name("sku").Value(sku);
            },
            (error,recv,changes) => {
                if (error == null)
                {
                    MetaAnalytics.OnBuyItem(StoreItemDef.FindBySku(sku));
                }
                AllowConnectionErrors(false);
                cb(error == null);
            }
        );
    }

    /// <summary>
    /// Sends the consumable id to be used; cb reports whether the server accepted it.
    /// </summary>
    public void Consume(string id, MetaCallback cb)
    {
        AllowConnectionErrors(true);
        userData.Execute(
            "consume",
            json => {
                json.Name("id").Value(id);
            },
            (error,recv,changes) => {
                AllowConnectionErrors(false);
                cb(error == null);
            }
        );
    }

    /// <summary>
    /// Runs only when the player has no free daily rewards left; otherwise nothing is sent and cb
    /// is not invoked. The request says whether the daily rewards tutorial gate is cleared.
    /// </summary>
    public void UpdateDailyReward(MetaCallback cb)
    {
        // don't call this if player hasn't revived gift yet
        if (player.freeDailyRewards <= 0) {
			userData.Execute(
                "update daily reward",
                json => {
					json.Name("seenTutorial").Value(tutorial.IsGateCleared(TutorialGate.DailyRewards));
                },
                (error,recv,changes) => {
                    cb(error == null);
                }
            );
        }
    }

    public void GetDailyReward(int index, RewardCallback cb)
    {
        AllowConnectionErrors(true);
        userData.Execute(
            "select daily reward",
            json => {
                json.Name("idx").Value(index);
            },
            (error,recv,changes) => {
                AllowConnectionErrors(false);
                string rewardStr = string.Empty;
                int rewardAmount = 0;
                if (error == null) {
                    rewardStr = recv["reward"].value.ToString();
                    // The amount arrives as a long and is narrowed to int.
                    rewardAmount = (int)((long)recv["amount"].value);
                    MetaAnalytics.OnGetReward(rewardStr, rewardAmount, "get daily");
                }
                cb(error == null, rewardStr, rewardAmount);
            }
        );
    }

    /// <summary>
    /// Same as GetDailyReward, but paid: on success analytics records the purchase at the
    /// configured retry currency and cost as well as the reward.
    /// </summary>
    public void PurchaseDailyReward(int index, RewardCallback cb)
    {
        AllowConnectionErrors(true);
        userData.Execute(
            "purchase daily reward",
            json => {
                json.Name("idx").Value(index);
            },
            (error,recv,changes) => {
                AllowConnectionErrors(false);
                string rewardStr = string.Empty;
                int rewardAmount = 0;
                if (error == null) {
                    rewardStr = recv["reward"].value.ToString();
                    rewardAmount = (int)((long)recv["amount"].value);
                    MetaAnalytics.OnBuyItem("se.brameren.tmh.dailypurchase", "daily reward", 1, dailyRewardCurrency, dailyRewardCost);
                    MetaAnalytics.OnGetReward(rewardStr, rewardAmount, "get daily");
                }
                cb(error == null, rewardStr, rewardAmount);
            }
        );
    }

    /// <summary>
    /// Sends "reset daily rewards" with an empty body and records the configured reset price in
    /// analytics on success.
    /// </summary>
    public void ResetDailyRewards(int index, MetaCallback cb)
    {
        AllowConnectionErrors(true);
        userData.Execute(
            "reset daily rewards",
            json => {},
            (error,recv,changes) => {
                AllowConnectionErrors(false);
                if (error == null) {
                   MetaAnalytics.OnBuyItem("se.brameren.tmh.dailyreset", "daily reset", 1, dailyRewardResetCurrency, dailyRewardResetCost);
                }
                cb(error == null);
            }
        );
    }

   
	/// <summary>
	/// Sends "take survey" with an empty body; cb reports whether the server accepted it.
	/// </summary>
	public void TakeSurvey(MetaCallback cb) {
		AllowConnectionErrors(true);
		userData.Execute(
			"take survey",
			json => {},
			(error,recv,changes) => {
				AllowConnectionErrors(false);
				cb(error == null);
			}
			);
	}

	//The Promotion Pack
	public List<PromotionPackDef> GetUnclaimedPromotionPacks()
	{
		// Lists packs that the player has not claimed and that have not already been shown.
		List<PromotionPackDef> unclaimedPacks=new List<PromotionPackDef>();
		
		for(int i=0; i< promotionPacks.Count ;i++)
		{
			if(!player.claimedPromotionPacks.Contains(promotionPacks[i].id)
               && !PromotionPackDef.AlreadyShown(promotionPacks[i]))
			{
				unclaimedPacks.Add(promotionPacks[i]);
			}
		}
		return unclaimedPacks;
	}
	
    /// <summary>
    /// Only one-time offers can count as claimed; any other pack always returns false.
    /// </summary>
    public bool IsPromotionPackAlreadyClaimed(PromotionPackDef def)
    {
		if(def.isOneTimerOffer)
			return player.claimedPromotionPacks.Contains(def.id);
		
		return false;
    }
	
	public PromotionPackDef GetActivePromotionPack()
	{
		string saveString=PlayerPrefs.GetString("activepromotionpack",string.Empty).ToString();
		if(string.IsNullOrEmpty(saveString))
			return null;
		
		string[] split_string=saveString.Split(",".ToCharArray());
		// The first comma-separated field of the saved value is a 1-based pack id used as a list
		// position: id 3 gives promotionPacks[2]. The pack is returned only if it is not claimed
		// and has time left.
		int id=int.Parse(split_string[0]);
		
		PromotionPackDef pack=MetaGame.meta.promotionPacks[id-1];
		
		if(IsPromotionPackAlreadyClaimed(pack))
			return null;
		
		if(PromotionPackDef.GetTimeLeftForPromotionPack(pack).TotalSeconds >0)
		{
			return pack;
		}

		return null;
		
	}
	
	/// <summary>
	/// Fails at once when the messenger is disconnected, without sending anything to the server.
	/// </summary>
	public void MakeAComeback(MetaCallback cb) {
		if (!messenger.connected) {
			cb(false);
			return;
		}

		userData.Execute(
			"make a comeback",
			json => {},
			(error,recv,changes) => {
				cb(error == null);
			}
		);
	}

    /// <summary>
    /// Sends the gate id and a 1 or 0 setting; cb reports whether the server accepted it.
    /// </summary>
    public void ClearTutorialGate(string id, bool setting, MetaCallback cb)
    {
        AllowConnectionErrors(true);
        userData.Execute(
            "clear tutorial gate",
            json => {
                json.Name("id").Value(id);
                json.Name("setting").Value(setting ? 1 : 0);
            },
            (error,recv,changes) => {
                AllowConnectionErrors(false);
                cb(error == null);
            }
        );
    }

    /// <summary>
    /// Offers to switch to a previously linked Facebook account, but only from the start screen or
    /// Facebook tab. Switching wraps the account change in the in-progress dialog; declining still
    /// grants any pending first-login reward.
    /// </summary>
    public void OnPrevFbAccount(string prevAccount, string loginReward)
    {
        if (screens.currentTabId != "startscreen" && screens.currentTabId != "facebook") {
            Debug.LogWarning("MetaGame: skipping Facebook linking because not at start screen or Fb settings");
            return;
        }

        PrevFbAccountDialog.Show(delegate(bool switchAccounts) {
            if (switchAccounts) {
                ShowInProgressDialog();
                player.SwitchAccount(prevAccount, delegate(bool success) {
                    HideInProgressDialog();
                });
            }
            else {
                if (!string.IsNullOrEmpty(loginReward)) {
                    OnFirstFBLogin(loginReward);
                }
            }
        });
    }
    
    /// <summary>
    /// Forwards the Facebook user id and name to analytics on every login.
    /// </summary>
    public void OnFbLogin() {
        MetaAnalytics.OnFbLogin(FB.UserId, facebook.userName);
    }

    /// <summary>
    /// Rewards use a "type:id" form; "w:abc" shows the free-wrestler screen for wrestlers["abc"],
    /// which throws if that id is not loaded. Other types are only logged.
    /// </summary>
    public void OnFirstFBLogin(string val)
	{
		string[] parts = val.Split(':');
        if (parts[0] == "w") { 
            WrestlerDef w = meta.wrestlers[parts[1]];
            FreeWrestler.Show(w, "for logging in with Facebook", null);
        } else {
            Debug.LogError("Don't support non-wrestler rewards at this time...");
        }
    }

	/// <summary>
	/// Returns the name of the first tier row with a matching number, or an empty string when none
	/// matches.
	/// </summary>
	public string GetTierName(int tier)
	{
		for (int i = 0; i < this.tiers.Count; i ++) {
			if (this.tiers[i].tier == tier) {
				return this.tiers[i].name;
			}
		}
		return string.Empty;
	}

    /// <summary>
    /// Hashes the UTF-8 bytes with MD5 and returns 32 lowercase hex characters with no separators.
    /// </summary>
    public string ComputeMd5(string s)
    {
        byte[] bytes = new UTF8Encoding().GetBytes(s);
        MD5 md5 = CryptoConfig.CreateFromName("MD5") as MD5;
        byte[] hash = md5.ComputeHash(bytes);
        return System.BitConverter.ToString(hash).Replace("-", string.Empty).ToLower();
    }

    /// <summary>
    /// Cache files are named by the URL's MD5 under the temporary cache path, so the same URL
    /// always maps to the same file. Returns null when the file is missing or its bytes don't
    /// decode; the 2x2 texture is resized by LoadImage.
    /// </summary>
    public Texture2D GetTextureFromCache(string url)
    {
        string md5 = ComputeMd5(url);
        string path = Application.temporaryCachePath + "/" + md5 + ".png";
        if (!System.IO.File.Exists(path)) {
            return null;
        }
        Debug.Logf("MetaGame: attempting to load texture {0} from cache {1}", url, path);
        byte[] bytes = File.ReadAllBytes(path);
        Texture2D tex2d = new Texture2D(2, 2, TextureFormat.RGBA32, false);
        if (!tex2d.LoadImage(bytes)) {
            return null;
        }
        Debug.Log("MetaGame: texture loaded from cache");
        return tex2d;
    }

    /// <summary>
    /// A null texture is ignored; otherwise the PNG is written to the URL's cache path, replacing
    /// any earlier file.
    /// </summary>
    public void AddTextureToCache(string url, Texture2D tex)
    {
        if (tex == null) {
            return;
        }
        string md5 = ComputeMd5(url);
        string path = Application.temporaryCachePath + "/" + md5 + ".png";
        Debug.Logf("MetaGame: writing texture {0} to cache {1}", url, path);
        byte[] imageData = tex.EncodeToPNG();
        System.IO.File.WriteAllBytes(path, imageData);
    }

    public bool IsTapJoyAvailable()
    {
        return false;
    }

    public void ShowFreeCurrencyOffers()
    {
        
    }

    public void CheckForFreeCurrency()
    {
        
    }
}
