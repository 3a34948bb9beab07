/*
 * A developer menu that exposes test and cheat actions for the game's meta layer: granting
 * wrestlers, currency, belts and levels, unlocking matches, starting bouts and PvP challenges,
 * resetting progress and managing snapshots. Most actions send a named "debug ..." command through
 * MetaGame.meta.userData.Execute, with a JSON builder for the arguments and a callback that logs
 * the outcome and often switches screens. Actions that need a wrestler open the shared
 * "dlg_pickwrestler" tab and configure the static PickWrestler fields in its setup delegate, so
 * the chosen card is routed back to a handler here. Menu state such as the last match, bout,
 * snapshot id and PvP opponent is kept in PlayerPrefs and restored in Start.
 */
using UnityEngine;
using UnityEngine.UI;
using DataChange = Brameren.Dataset.DataChange;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Brameren;
using Tapjoy;
using Image = UnityEngine.UI.Image;
using Random = UnityEngine.Random;

/// <summary>
/// MonoBehaviour that backs the debug screen; its public On... methods are wired to UI buttons, and
/// a few static members are reachable from outside the menu.
/// </summary>
public class DebugMenu : MonoBehaviour {
	public PopupDialog confirmDialog;
	public GameObject chooseWrestlerRole;
	public Text neutralSelect;
	public Text faceSelect;
	public Text heelSelect;
	public Text skipTutorial;
	public Text scrollviewPerformanceTestResult;
	public Text fullBodyScaleTool;
	public Text reverseText;
	public Text dailySponsorReward;
	/// <summary>
	/// Static toggles flipped by the buttons below; being static, they keep their value after this
	/// menu object is disabled or destroyed.
	/// </summary>
	public static bool showFullBodyScaleParameter;
	public static bool showDailySponsorReward;
	/// <summary>
	/// Set by the gacha picker in OnForceGachaWrestler and stays set until replaced.
	/// </summary>
	public static WrestlerCard forceGachaWrestler = null;
	
	public InputField fansAmount;
	public InputField minWrestlerRange;
	public InputField maxWrestlerRange;
	public InputField matchNum;
	public InputField boutNum;
	public InputField addWrestlerLevels;
	public InputField snapshotIdInput;
	public InputField pvpUserId;
	public ProfilesScreen profilesScreen;
	/// <summary>
	/// Chosen by the alignment buttons and the role buttons; read by the wrestler pick filters, so
	/// an alignment must be selected before a role button opens the picker.
	/// </summary>
	private WrestlerAlignment wrestlerAlignment;
	private WrestlerRole role;

	/// <summary>
	/// State for the wrestler list performance test: Update accumulates loadTime while runningTest
	/// is true, and the picker filter counts loaded items in loadCount.
	/// </summary>
	float loadTime;
	int loadCount;
	bool runningTest = false;
	/// <summary>
	/// One messaging channel per PvP user id, filled by OnPvpChallengeOrig so a second challenge to
	/// the same id is ignored.
	/// </summary>
	Dictionary<string,WTChannel> channels = new Dictionary<string, WTChannel>();

	void Start() {
		// The meta game is created before anything reads MetaGame.meta or Dataset below.
		MetaGame.Create();

		// Restores the last used match and bout numbers saved by PlayBout, defaulting to 1 when
		// nothing is stored.
		matchNum.text = PlayerPrefs.GetInt("debug_match", 1).ToString();
		boutNum.text = PlayerPrefs.GetInt("debug_bout", 1).ToString();
		snapshotIdInput.text = PlayerPrefs.GetString("debug:lastSnapshot");
		// The opponent key includes the local user's unique id, so each local account remembers
		// its own last PvP opponent.
		pvpUserId.text = PlayerPrefs.GetString("debug:lastpvp:" + Dataset.userUniqueId);
	}

	void OnDestroy() {
	}

	void OnEnable() {
		// Runs every time the menu is shown: hides pending dialogs, clears the alignment highlight
		// and resets the fan and range inputs to their defaults.
		confirmDialog.Hide();
		chooseWrestlerRole.SetActive(false);
		neutralSelect.color = Color.white;
		faceSelect.color = Color.white;
		heelSelect.color = Color.white;
		fullBodyScaleTool.text = string.Format("Scale/Offset tool enabled: {0}", showFullBodyScaleParameter);
		fansAmount.text = "10";
		minWrestlerRange.text = "1";
		SetReverseText();
		UpdateSkipTutorialStatus();
	}

	public void OnAddWrestler() {
		// Picks a random definition key from the whole wrestler catalog and asks the server to add
		// it; the result is only logged.
		var ids = MetaGame.meta.wrestlers.Keys.ToArray();
		var id = ids.RandomElement();
		MetaGame.meta.userData.Execute("debug add wrestler",
			(Brameren.Json json) => { json.Name("id").Value(id); },
			(string err, Dictionary<string, ParseNode> res, List<DataChange> ch) => { Debug.Log("wrestler " + ((err == null) ? "added" : "NOT added")); }
		);
	}

	public void OnSkipTutorial() {
		// The label is refreshed only once the gate callback fires, so it shows the tutorial state
		// after the skip has been applied.
		MetaGame.tutorial.ClearGate(TutorialGate.Skip, delegate(bool ok) {
			UpdateSkipTutorialStatus();
		});
	}

	void UpdateSkipTutorialStatus() {
		skipTutorial.text = string.Format("Skip tutorial {0}", MetaGame.tutorial.skipTutorial);
	}

  public void PlayBout() {
	  PlayBout(null);
  }

	public void PlayBout(string withUserId) {
		// The inputs are 1-based and int.Parse throws on non-numeric text; BoutDef.Find receives
		// 0-based indexes, so match 1 bout 27 becomes Find(0, 26).
		int matchNr = int.Parse(matchNum.text);
		int boutNr = int.Parse(boutNum.text);
		PlayerPrefs.SetInt("debug_match", matchNr);
		PlayerPrefs.SetInt("debug_bout", boutNr);
		BoutDef boutDef = BoutDef.Find(matchNr - 1, boutNr - 1);

		// A user id is accepted only for a bout whose type is PvP; otherwise a dialog explains the
		// problem and no bout starts.
		if(!string.IsNullOrEmpty(withUserId) && boutDef.type != BoutType.PvP) {
			confirmDialog.Show("Not PvP!", "This bout is not a PvP bout! Try Match 1 bout 27!",
				() => {
					confirmDialog.Hide();
				});
		}
		else {
			// Static SquadSelection settings are set before StartBout so the squad screen uses
			// this bout, shows the power warning and ignores server errors.
			SquadSelection.boutDef = boutDef;
			SquadSelection.showPowerRequirementWarning = true;
			SquadSelection.ignoreServerErrors = true;
			MetaGame.meta.StartBout(boutDef, MetaGame.player.selectedTagTeam, true, withUserId, delegate (string err, Dictionary<string, ParseNode> res, List<DataChange> ch) { });
		}
	}

	public void AddWrestlerRange() {
		// The minimum must be a valid integer; the maximum is optional, and if it fails to parse
		// the range is just the single start id.
		int start = int.Parse(minWrestlerRange.text);
		int end = start;
		try {
			end = int.Parse(maxWrestlerRange.text);
		} catch(Exception e) {} // ignore

		// The upper bound is capped at catalog size plus one; with 20 wrestlers, min 3 and max 40
		// give end 21, so ids 3 through 21 are requested.
		if(end > MetaGame.meta.wrestlers.Count + 1)
			end = MetaGame.meta.wrestlers.Count + 1;

		// The inputs are cleared right away; the coroutine works on the parsed copies.
		StartCoroutine(AddWrestlersCo(start, end));
		minWrestlerRange.text = string.Empty;
		maxWrestlerRange.text = string.Empty;
	}

	IEnumerator AddWrestlersCo(int startIndex, int endIndex) {
		// Sends the ids in batches with one request in flight at a time; the builder lambda
		// advances the captured startIndex, and the outer loop depends on that to finish.
		while(startIndex < endIndex + 1) {
			bool done = false;
			MetaGame.meta.userData.Execute("debug add wrestler",
				(Brameren.Json json) => {
					json.Name("ids").BeginArray();
					// Adds at most 11 ids per request, since the loop breaks when i reaches 11;
					// ids 3 to 21 go out as 3 to 13 and then 14 to 21.
					for(int i = 0; startIndex < endIndex + 1; i++) {
						if(i > 10)
							break;
						json.Value(startIndex);
						startIndex++;
					}
					json.EndArray();
				},
				(string err, Dictionary<string, ParseNode> res, List<DataChange> ch) => { Debug.Log("wrestlers " + ((err == null) ? "added" : "NOT added")); done = true;}
			);
			// Waits a frame at a time until the server callback sets done, whether the batch
			// succeeded or failed.
			while(!done)
				yield return null;
		}
	}

	public void OnMaxOutWrestlerButton() {
		// PickWrestler is configured through static fields, so every opener resets callbacks and
		// flags that an earlier opener may have left set.
		MetaGame.screens.ShowTab("dlg_pickwrestler", delegate (GameObject go) {
			PickWrestler.filterCallback = null;
			PickWrestler.selectionCallback = MaxOutWrestler;
			PickWrestler.disabledFilterCallback = null;
			PickWrestler.compareWrestler = null;
			PickWrestler.showExpand = false;
			PickWrestler.showLockers = false;
			PickWrestler.lockerCallback = null;
			PickWrestler.headerText = "Select wrestler to max out";
		}, false, true);
	}

	/// <summary>
	/// Asks the server to max out the picked card, then returns to the tab that was shown before
	/// the picker.
	/// </summary>
	void MaxOutWrestler(WrestlerCard w) {
		MetaGame.meta.userData.Execute("debug max out wrestler",
		                               (Brameren.Json json) => { json.Name("id").Value(w.id); },
		                               (string err, Dictionary<string, ParseNode> res, List<DataChange> ch) => { 
			Debug.Log("wrestler " + ((err == null) ? "maxed" : "NOT maxed")); 
			MetaGame.screens.LoadPreviousTab();
		});
	}

	public void OnPrepareForPromotion() {
		MetaGame.screens.ShowTab("dlg_pickwrestler", delegate (GameObject go) {
			PickWrestler.filterCallback = null;
			PickWrestler.selectionCallback = PrepareWrestlerForPromotion;
			PickWrestler.disabledFilterCallback = null;
			PickWrestler.compareWrestler = null;
			PickWrestler.showExpand = false;
			PickWrestler.showLockers = false;
			PickWrestler.lockerCallback = null;
			PickWrestler.headerText = "Select wrestler to max out";
		}, false, true);
	}

	void PrepareWrestlerForPromotion(WrestlerCard w) {
		// maxxing out the wrestlers is not enough for promotion
		// as we need belts of the new tier to do so
		BeltDef belt = null;
		// Takes the first belt in the dictionary's enumeration order whose tier matches the
		// wrestler's current tier.
		foreach(KeyValuePair<int, BeltDef> kv in MetaGame.meta.belts) {
			if(belt == null && kv.Value.tier == w.def.tier)
				belt = kv.Value;
		}
		MetaGame.meta.userData.Execute("debug grant belt",
		                               (Brameren.Json json) => { json.Name("bid").Value(belt.id); },
		                               (string err, Dictionary<string, ParseNode> res, List<DataChange> ch) => { 
			Debug.Logf("belt granted");
			// The steps are chained: grant the belt, equip it on the wrestler, and max out only
			// once equipping reports back.
			MetaGame.meta.EquipBelt(w, belt, (bool ok) => {
				MaxOutWrestler(w);
			});
		});
	}

	public void OnAddWrestlerLevelsButton() {
		MetaGame.screens.ShowTab("dlg_pickwrestler", delegate (GameObject go) {
			PickWrestler.filterCallback = null;
			PickWrestler.selectionCallback = AddWrestlerLevels;
			PickWrestler.disabledFilterCallback = null;
			PickWrestler.compareWrestler = null;
			PickWrestler.showExpand = false;
			PickWrestler.showLockers = false;
			PickWrestler.lockerCallback = null;
			PickWrestler.headerText = "Select wrestler to max out";
		}, false, true);
	}

	void AddWrestlerLevels(WrestlerCard w) {
		MetaGame.meta.userData.Execute("debug add wrestler levels",
		                               (Brameren.Json json) => { json.Name("id").Value(w.id);
		                               // The level count is parsed from the input when the request
		                               // is built; non-numeric text makes int.Parse throw.
		                               json.Name("levels").Value(int.Parse(addWrestlerLevels.text)); },
		                               (string err, Dictionary<string, ParseNode> res, List<DataChange> ch) => { 
			Debug.Log("wrestler " + ((err == null) ? "levelled" : "NOT levelled")); 
			MetaGame.screens.LoadPreviousTab();
		});
	}

  public void OnForceGachaWrestler() {
	  MetaGame.screens.ShowTab("dlg_pickwrestler", delegate (UnityEngine.GameObject go) {
		  // Only Submission-role definitions of the currently selected alignment are offered;
		  // useDefs makes the picker list definitions rather than owned cards.
		  PickWrestler.filterCallback = delegate(WrestlerCard w) {
			  return w.alignment == wrestlerAlignment && w.def.role == WrestlerRole.Submission ;
		  };
		  PickWrestler.useDefs = true;
		  PickWrestler.selectionCallback = delegate(WrestlerCard selected) {
			 // Stores the pick for later use and switches the picker back to owned cards before
			 // leaving.
			 forceGachaWrestler = selected;
			 Debug.Log("DebugMenu: force gacha wrestlername: " + selected.def.nameEn + " tier " + selected.def.tier + " maxtier " + selected.def.maxTier);
			 PickWrestler.useDefs = false;
			 MetaGame.screens.LoadPreviousTab();
		  };
		  PickWrestler.disabledFilterCallback = null;
		  PickWrestler.compareWrestler = null;
		  PickWrestler.showExpand = false;
		  PickWrestler.showLockers = false;
		  PickWrestler.lockerCallback = null;
		  PickWrestler.defaultFilter = PickWrestlerFilter.Filter.Tier;
		  PickWrestler.headerText = "Select wrestler for Gacha";
	  }, false, true);
  }

	public void OnAddFans() {
		// Falls back to 10 fans and logs the exception when the input is not a number.
		int fans = 10;
		try { fans = int.Parse(fansAmount.text); } catch(Exception e) { Debug.LogErrorf(this, "/({0}): Exception e={1}", this, e); }

		MetaGame.screens.ShowTab("dlg_pickwrestler", delegate (GameObject go) {
			PickWrestler.filterCallback = delegate(WrestlerCard w) {
				// Excludes evo-type and tier 4 wrestlers from the list.
				return w.def.type != "evo" && w.def.tier != 4;
			};
			PickWrestler.selectionCallback = delegate(WrestlerCard selected) {
			 	// Fans are added to the card object directly; no server command is sent here.
			 	selected.fans += fans;
			 	MetaGame.screens.ShowTab("debug", null, false, true);
			};
		  	PickWrestler.disabledFilterCallback = null;
		  	PickWrestler.compareWrestler = null;
		  	PickWrestler.showExpand = false;
		  	PickWrestler.showLockers = false;
		  	PickWrestler.lockerCallback = null;
		  	PickWrestler.headerText = "Add fans for ...";
		  }, false, true);
	}

	public void OnPromoteWrestler() {
		MetaGame.screens.ShowTab("dlg_pickwrestler", delegate (GameObject go) {
			PickWrestler.filterCallback = (WrestlerCard w) => {
				return w.def.type != "evo" && w.def.tier != 4;
			};
			PickWrestler.selectionCallback = delegate(WrestlerCard selected) {
				try {
					// The card gets a very large xp value first so that promotion is attempted
					// from a fully experienced state, and it is promoted as Neutral.
					selected.xp = 100000000;
					MetaGame.meta.PromoteWrestler(selected, WrestlerAlignment.Neutral, (bool success, WrestlerCard promotedWrestler) => {
						MetaGame.screens.ShowTab("debug", null, false, true);
					});
				} catch(Exception e) { Debug.LogErrorf(this, "/({0}): Exception e={1}", this, e); }
			};
			PickWrestler.disabledFilterCallback = null;
			PickWrestler.compareWrestler = null;
			PickWrestler.showExpand = false;
			PickWrestler.showLockers = false;
			PickWrestler.lockerCallback = null;
			PickWrestler.headerText = "Do it! Just do it!";
		}, false, true);
	}

	public void OnMoney() {
		AddMoney(1000, 50000, delegate(string err) {
			Debug.Logf("1k gold and 50k cash added");
			MetaGame.screens.ShowTab("debug", null, false, true);
		});
	}
	/// <summary>
	/// Grants both currencies in one server command and passes its error string, null on success,
	/// to onComplete.
	/// </summary>
	public static void AddMoney(int gold, int cash, Action<string> onComplete) {
		MetaGame.meta.userData.Execute("debug add currency",
		                               (Brameren.Json json) => { json.Name("gold").Value(gold); json.Name("cash").Value(cash); },
		                               (string err, Dictionary<string, ParseNode> res, List<DataChange> ch) => {
			Debug.Logf("Debug add {0} gold and {1} cash: error: {2}", gold, cash, err);
			onComplete(err);
		});
	}
	public static void AddMoney(bool premium, int amount, Action<string> onComplete) {
		// Routes the amount to gold when premium, otherwise to cash: AddMoney(true, 500, cb) sends
		// gold 500 and cash 0.
		AddMoney(premium ? amount : 0, premium ? 0 : amount, onComplete);
	}

	public void OnSelectNeutralWrestler() {
		OnSelectAlignment(WrestlerAlignment.Neutral);
	}

	public void OnSelectHeelWrestler() {
		OnSelectAlignment(WrestlerAlignment.Heel);
	}

	public void OnSelectFaceWrestler() {
		OnSelectAlignment(WrestlerAlignment.Face);
	}

	/// <summary>
	/// Stores the alignment, highlights only its label in yellow and then reveals the role chooser
	/// as the next step.
	/// </summary>
	void OnSelectAlignment(WrestlerAlignment a) {
		wrestlerAlignment = a;
		neutralSelect.color = Color.white;
		faceSelect.color = Color.white;
		heelSelect.color = Color.white;
		if(a == WrestlerAlignment.Face)
			faceSelect.color = Color.yellow;
		else if(a == WrestlerAlignment.Heel)
			heelSelect.color = Color.yellow;
		else if(a == WrestlerAlignment.Neutral)
			neutralSelect.color = Color.yellow;
		chooseWrestlerRole.SetActive(true);
	}

	public void OnSelectRoleBrawler() {
		// Each role button stores the role and opens the picker directly, so the alignment chosen
		// just before applies.
		role = WrestlerRole.Brawler;
		OnAddSpecificWrestler();
	}

	public void OnSelectRoleSubmission() {
		role = WrestlerRole.Submission;
		OnAddSpecificWrestler();
	}

	public void OnSelectRolePowerhouse() {
		role = WrestlerRole.Powerhouse;
		OnAddSpecificWrestler();
	}

	public void OnToggleFullbodyScaleTool() {
		// Flips the static flag and updates the label to show the new state.
		showFullBodyScaleParameter = !showFullBodyScaleParameter;
		fullBodyScaleTool.text = string.Format("Scale tool enabled: {0}", showFullBodyScaleParameter);
		
		if(showFullBodyScaleParameter) {
			foreach (KeyValuePair<string, WrestlerDef> kvp in MetaGame.meta.wrestlers) {
				string def_id = kvp.Value.id;
				bool is_wrestler_owned = false;
				foreach(WrestlerCard w in MetaGame.player.wrestlers) {
					if(w.def.id == def_id) {
						is_wrestler_owned = true;
						break;
					}
				}
			}
		}
	}

	public void OnToggleDailySponsorReward() {
		// The rich text tag shows the state in red.
		showDailySponsorReward = !showDailySponsorReward;
		dailySponsorReward.text = string.Format("Daily sponsor reward enabled: <color=#FF0000>{0}</color>", showDailySponsorReward);
	}

	public void OnAddSpecificWrestler() {

		MetaGame.screens.ShowTab("dlg_pickwrestler", delegate (GameObject go) {
			// This accept-all filter is replaced by specificWrestlerFilter at the end of the setup
			// delegate, so the alignment and role filter is the one in effect.
			PickWrestler.filterCallback = (WrestlerCard w) => {
				return true;
			};
			PickWrestler.selectionCallback = delegate(WrestlerCard selected) {
				// Switches the picker back to owned cards before the request is sent for the
				// chosen definition id.
				PickWrestler.useDefs = false;
				MetaGame.meta.userData.Execute("debug add wrestler",
				                               (Brameren.Json json) => { json.Name("id").Value(selected.def.id); },
				                               (string err, Dictionary<string, ParseNode> res, List<DataChange> ch) => {
					Debug.Log("wrestler " + ((err == null) ? "added" : "NOT added")); 
					MetaGame.screens.ShowTab("debug", null, false, true);
				});
			};
			PickWrestler.useDefs = true;
			PickWrestler.compareWrestler = null;
			PickWrestler.disabledFilterCallback = null;
			PickWrestler.showExpand = false;
			PickWrestler.showLockers = false;
			PickWrestler.lockerCallback = null;
			PickWrestler.headerText = "Do it! Just do it!";
			PickWrestler.filterCallback = specificWrestlerFilter;
		}, false, true);
	}
	/// <summary>
	/// Keeps only wrestlers that match both the selected alignment and the selected role.
	/// </summary>
	bool specificWrestlerFilter(WrestlerCard w) {
		return w.alignment == wrestlerAlignment && w.def.role == role;
	}

	public void OnReverseFlow() {
		ScreenManager.reverseFlow = !ScreenManager.reverseFlow;
		SquadSelection.boutDef = null; // So it will reinitialize next time
		SetReverseText();
	}

	/// <summary>
	/// Shows which screen the bout flow starts from, based on the static ScreenManager.reverseFlow
	/// flag.
	/// </summary>
	void SetReverseText() {
		if(ScreenManager.reverseFlow)
			reverseText.text = "Starting with the SQUAD screen";
		else
			reverseText.text = "Starting with the MAP screen";
	}

	public void OnUnlock() {
		UnlockNextMatch(delegate() {
			MetaGame.screens.ShowTab("debug", null, false, true);
		});
	}

	/// <summary>
	/// Each round sends one unlock request and checks def.locked again, repeating until the match
	/// is unlocked; onComplete runs only then.
	/// </summary>
	public static void UnlockMatch(MatchDef def, Action onComplete) {
		if(def.locked) {
			Debug.Logf("DebugMenu UnlockMatch def={0}", def);
			UnlockNextMatch(delegate() {
				UnlockMatch(def, onComplete);
			});
		} else {
			onComplete();
		}
	}
	public static void UnlockNextMatch(Action onComplete) {
		MetaGame.meta.userData.Execute("debug unlock all matches",
									   (Brameren.Json json) => {; },
									   (string err, Dictionary<string, ParseNode> res, List<DataChange> ch) => {
			if(err != null) {
				Debug.LogErrorf("UnlockNextMatch err={0}", err);
			} else {
				Debug.Logf("next boss match unlocked");
			}
			// onComplete runs on success and on error alike, so callers continue even when the
			// unlock failed.
			onComplete();
		});
	}

	public void OnResetPlayersProfile() {
		// Tutorial flags are cleared before the confirmation dialog, so cancelling the reset does
		// not restore them.
		TutorialScreen.instance.ClearAllFlags();
		confirmDialog.Show("Reset", "Are you super sure you want to reset your progress?", delegate() {
			MetaGame.player.Reset(delegate() {
				confirmDialog.Hide();
				UpdateSkipTutorialStatus();
			});
		}, delegate() {
			confirmDialog.Hide();
		});
	}

	public void OnBelt() {
		MetaGame.screens.ShowTab("belts", delegate(GameObject go) {
			BeltsOverview.defsMode = true;
			// Subscribes to the belt overview's selection event; OnBeltSelected unsubscribes, so
			// each opening grants at most one belt.
			BeltsOverview.onSelected += OnBeltSelected;
		}, false, true);
	}

	void OnBeltSelected(BeltDef def) {
		// Unsubscribes before anything else so a later selection is not handled twice; a null
		// selection grants nothing.
		BeltsOverview.onSelected -= OnBeltSelected;
		if(def == null)
			return;
		MetaGame.meta.userData.Execute("debug grant belt",
    	                               (Brameren.Json json) => { json.Name("bid").Value(def.id); },
    	                               (string err, Dictionary<string, ParseNode> res, List<DataChange> ch) => {
    		Debug.Logf("belt granted");
			MetaGame.screens.LoadPreviousTab();
    	});
	}

	public void OnWrestlerListPerformanceTest() {
		loadCount = 0;
		loadTime = 0;
		runningTest = true;

		MetaGame.screens.ShowTab("dlg_pickwrestler", delegate (GameObject go) {
			PickWrestler.filterCallback = delegate(WrestlerCard w) {
				// Accepts the first 300 items the picker asks about; the 301st query stops the
				// timer and writes the result into the header.
				if(loadCount < 300) {
					loadCount++;
					return true;
				} else {
					// Once runningTest is false Update stops adding time and keeps the header
					// showing the final figures.
					runningTest = false;
					PickWrestler.headerText = string.Format("Result: Loadtime = {0} for {1} items",loadTime, loadCount);
					return false;
				}
			};
			PickWrestler.selectionCallback = delegate(WrestlerCard selected) {
				scrollviewPerformanceTestResult.text = string.Format("Result: Loadtime = {0} for {1} items",loadTime, loadCount);
				MetaGame.screens.ShowTab("debug", null, false, true);
			};
			PickWrestler.useDefs = true;
			PickWrestler.compareWrestler = null;
			PickWrestler.disabledFilterCallback = null;
			PickWrestler.showExpand = false;
			PickWrestler.showLockers = false;
			PickWrestler.lockerCallback = null;
			PickWrestler.headerText = "Select wrestler to see the result";
		}, false, true);
	}
	public void OnResetDailyRewardDate() {
		MetaGame.meta.userData.Execute("debug reset daily reward date",
			(Brameren.Json json) => { },
			(string err, Dictionary<string, ParseNode> res, List<DataChange> ch) => {
			}
		);
		// Also stores the short date string of DateTime(0), the earliest DateTime, under the local
		// last daily reward key, alongside the server reset above.
		PlayerPrefs.SetString("lastdailyreward", new DateTime(0).ToShortDateString());
	}

	public void OnLogoutOfFacebook() {
		MetaGame.meta.facebook.Logout();
	}

	public void OnTestFacebookShare() {
		ShareToFacebook.ShareWrestler(MetaGame.meta.wrestlers["1"], true, null);	
	}

	void Update() {
		// Adds each frame's duration while the test runs, so loadTime is the wall time between
		// starting the test and the filter rejecting an item.
		if(runningTest)
			loadTime += Time.deltaTime;
		// After a test has stopped, the header is rewritten every frame with the result.
		if(loadCount > 0 && !runningTest)
			PickWrestler.headerText = string.Format("Result: Loadtime = {0} for {1} items",loadTime, loadCount);
	}

	public void OnOpenSimulationMenu() {
		MetaGame.screens.ShowTab("simulation", null, false, true);
	}

	public void OnOpenVisualiseMenu() {
		MetaGame.screens.ShowTab("visualise", null, false, true);
	}

		public void OnOpenExportArt() {
		MetaGame.screens.ShowTab("exportart", null, false, true);
	}

	public void OnSwitchProfile() {
		// Hides this menu and shows the profile screen, which is initialized after it is
		// activated.
		gameObject.SetActive(false);
		profilesScreen.gameObject.SetActive(true);
		profilesScreen.Init();
	}

	public void OnCreateSnapshot() {
		// Puts the new snapshot id into the input and saves it so Start can restore it next time.
		MetaGame.player.CreateSnapshot(delegate(string snapshotId) {
			snapshotIdInput.text = snapshotId;
			PlayerPrefs.SetString("debug:lastSnapshot", snapshotId);
			Debug.Logf(this, "/({0}): OnCreateSnapshot snapshotId={1}", this, snapshotId);
		});
	}

	public void OnRestoreSnapshot() {
		// Restores whatever id is currently in the input field; the outcome is only logged.
		MetaGame.player.RestoreSnapshot(snapshotIdInput.text, delegate(bool success) {
			Debug.Logf(this, "/({0}): OnRestoreSnapshot success={1}, snapshotId={2}", this, success, snapshotIdInput.text);
		});
	}

	public void OnPvpChallenge() {
		// A PvP challenge first needs the Bout3Played tutorial gate cleared, so the tutorial is
		// skipped and the challenge starts from its callback.
		if(!MetaGame.tutorial.IsGateCleared(TutorialGate.Bout3Played)) {
			TutorialScreen.instance.OnSkip(false, () => {
				StartPvPChallenge();
			});
		} else {
			StartPvPChallenge();
		}
	}

	void StartPvPChallenge() {
		var userId = pvpUserId.text;
		// An empty id does nothing; otherwise the id is saved under this user's key before the
		// bout starts.
		if(string.IsNullOrEmpty(userId))
			return;
		PlayerPrefs.SetString("debug:lastpvp:" + Dataset.userUniqueId, userId);
		PlayBout(userId);
	}

	public void OnPvpClear() {
		var userId = pvpUserId.text;
		if(string.IsNullOrEmpty(userId))
			return;
		// Opens a channel to the given user only to reset it; the handler is attached before
		// OpenChannel so the ready event is not missed.
		var channel = WTChannel.CreateChannel(MetaGame.meta.messenger, userId, true);
		channel.onReady += delegate {
			channel.ResetChannel();
			channel.CloseChannel();
		};
		channel.OpenChannel();
	}

	public void OnPvpChallengeOrig() {
		var userId = pvpUserId.text;
		if(string.IsNullOrEmpty(userId))
			return;
		// Returns early if a channel for this user already exists in channels.
		if(channels.ContainsKey(userId)) {
			return;
		}
		PlayerPrefs.SetString("debug:lastpvp:" + Dataset.userUniqueId, userId);
		var channel = WTChannel.CreateChannel(MetaGame.meta.messenger, userId, true);
		// The channel is recorded before opening so repeated taps cannot create a second one for
		// the same id.
		channels[userId] = channel;

		channel.onReady += delegate {
			Debug.Logf("WT: ready! intr:{0}, send:{1}, recv:{2}, from:{3}, to:{4}, last from us: {7}, handshaking:{5}, should accept:{6}",
				channel.IsInTransmission(),
				channel.IsSending(), channel.IsReceiving(), channel.GetFrom(), channel.GetTo(),
				channel.IsHandshaking(), channel.ShouldAcceptSession(), channel.IsLastTransmissionFromUs());
		};
		channel.onSessionData += delegate(bool ours, string data) {
			Debug.Logf("WT: session data {0}: {1}", ours ? "sent" : "received", data);
		};
		channel.onTransmissionStarted += delegate(bool ours) {
			Debug.Logf("WT: transmission started by {0}", ours ? "us" : "them");
		};
		channel.onTransmissionEnded += delegate(bool ours) {
			Debug.Logf("WT: transmission ended by {0}", ours ? "us" : "them");
		};
		channel.onTransmissionData += delegate(bool ours, string data) {
			Debug.Logf("WT: transmission data {0}: {1}", ours ? "sent" : "received", data);
		};
		// All handlers only log channel state and traffic; the channel is opened after they are
		// attached.
		channel.OpenChannel();
	}
}
