/*
 * Drives a debug screen for setting up and launching automated play simulations. The editable
 * state is a comma-separated wrestler id field, per-slot level sliders, trial and continue
 * sliders, a start/end bout range and a scenario index. ReadSettings gathers these into a
 * SimulationSettings object, which is passed to Simulation.instance.StartSimulation and also
 * stored in PlayerPrefs as a one-row CSV. On enable it waits for MetaGame, then either leaves an
 * existing simulation to continue, advances a static preset series, or restores the saved
 * settings. Edits to ids or slots rebuild the player's roster and tag team asynchronously,
 * counting pending rebuilds so only the last one to finish saves and refreshes the UI.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using UnityEngine.UI;
using IO = System.IO;
using System.Text;
using UEObject = UnityEngine.Object;

// Yuk
using EditorMatchDef = MatchDef;
using EditorMetaGame = MetaGame;
using EditorPlayer = Player;
using EditorRng = Rng;
using EditorRoundResult = Simulation.RoundResults;
using EditorSimulation = Simulation;
using EditorSimulationMenu = SimulationMenu;
using EditorSimulationSettings = SimulationSettings;
using EditorWrestlerCard = WrestlerCard;

public class SimulationMenu : MonoBehaviour
{
  /// <summary>
  /// One entry per team slot. Its length sets how many ids TeamChanged and the id parsers place
  /// into slots, and it is indexed in parallel with MetaGame.player.selectedTagTeam.wrestlers.
  /// </summary>
  public WrestlerComponents[] wrestlerComponents;

  [System.Serializable]
  public class WrestlerComponents
  {
    public WrestlerContainer wrestler;
    public Slider levelSlider;
  }
  public Text numTrialsText;
  public Slider numTrialsSlider;
  public Toggle abilitiesToggle;
  public InputField maxContinuesInput;
  public Slider maxContinuesSlider;
  public Button simulateButton;

  public Text startBoutText;
  public Text endBoutText;

  public Text scenarioText;

  public InputField presetNameInput;
  public Text presetText;
  public InputField wrestlerIdsInput;

  private BoutDef startBout = null;
  private BoutDef endBout = null;

  /// <summary>
  /// Index into AllScenarios; wrapped by the next/previous handlers and set by name when settings
  /// load.
  /// </summary>
  private int scenarioIdx;

  /// <summary>
  /// Callbacks from UpdateSettingsAndTeamFromIds calls that finished while other rebuilds were
  /// still pending; they run and are cleared once updatesInProgress returns to zero.
  /// </summary>
  private Action onAllUpdatesComplete;
  /// <summary>
  /// Number of UpdateSettingsAndTeamFromIds team rebuilds started but not yet finished.
  /// </summary>
  private int updatesInProgress;

  delegate void Callback(bool ok);
  /// <summary>
  /// Slot whose pick dialog is open; OnWrestlerSelected writes the chosen card into it.
  /// </summary>
  WrestlerContainer currentSlot;

  private const string profileTeamShortId = "sim";
  /// <summary>
  /// PlayerPrefs key under which SaveSettings stores the CSV text and LoadSettings reads it back.
  /// </summary>
  private const string profileSettingsShortId = "simstg";

  /// <summary>
  /// Static, so the series and its position outlive this component being disabled and enabled
  /// again.
  /// </summary>
  private static SimulationSeries runSeries = null;
  private static int seriesNumber = 0;

  private static SimulationScenarioBase[] allScenarios = null;
  /// <summary>
  /// Ensures MetaGame exists, then defers setup to a coroutine that waits until it is ready.
  /// </summary>
  void OnEnable()
  {
    MetaGame.Create();

    StartCoroutine (Initialize ());
  }

  IEnumerator Initialize()
  {
    // Waits one frame, then until MetaGame.ready, then one more frame before touching screens or
    // player data.
    yield return null;

    while (!MetaGame.ready)
      yield return null;

    yield return null;

    // With no screen stack, seeds one that ends on this screen, with the debug and start screens
    // beneath it.
    if (!MetaGame.screens.HaveStack()) {
      MetaGame.screens.PushStack("startscreen");
      MetaGame.screens.PushStack("debug");
      MetaGame.screens.PushStack("simulation");
    }

    // A false ContinueSimulating means no run is continuing: the next series preset starts if
    // there is one, otherwise the saved settings are loaded and the team UI refreshed.
    if (Simulation.Exists) {
      if (!Simulation.instance.ContinueSimulating ()) {
        if (runSeries) {
          if (!StartNextSimulationInSeries ()) {
            LoadSettings (ok => {
              TeamChanged ();
            });
          }
        } else {
          LoadSettings (ok => {
            TeamChanged ();
          });
        }
      }
    } else {
      LoadSettings (ok => {
        TeamChanged ();
      });
    }
  }

  /// <summary>
  /// Loaded once from the SimulationScenarios Resources path and cached statically; scenarioIdx
  /// indexes this array's order.
  /// </summary>
  public static SimulationScenarioBase[] AllScenarios
  {
    get {
      if (allScenarios == null) {
        allScenarios = Resources.LoadAll<SimulationScenarioBase>("SimulationScenarios");
      }
      return allScenarios;
    }
  }

  /// <summary>
  /// Linear search by asset name; returns the first match, or null if no scenario has that name.
  /// </summary>
  public static SimulationScenarioBase GetScenario(string name)
  {
    for (var i = 0; i < AllScenarios.Length; i++) {
      if (AllScenarios [i].name == name) {
        return AllScenarios [i];
      }
    }
    return null;
  }
  /// <summary>
  /// Mirrors the player's current tag team into the slot widgets and the id text, then updates
  /// slider ranges and the simulate button.
  /// </summary>
  void TeamChanged()
  {

    string[] ids = wrestlerIdsInput.text.Split (",".ToCharArray());
    // Padded with nulls so every slot index can be written; ids past the slot count are kept, so
    // "1,2,3,4" with three slots stays four entries long.
    while (ids.Length < wrestlerComponents.Length) {
      ids = ArrayEx.Add (ids, null);
    }
    for (int i = 0; i < wrestlerComponents.Length; i++) {
      var wrestler = MetaGame.player.selectedTagTeam.wrestlers [i];
      wrestlerComponents [i].wrestler.SetWrestler (wrestler, true);
      ids [i] = wrestler == null ? null : wrestler.def.id;
    }
    string newIds = ArrayEx.JoinStrings (ids, ",");
    if (wrestlerIdsInput.text != newIds) {
      wrestlerIdsInput.text = newIds;
    }

    SetupWrestlerLevelSliders ();
    // The simulate button is usable only when every tag team position holds a wrestler.
    simulateButton.interactable = true;
    for (int i = 0; i < MetaGame.player.selectedTagTeam.wrestlers.Length; ++i) {
      if (MetaGame.player.selectedTagTeam.wrestlers [i] == null) {
        simulateButton.interactable = false;
      }
    }
  }

  /// <summary>
  /// Parses the typed ids by position: slot i shows the def for the i-th trimmed id, or an empty
  /// slot if that id is absent or unknown, so " 5,x" with three slots shows def 5 then two empty
  /// slots. The roster rebuild follows.
  /// </summary>
  public void OnWrestlerIdsChanged()
  {
    var ids = wrestlerIdsInput.text.Split (",".ToCharArray());
    for (int i = 0; i < wrestlerComponents.Length; ++i) {
      WrestlerDef wrestler = null;
      if (i < ids.Length) {
        var id = ids [i].Trim();
        if (MetaGame.meta.wrestlers.ContainsKey(id)) {
          wrestler = WrestlerDef.FindById (id);
        }
      }
      if (wrestler == null) {
        wrestlerComponents [i].wrestler.SetWrestler (null, true);
      }
      else {
        // This works around the player adding the same wrestler twice
        wrestlerComponents [i].wrestler.SetWrestler (new WrestlerCard (null, wrestler), true);
      }
    }

    UpdateSettingsAndTeamFromIds ();
  }

  /// <summary>
  /// Each slot button opens the picker for its fixed slot index 0, 1 or 2.
  /// </summary>
  public void OnChangeTeamSlot1()
  {
    OnTagTeamWrestlerSelection (0, wrestlerComponents [0].wrestler);
  }
  public void OnChangeTeamSlot2()
  {
    OnTagTeamWrestlerSelection (1, wrestlerComponents [1].wrestler);
  }
  public void OnChangeTeamSlot3()
  {
    OnTagTeamWrestlerSelection (2, wrestlerComponents [2].wrestler);
  }
    
  /// <summary>
  /// Picker filter that admits every card.
  /// </summary>
  bool PickFilter(EditorWrestlerCard w)
  {
    return true;
  }

  /// <summary>
  /// Picker callback: fills currentSlot, rewrites the id text from all slots' selected cards, then
  /// rebuilds the team and returns to the previous tab once that rebuild finishes or fails.
  /// </summary>
  void OnWrestlerSelected(EditorWrestlerCard w)
  {
    currentSlot.SetWrestler (w, true);

    // Pads the id list to the slot count; an empty slot leaves its id empty.
    var ids = wrestlerIdsInput.text.Split (",".ToCharArray());
    while (ids.Length < wrestlerComponents.Length) {
      ids = ArrayEx.Add (ids, null);
    }
    for (int i = 0; i < wrestlerComponents.Length; ++i) {
      var component = wrestlerComponents[i];
      ids [i] = component.wrestler.selectedCard == null ? null : component.wrestler.selectedCard.def.id.ToString ();
    }
    wrestlerIdsInput.text = ArrayEx.JoinStrings (ids, ",");

    UpdateSettingsAndTeamFromIds (() => MetaGame.screens.LoadPreviousTab ());
  }

  /// <summary>
  /// Rebuilds the player's roster from the id text and slot levels. Each call bumps
  /// updatesInProgress, and only the completion that brings it back to zero saves settings, runs
  /// TeamChanged and flushes queued callbacks: with two overlapping calls, the first completion
  /// drops the count from 2 to 1 and queues its onComplete, and the second drops it to 0 and runs
  /// both.
  /// </summary>
  void UpdateSettingsAndTeamFromIds(Action onComplete = null)
  {
      ++updatesInProgress;
      var wrestlerInfo = new List<KeyValuePair<WrestlerDef, int>>();
      var ids = wrestlerIdsInput.text.Split(",".ToCharArray());
      bool ok = true;
      for (int i = 0; i < ids.Length; ++i) {
        var id = ids[i].Trim();
        if (MetaGame.meta.wrestlers.ContainsKey(id)) {
          var wrestlerDef = WrestlerDef.FindById(id);
          // Ids past the slider count default to level 1.
          var level = 1;
          if (i < wrestlerComponents.Length) {
            level = (int)wrestlerComponents[i].levelSlider.value;
          }
          wrestlerInfo.Add(new KeyValuePair<WrestlerDef, int>(wrestlerDef, level));
        }
        else {
          // An unknown id aborts the whole rebuild: the counter is undone and onComplete runs at
          // once, leaving the team unchanged.
          Debug.LogWarningf(this, "({0}): Failed to find wrestler: {1}", this, id);
          ok = false;
          --updatesInProgress;
          if (onComplete != null) {
            onComplete();
          }
          break; // No point reading the rest. This will keep output manageable when entering wrestler IDs.
        }
      }

      if (ok) {
        ResetTeam(wrestlerInfo, 
          () => { // Don't do these immediately as the team may not be valid yet.
            var self = this;
            if (--self.updatesInProgress == 0) {
              SaveSettings();
              TeamChanged();
              if (onComplete != null) {
                onComplete();
              }
              // Callbacks queued by earlier completions run after this call's own onComplete and
              // are then cleared.
              if (onAllUpdatesComplete != null) {
                onAllUpdatesComplete();
                onAllUpdatesComplete = null;
              }

            }
            else if (onComplete != null) {
              onAllUpdatesComplete += onComplete;
            }

          }
        );
      }
  }

  /// <summary>
  /// Rebuilds the team from stored settings, whose ids and levels are read as parallel arrays.
  /// </summary>
  public static void ResetTeam(EditorSimulationSettings settings, Action onComplete)
  {
    ResetTeam(settings.wrestlerIds, settings.wrestlerLevels, onComplete);
  }
  /// <summary>
  /// Resolves each id to its def, paired with the level at the same index, so wrestlerLevels must
  /// be at least as long as wrestlerIds. The first unknown id logs a warning, calls onComplete and
  /// skips the reset.
  /// </summary>
  public static void ResetTeam(string[] wrestlerIds, int[] wrestlerLevels, Action onComplete)
  {
    var wrestlerInfo = new List<KeyValuePair<WrestlerDef, int>>();
    bool ok = true;
    for (int i = 0; i < wrestlerIds.Length; ++i) {
      var id = wrestlerIds[i];
      var level = wrestlerLevels[i];
      if (MetaGame.meta.wrestlers.ContainsKey(id)) {
        var wrestlerDef = WrestlerDef.FindById(id);
        wrestlerInfo.Add(new KeyValuePair<WrestlerDef, int>(wrestlerDef, level));
      }
      else {
        Debug.LogWarningf("Failed to find wrestler: {0}", id);
        ok = false;
        onComplete();
        break; // No point reading the rest. This will keep output manageable when entering wrestler IDs.
      }
    }
    if (ok) {
      ResetTeam(wrestlerInfo, onComplete);
    }
  }
  /// <summary>
  /// Replaces the player's wrestlers with the given defs and levels. Once that finishes, it forms
  /// the tag team from the player's cards for the first three defs; entries beyond the third are
  /// passed to Player.Reset but not placed in the team.
  /// </summary>
  static void ResetTeam(List<KeyValuePair<WrestlerDef, int>> wrestlers, Action onComplete)
  {
    // With fewer than three wrestlers the team is left as it is and onComplete is called at once.
    if (wrestlers.Count >= 3) {
      MetaGame.player.Reset(wrestlers,
        () => {
          MetaGame.player.selectedTagTeam.Reset(
            MetaGame.player.FindWrestlerByDef(wrestlers[0].Key.id).id,
            MetaGame.player.FindWrestlerByDef(wrestlers[1].Key.id).id,
            MetaGame.player.FindWrestlerByDef(wrestlers[2].Key.id).id);
          onComplete();
        }
      );
    }
    else {
      onComplete();
    }
  }

  /// <summary>
  /// Opens the wrestler picker tab and applies the picker's settings in the tab's load callback.
  /// The chosen card reaches its slot through currentSlot.
  /// </summary>
  public void OnTagTeamWrestlerSelection(int slotindex, WrestlerContainer containerSlot)
  {
    currentSlot = containerSlot;
    MetaGame.screens.ShowTab("dlg_pickwrestler", go => {
      PickWrestler.filterCallback = PickFilter;
      PickWrestler.disabledFilterCallback = null;
      PickWrestler.selectionCallback = OnWrestlerSelected;
      PickWrestler.headerText = string.Format("Select a wrestler ");
      PickWrestler.cautionAboutTeams = true;
      PickWrestler.pickEmpty = false;
      PickWrestler.compareWrestler = containerSlot.selectedCard;

      // The next two properties will be overwritten when PickWrestler.Load() is run
      PickWrestler.showExpand = false;
      PickWrestler.showLockers = false;
      PickWrestler.lockerCallback = null;
      PickWrestler.useDefs = true;
      PickWrestler.defaultFilter = (PickWrestlerFilter.Filter) MetaGame.player.filterSelection.tagTeamFilter;
      // Remembers the picker's last filter on the player as its integer value, so defaultFilter
      // above restores it next time.
      PickWrestler.filterChangedCallback = (newFilter, inverted) => {
        MetaGame.player.filterSelection.tagTeamFilter = (int) newFilter;
      };
    }, false, true);
  }
  public Action onTeamChange{get;set;}

  /// <summary>
  /// Caps each level slider at its tag team wrestler's maxLevel, or at 50 for an empty slot, and
  /// pulls an out-of-range value down to the cap.
  /// </summary>
  private void SetupWrestlerLevelSliders()
  {
    for (int i = 0; i < wrestlerComponents.Length; ++i) {
      var slider = wrestlerComponents[i].levelSlider;
      slider.maxValue = MetaGame.player.selectedTagTeam.wrestlers[i] !=null?
        MetaGame.player.selectedTagTeam.wrestlers[i].maxLevel : 50;
      if (slider.value > slider.maxValue) {
        slider.value = slider.maxValue;
      }
    }
  }

  /// <summary>
  /// Steps to the following bout, crossing into the first bout of the next match; at the very last
  /// bout it returns the input unchanged.
  /// </summary>
  BoutDef TryFindNextBout(BoutDef boutDef)
  {
    if (boutDef.next != null) {
      boutDef = boutDef.next;
    }
    else {
      if (boutDef.match.next != null) {
        boutDef = boutDef.match.next.bouts[0];
      }
    }
    return boutDef;
  }
  /// <summary>
  /// Steps to the preceding bout, crossing into the last bout of the previous match; at the very
  /// first bout it returns the input unchanged.
  /// </summary>
  BoutDef TryFindPrevBout(BoutDef boutDef)
  {
    if (boutDef.prev != null) {
      boutDef = boutDef.prev;
    }
    else {
      if (boutDef.match.prev != null) {
        boutDef = boutDef.match.prev.bouts[boutDef.match.prev.bouts.Count - 1];
      }
    }
    return boutDef;
  }

  public void OnNextScenario()
  {
    // Wraps around: with 4 scenarios, index 3 goes to 0.
    scenarioIdx = (scenarioIdx + 1) % AllScenarios.Length;
    scenarioText.text = AllScenarios [scenarioIdx].name;
  }
  public void OnPreviousScenario()
  {
    // Adding Length before subtracting keeps the operand non-negative, so index 0 of 4 goes to 3
    // rather than -1.
    scenarioIdx = (scenarioIdx + AllScenarios.Length - 1) % AllScenarios.Length;
    scenarioText.text = AllScenarios [scenarioIdx].name;
  }
  public void OnNextStartBout()
  {
    startBout = TryFindNextBout(startBout);
    // Moving the start past the end drags the end along with it.
    CheckBoutOrder(changeEnd:true);
    SetBoutText();
  }
  public void OnPreviousStartBout()
  {
    startBout = TryFindPrevBout(startBout);
    CheckBoutOrder(changeEnd:true);
    SetBoutText();
  }
  public void OnNextEndBout()
  {
    endBout = TryFindNextBout(endBout);
    // Moving the end before the start drags the start back to it.
    CheckBoutOrder(changeEnd:false);
    SetBoutText();
  }
  public void OnPreviousEndBout()
  {
    endBout = TryFindPrevBout(endBout);
    CheckBoutOrder(changeEnd:false);
    SetBoutText();
  }

  /// <summary>
  /// Orders bouts by match id, then bout id. When the start is after the end, the side not being
  /// edited snaps to the edited one: start Match 2 Bout 3 with end Match 2 Bout 1 and changeEnd
  /// true sets the end to Match 2 Bout 3.
  /// </summary>
  void CheckBoutOrder(bool changeEnd)
  {
    if (startBout.matchId > endBout.matchId || (startBout.matchId == endBout.matchId && startBout.boutId > endBout.boutId)) {
      if (changeEnd) {
        endBout = startBout;
      }
      else {
        startBout = endBout;
      }
    }
  }

  void SetBoutText()
  {
    SetBoutText(startBoutText, startBout);
    SetBoutText(endBoutText, endBout);
  }

  void SetBoutText(Text text, BoutDef bout)
  {
    // Ids are zero-based internally and shown one-based: matchId 0 with boutId 2 displays as
    // "Match 1, Bout 3".
    text.text = string.Format("Match {0}, Bout {1}: {2}", bout.matchId + 1, bout.boutId + 1, bout.nameEn);
  }

  /// <summary>
  /// Advances the static series position before reading it, then starts that preset with its own
  /// trial and continue counts. Returns false once the position passes the last preset: with 3
  /// presets, position 2 becomes 3 and nothing starts.
  /// </summary>
  bool StartNextSimulationInSeries()
  {
    ++seriesNumber;
    if (seriesNumber >= runSeries.presets.Length) {
      return false;
    }
    var settings = runSeries.presets [seriesNumber];

    Simulation.instance.StartSimulation (settings , settings.numTrials, settings.maxContinues);

    return true;
  }

  public void OnSimulateButton()
  {
    // Settings are saved before validation, so even a rejected bout range is persisted.
    SaveSettings();

    // Keeps the simulation running while the application is not focused.
    Application.runInBackground = true;

    if (startBout.matchId > endBout.matchId || (startBout.matchId == endBout.matchId && startBout.boutId > endBout.boutId)) {
      Debug.LogErrorf(this, "({0}): start match/bout is later than end match/bout", this);
      return;
    }

    // Sets each tag team wrestler's xp from the level slider at the same index before the run
    // starts.
    int i = 0;
    foreach (var slider in wrestlerComponents) {
      InitialiseWrestler(MetaGame.player.selectedTagTeam.wrestlers[i],
                         slider.levelSlider);
      ++i;
    }

    Simulation.instance.StartSimulation(
      ReadSettings(),
      (int) numTrialsSlider.value,
      (int) maxContinuesSlider.value);
  }

  /// <summary>
  /// Level 1 maps to 0 xp, and a level n above 1 takes the xp of levels[n-2], so level 3 reads
  /// levels[1].xp.
  /// </summary>
  private void InitialiseWrestler(EditorWrestlerCard w, Slider levelSlider)
  {
    w.xp = (levelSlider.value == 1) ? 
      0 : w.levelsCurve.levels [(int)levelSlider.value-2].xp;
  }
  
  /// <summary>
  /// Serialises the current UI state, via ReadSettings, into one CSV row and stores it in
  /// PlayerPrefs.
  /// </summary>
  void SaveSettings()
  {
    var csv = SettingsToCSV();
    PlayerPrefs.SetString(profileSettingsShortId, csv.ToString());
  }

  EditorSimulationSettings ReadSettings()
  {
    var settings = MakeSettings();
    return ReadSettings(settings);
  }

  /// <summary>
  /// The id count comes from the text field, not the slot count. Ids past the sliders get level 1,
  /// and ids are copied untrimmed.
  /// </summary>
  EditorSimulationSettings ReadSettings(EditorSimulationSettings settings)
  {
    string[] ids = wrestlerIdsInput.text.Split(",".ToCharArray());
    settings.wrestlerLevels = new int[ids.Length];
    settings.wrestlerIds = new string[ids.Length];
    for (int i = 0; i < ids.Length; ++i) {
      settings.wrestlerLevels [i] = (i < wrestlerComponents.Length) ? (int)wrestlerComponents [i].levelSlider.value : 1;
      settings.wrestlerIds [i] = ids[i];
    }
    settings.numTrials = (int) numTrialsSlider.value;
    settings.startMatchId = startBout.matchId;
    settings.startBoutId = startBout.boutId;
    settings.endMatchId = endBout.matchId;
    settings.endBoutId = endBout.boutId;
    settings.maxContinues = (int) maxContinuesSlider.value;
    settings.scenario = AllScenarios [scenarioIdx].name;
    settings.reportAbilitiesDamage = abilitiesToggle.isOn;
    settings.name = presetText.text;
    return settings;
  }

  /// <summary>
  /// Writes one data row whose columns are numbered per wrestler (w0Id, w0Level, w1Id, ...) and
  /// whose match and bout numbers are shifted to one-based; LoadSettingsFromCSV reverses the shift.
  /// </summary>
  Brameren.CSVWriter SettingsToCSV()
  {
    var settings = ReadSettings();
    var csv = new Brameren.CSVWriter();
    csv.NewLine();
    for (int i = 0; i < settings.wrestlerIds.Length; ++i) {
      csv.Set(String.Format("w{0}Id", i), settings.wrestlerIds[i]);
      csv.Set(String.Format("w{0}Level", i), settings.wrestlerLevels[i]);
    }
    csv.Set("numTrials", settings.numTrials);
    csv.Set("reportAbilitiesDamage", settings.reportAbilitiesDamage);

    csv.Set("startMatch", settings.startMatchId+1);
    csv.Set("startBout", settings.startBoutId+1);
    csv.Set("endMatch", settings.endMatchId+1);
    csv.Set("endBout", settings.endBoutId+1);
    csv.Set("maxContinues", settings.maxContinues);
    csv.Set("scenarioName", settings.scenario);
    return csv;
  }

  void SaveSettingsAsAsset(string assetPath)
  {
  }

  /// <summary>
  /// Restores from PlayerPrefs when a CSV string is stored, otherwise from the MakeSettings
  /// defaults; both paths end in LoadSettings(settings, cb).
  /// </summary>
  void LoadSettings(Callback cb)
  {
    var csvSettings = PlayerPrefs.GetString(profileSettingsShortId);
    if (!string.IsNullOrEmpty(csvSettings)) {
      var csvReader = Brameren.CSVReader.LoadFromString(csvSettings);
      LoadSettingsFromCSV(csvReader, cb);
    } else {
      var settings = MakeSettings();
      LoadSettings(settings, cb);
    }
  }

  /// <summary>
  /// First runs a "debug add wrestler" user-data command for each stored id the player does not own
  /// yet. Then, whether or not that succeeded, it resets the team and pushes the settings into the
  /// UI; cb receives true only when the command reported no error.
  /// </summary>
  void LoadSettings(EditorSimulationSettings settings, Callback cb)
  {
    
    EditorMetaGame.meta.userData.Execute("debug add wrestler", json =>
      {
        json.Name("ids").BeginArray();
        for (int i = 0; i < settings.wrestlerIds.Length; ++i) {
          if (EditorMetaGame.player.FindWrestlerByDef(settings.wrestlerIds[i]) == null) {
            json.Value(settings.wrestlerIds[i]);
          }
        }
        json.EndArray();
      },
      (error, results, changes) => {
        Debug.Log("wrestlers " + (error == null ? "added" : "NOT added"));
        ResetTeam(settings,
          () => TeamChanged());
        wrestlerIdsInput.text = String.Join(",", settings.wrestlerIds);
        for (int i = 0; i < wrestlerComponents.Length; ++i) {
          wrestlerComponents [i].levelSlider.value = (float)settings.wrestlerLevels [i];
        }
        numTrialsSlider.value = settings.numTrials;
        abilitiesToggle.isOn = settings.reportAbilitiesDamage;

        startBout = BoutDef.Find(settings.startMatchId, settings.startBoutId);
        endBout = BoutDef.Find(settings.endMatchId, settings.endBoutId);
        maxContinuesSlider.value = settings.maxContinues;
        SetBoutText(startBoutText, startBout);
        SetBoutText(endBoutText, endBout);

        scenarioText.text = settings.scenario;
        // Picks the index by name, and with duplicate names the last match wins. An unknown name
        // leaves scenarioIdx as it was, while the text still shows the stored name.
        for (int i = 0; i < AllScenarios.Length; ++i) {
          if (AllScenarios [i].name == settings.scenario) {
            scenarioIdx = i;
          }
        }

        cb(error == null);
      });
  }

  /// <summary>
  /// Defaults are three wrestlers with ids "1", "2" and "3" at level 1, plus the LinearScenario
  /// scenario; other fields keep SimulationSettings' initial values.
  /// </summary>
  static EditorSimulationSettings MakeSettings()
  {
    var settings = ScriptableObject.CreateInstance<SimulationSettings>();
    settings.wrestlerIds = new string[3];
    settings.wrestlerLevels = new int[3];
    for (int i = 0; i < settings.wrestlerIds.Length; ++i) {
      settings.wrestlerIds[i] = (i+1).ToString();
      settings.wrestlerLevels [i] = 1;
    }

    settings.scenario = "LinearScenario";
    return settings;
  }

  /// <summary>
  /// Reads the first data row; missing columns return the supplied defaults instead of failing.
  /// </summary>
  void LoadSettingsFromCSV(Brameren.CSVReader csv, Callback cb)
  {
    var settings = MakeSettings();
    csv.ignoreMissingColumns = true;
    csv.NextLine();

    // Counts wrestlers by consecutive w{n}Id columns and stops at the first absent one, so a gap
    // ends the list.
    int numWrestlers = 0;
    while (csv.Get(String.Format("w{0}Id", numWrestlers), (string) null) != null) {
      ++numWrestlers;
    }
    settings.wrestlerIds = new string[numWrestlers];
    settings.wrestlerLevels = new int[numWrestlers];
    for (int i = 0; i < numWrestlers; ++i) {
      csv.Get(String.Format("w{0}Level", i), out settings.wrestlerLevels [i], 0);
      settings.wrestlerIds[i] = csv.Get(String.Format("w{0}Id", i), string.Empty);
      // An empty id falls back to its one-based slot number, as in MakeSettings.
      if (string.IsNullOrEmpty(settings.wrestlerIds[i])) {
        settings.wrestlerIds[i] = (i+1).ToString();
      }
    }
    csv.Get("numTrials", out settings.numTrials, 0);
    csv.Get("reportAbilitiesDamage", out settings.reportAbilitiesDamage, false);
    csv.Get("startMatch", out settings.startMatchId, 0);
    csv.Get("startBout", out settings.startBoutId, 0);
    csv.Get("endMatch", out settings.endMatchId, 0);
    csv.Get("endBout", out settings.endBoutId, 0);
    // Stored numbers are one-based; a missing column reads 0 and so becomes -1 here.
    settings.startMatchId -= 1;
    settings.startBoutId -= 1;
    settings.endMatchId -= 1;
    settings.endBoutId -= 1;
    csv.Get("maxContinues", out settings.maxContinues, 0);
    settings.scenario = csv.Get("scenarioName", string.Empty);
    LoadSettings(settings, cb);
  }
}
