/*
 * Runs a map screen that shows one match location at a time, with one button per bout type and a
 * widget describing the chosen bout. When enabled, it waits for MetaGame to be ready and then
 * picks a match. That is the player's next unlocked match, unless the remembered static
 * currentMatch still applies. SetMatch rebuilds every button's state, places the buttons from a
 * child layout, and picks a default button. Selecting a button dispatches by bout type to a
 * handler that fills the widget and writes SquadSelection.boutDef, which the right-side button
 * callback later reads. The static match and bout-type fields persist across re-enables, and
 * Update refreshes the daily event timer about once a second.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Map : MonoBehaviour
{
	public MapSelectedWidget selectedWidget;
	public MapButton[] mapButtons;

	[Header("Map overlay")]
	public Text mapName;
	public Text mapNameLocked;
	public Button previousMatchButton;
	public Text previousMatchLocationText;
	public Button nextMatchButton;
	public Text nextMatchLocationText;

	[Header("Sponsor Reward")]
	public GameObject dailyRewardsButton;
	public GameObject freeRewardsPip;
	public Text freeRewardsPipText;

	[Header("Reward Inbox")]
	public GameObject rewardInbox;

	[Header("other")]
	public MapTrainingButton[] trainingButtons;
	public Image mapImage;
	public Transform matches;
	public Sprite bossBoutsCompleteSpite;
	public Material mapLockedMaterial;
	public GameObject locked;
	public GameObject trainingButtonsContainer;
	public GameObject beltRewardContainer;
	public AudioSequence matchLockedAudio;

	public MapTaunt taunt;
	public Text availableText;
	public GameObject buttonAvailable;
	public Text buttonAvailableText;

	public string rightButtonText = "SELECT TEAM";

	public string locationLockedText = "LOCATION LOCKED";
	public string lockedText = "Beat {0} in {1} to unlock this location.";


	/// <summary>
	/// Next unlocked match seen at the last Initialize. When it differs from the current value, the
	/// player has progressed, so the map jumps to the new match instead of restoring currentMatch.
	/// </summary>
	public static MatchDef lastRecordedLastUnlockedMatch;
	/// <summary>
	/// Static, so the shown match survives the screen being disabled and re-enabled. Most methods
	/// here read it and assume SetMatch has set it.
	/// </summary>
	public static MatchDef currentMatch = null;
	/// <summary>
	/// Bout type of the highlighted button. UpdateEventSelection only touches the right button when
	/// this is Event, and UpdateBout counts bouts of this type.
	/// </summary>
	private BoutType selectedButtonType;

	/// <summary>
	/// Countdown in seconds for Update. Its initial 0 makes the first refresh run on the first
	/// frame after initialization.
	/// </summary>
	private float updateTime;

	/// <summary>
	/// Cleared on every enable and set at the end of Initialize. It keeps Update and the tutorial
	/// event in OnTabLoaded idle until the screen is built.
	/// </summary>
	private bool initialized;

	/// <summary>
	/// Bout type remembered across matches and screen visits, so SetMatch can preselect the same
	/// kind of button. Inside SetMatch a local of the same name shadows it, which is why the code
	/// there writes Map.lastSelectedBout.
	/// </summary>
	static private BoutType lastSelectedBout = BoutType.Boss;

	private static Action th = null;

	void Start()
	{
		// Initialize polls MetaGame.ready, so creation here must eventually mark it ready.
		MetaGame.Create();
	}

	void OnEnable()
	{
		// Each enable rebuilds the screen, so the flag goes back to false until the coroutine
		// below completes.
		initialized = false;
		StartCoroutine(Initialize());
		ScreenFader.instance.FadeFromBlack(delegate {});
	}

	IEnumerator Initialize()
	{
		while(!MetaGame.ready) yield return null;

		// Registered first so the right button exists. SetMatch and the selection handlers later
		// change only its enabled state.
		MetaGame.screens.SetRightButtonCallback(SelectTeamPressed, rightButtonText);

		selectedWidget.onNextBout = OnNextBout;
		selectedWidget.onPreviousBout = OnPreviousBout;

		MatchDef lastUnlockedMatch = MetaGame.player.GetNextUnlockedMatch();

		// Restores the remembered match unless none is stored or progress has moved the next
		// unlocked match. For example, after beating a boss, the new match is shown instead of the
		// old one.
		if(currentMatch == null || lastRecordedLastUnlockedMatch != lastUnlockedMatch)
		{
			lastRecordedLastUnlockedMatch = lastUnlockedMatch;
			SetMatch(lastUnlockedMatch);
		}
		else
		{
			SetMatch(currentMatch);
		}

		taunt.Hide();
		UpdateEventSelection();

		initialized = true;

		// The promotion pack popup is only considered while PackDialog has not been shown yet.
		if(PackDialog.timesShown == 0)
		{
			HandlePromotionPackPopup();
		}
	}

	/// <summary>
	/// Hides the sponsor reward button on a locked match. Otherwise it shows the button if rewards
	/// were seen before, free rewards exist, or the debug flag is set. The pip always shows the
	/// free reward count.
	/// </summary>
	private void UodateSponsorReward(MatchDef match)
	{
		if(match.locked == true)
		{
			dailyRewardsButton.SetActive(false);
		}
		else
		{
			dailyRewardsButton.SetActive(
				(MetaGame.player.haveSeenFreeDailyRewards > 0) ||
				(MetaGame.player.freeDailyRewards > 0) ||
				DebugMenu.showDailySponsorReward
				);
		}

		freeRewardsPip.SetActive(MetaGame.player.freeDailyRewards > 0);
		freeRewardsPipText.text = string.Format("{0}", MetaGame.player.freeDailyRewards);
	}

	private void UpdateRewardInbox(MatchDef match)
	{
		rewardInbox.SetActive(!match.locked);
	}

	/// <summary>
	/// Uses the active promotion pack, or else the first unclaimed one, and returns silently when
	/// neither exists. The pack is saved as active before the dialog opens, and only if it can be
	/// shown for the next boss bout of the last unlocked match.
	/// </summary>
	private void HandlePromotionPackPopup()
	{
		PromotionPackDef pack = MetaGame.meta.GetActivePromotionPack();

		if(pack == null)
		{
			List<PromotionPackDef> unclaimedList = MetaGame.meta.GetUnclaimedPromotionPacks();
			if(unclaimedList != null && unclaimedList.Count > 0)
			{
				pack = unclaimedList[0];
			}

			if(pack == null)
			{
				return;
			}
		}

		int bCur, bTot;
		BoutDef currentBout = MetaGame.player.GetNextUnlockedBout(MetaGame.player.GetLastUnlockedMatch(),
			BoutType.Boss, out bCur, out bTot);

		if(pack.CanBeShown(currentBout) == true)
		{
			PromotionPackDef.SaveActivePromotionPack(pack);
			PackDialog.promotionPack = pack;
			MetaGame.screens.ShowDialog("PackDialog");
		}
	}

	private void OnTabLoaded()
	{
		// Blocks all input while waiting. The delegate returns false until initialized is set, so
		// the tutorial MAP_LOADED event and the unblocking happen only after Initialize has
		// finished.
		MetaGame.screens.BlockAll(true);
		EventUtils.CallUntil(
			delegate { 
				if(!initialized) return false; 
				//tutorial event
				MetaGame.tutorial.OnTutorialEvent(TutorialEvent.MAP_LOADED);
				//allow input here
				MetaGame.screens.BlockAll(false);
				return true; 
			}
		);
	}

	public void TrainingButtonClicked(MapTrainingButton button)
	{
		UIAudio.instance.buttonPress.Play();  // Can't use large multipurpose button press bc no background

		TrainingButtonClickedNoAudio(button);
	}

	public void TrainingButtonClickedNoAudio(MapTrainingButton button)
	{
		// Exactly one training button ends up selected: the one passed in. Its difficulty picks
		// the bout for the current match.
		for(int i = 0; i < trainingButtons.Length; i++)
		{
			trainingButtons[i].Select(trainingButtons[i] == button);
		}

		BoutDef bout = MetaGame.player.GetBoutForDifficulty(currentMatch, button.difficulty);

		selectedWidget.ShowTrainingRewards(bout);
		selectedWidget.SetSelectedWidget(currentMatch, bout);

		SquadSelection.boutDef = bout;

		// The right button is enabled only when the chosen bout is not shown as locked.
		MetaGame.screens.SetRightButtonCallback(SelectTeamPressed, rightButtonText, true, !IsBoutLocked(bout));
	}

	private void SelectTeamPressed()
	{
		// A boss bout not yet completed goes through the taunt first, and TauntContinuePressed
		// then continues to squad selection. Any other bout goes straight there.
		if(SquadSelection.boutDef.type == BoutType.Boss && !MetaGame.player.IsBoutCompleted(SquadSelection.boutDef))
		{
			taunt.ShowTaunt();
		}
		else
		{
			SquadSelection.showPowerRequirementWarning = true;
			MetaGame.screens.ShowTab("squadselection");
		}
	}

	public void TauntContinuePressed()
	{
		SquadSelection.showPowerRequirementWarning = true;
		MetaGame.screens.ShowTab("squadselection");
	}

	private bool HasBoutOfType(BoutType type)
	{
		return MetaGame.player.GetBoutsForType(currentMatch, type).Count > 0;
	}

	/// <summary>
	/// Rebuilds the whole screen for a match: names, reward buttons, every map button's state and
	/// position, the default selection, neighbour navigation and the locked overlay. currentMatch
	/// is assigned first because the helpers called below read it.
	/// </summary>
	private void SetMatch(MatchDef match)
	{
		currentMatch = match;
		mapName.text = match.nameEn;
		mapNameLocked.text = match.nameEn;

		if(match.locked)
		{
			// A locked match resets the remembered type, so the next match visited prefers the
			// boss button again.
			lastSelectedBout = BoutType.Boss;
		}

		mapName.gameObject.SetActive(!match.locked);
		mapNameLocked.gameObject.SetActive(match.locked);

		selectedWidget.SetNothing();

		availableText.gameObject.SetActive(false);

		UodateSponsorReward(match);
		UpdateRewardInbox(match);

		if(mapButtons != null)
		{
			MapButton defaultSelection = null;

			//loop through all map buttons and update them
			for(int i = 0; i < mapButtons.Length; ++i)
			{
				MapButton b = mapButtons[i];

				//get lastSelectedBout
				int progress, total;
				// The local shadows the static field and holds this button type's next unlocked
				// bout in the current match.
				BoutDef lastSelectedBout = MetaGame.player.GetNextUnlockedBout(currentMatch, b.buttonType, out progress, out total);

				// The button's remembered bout is only refreshed when nothing is chosen in squad
				// selection. Otherwise the earlier choice is kept and checked below.
				if(SquadSelection.boutDef == null)
				{
					b.lastSelectedBout = lastSelectedBout;
				}

				// A remembered bout from another match is replaced by the last bout of this type
				// if all of them are done (for example, progress 3 of 3 takes bouts[2]). Otherwise
				// it is cleared.
				if(b.lastSelectedBout != null &&
					b.lastSelectedBout.matchId != currentMatch.matchId)
				{
					if(progress == total)
					{
						List<BoutDef> bouts = MetaGame.player.GetBoutsForType(currentMatch, b.buttonType);
						lastSelectedBout = bouts[bouts.Count - 1];
						b.lastSelectedBout = lastSelectedBout;
					}
					else
					{
						b.lastSelectedBout = null;
					}
				}

				b.gameObject.SetActive(buttonVisible(b));

				// Training never shows the locked sub-header, even when its bout is shown as
				// locked.
				bool subHeaderLocked = MetaGame.player.ShowBoutAsLocked(lastSelectedBout) && lastSelectedBout.type != BoutType.Training;
				bool newlyUnlockedBoutType = !currentMatch.locked && IsNewlyUnlockedBoutType(lastSelectedBout);
				if(newlyUnlockedBoutType)
				{
					TriggerBoutTypeTutorials(lastSelectedBout.type);
				}

				bool subHeaderCompleted = MetaGame.player.IsBoutTypeCompleted(currentMatch, b.buttonType);
				// The boss button never shows the cleared mark; CheckAvailability fills its slider
				// instead.
				bool showCleared = b.buttonType == BoutType.Boss ? false : subHeaderCompleted;

				b.SetButton(showCleared, subHeaderLocked, newlyUnlockedBoutType);

				if(b.buttonType == BoutType.Boss)
				{
					SetBossAvatar(lastSelectedBout);
				}

				// Takes the first uncompleted button on an unlocked match, then lets one matching
				// the remembered type replace it. Example: Training, Boss, Restricted with Boss
				// remembered picks Training first, then Boss. Restricted does not match, so Boss
				// stays.
				if(!match.locked && !subHeaderCompleted)
				{
					if(defaultSelection == null || Map.lastSelectedBout == b.buttonType)
					{
						defaultSelection = b;
					}
				}

				bool showPowerRequirementWarningIcon = false;
				// For training, the Easy bout decides the warning icon instead of the next
				// unlocked training bout.
				if(b.buttonType == BoutType.Training)
				{
					//the first training, which will always be the one using the buttonType training,
					//will dictate if the first training bout easy is locked or not for this match!
					//We need to inverse that to set the warning icon.
					lastSelectedBout = MetaGame.player.GetBoutForDifficulty(currentMatch, BoutDifficulty.Easy);
				}

				if(lastSelectedBout != null)
				{
					showPowerRequirementWarningIcon = !MetaGame.player.selectedTagTeam.IsMeetingMinMaxPowerRequirement(lastSelectedBout);
				}

				// The power warning only shows when no locked, new or completed indication is on
				// the button.
				b.SetPowerWarningIcon(
					showPowerRequirementWarningIcon && 
					!subHeaderLocked &&
					!newlyUnlockedBoutType &&
					!subHeaderCompleted);
			}

			// defaultSelection stays null on a locked match or when every type is completed. The
			// selection handler then only clears the widget.
			OnMapSelectionNoAudio(defaultSelection);
		}

		//First : find the appropriate matchX transform based on the matchId
		Transform matchTransformParent = matches.FindChild("M" + (match.matchId + 1));

		if(!matchTransformParent)
		{
			Debug.LogErrorf(this, "({0}): Couldn't find match transform M{1}", this, (match.matchId + 1));
		} 
		else
		{
			//Second : Adjust transforms based on which bouts are defined.
			for(int i = 0; i < mapButtons.Length; i++)
			{
				MapButton button = mapButtons[i];

				if(match.GetFirstBout(button.buttonType) != null && !match.locked)
				{
					Transform matchTransform = matchTransformParent.FindChild(button.name);
					button.transform.position = matchTransform.position;
					button.transform.rotation = matchTransform.rotation;

					button.gameObject.SetActive(true);
				}
				else
				{
					button.gameObject.SetActive(false);
				}
			}
				
			//Lastly : Set the correct location image
			Image locationImage = matchTransformParent.GetComponent<Image>();

			mapImage.sprite = locationImage.sprite;
			mapImage.color = locationImage.color;
		}

		MatchDef nextMatch = GetNextMatch();
		MatchDef previousMatch = GetPreviousMatch();

		nextMatchButton.gameObject.SetActive(nextMatch != null);
		nextMatchLocationText.text = (nextMatch != null ? nextMatch.nameEn : string.Empty);
		previousMatchButton.gameObject.SetActive(previousMatch != null);
		previousMatchLocationText.text = (previousMatch != null ? previousMatch.nameEn : string.Empty);

		if(match.locked)
		{
			UIAudio.instance.matchLockedAudio.Play();

			// Fallback names are used when there is no previous match to name in the unlock hint.
			string bossName = (previousMatch != null ? previousMatch.bossDef.nameEn : "the boss");
			string matchName = (previousMatch != null ? previousMatch.nameEn : "your mind");

			selectedWidget.SetSelectedWidgetPlainText(locationLockedText, string.Format(lockedText, bossName, matchName));
			mapImage.material = mapLockedMaterial;
			// A locked match keeps the right button visible but disabled.
			MetaGame.screens.SetRightButtonCallback(SelectTeamPressed, rightButtonText, true, false);
		}
		else
		{
			mapImage.material = null;
			UpdateEventSelection();
		}

		locked.gameObject.SetActive(match.locked);
	}

	/// <summary>
	/// Only bouts of the match with matchId 0 can count as new, and only when not shown as locked
	/// (training excepted). Boss, Restricted and Ladder are new when the bout is the match's first
	/// of its type. Training and Event stay new until their tutorial gates are cleared.
	/// </summary>
	private bool IsNewlyUnlockedBoutType(BoutDef bout)
	{
		if(bout == null) return false;

		BoutType type = bout.type;
		if((MetaGame.player.ShowBoutAsLocked(bout) && type != BoutType.Training) || bout.matchId > 0)
			return false;
		
		if(type == BoutType.Boss || type == BoutType.Restricted || type == BoutType.Ladder)
		{
			return currentMatch.GetFirstBout(type) == bout;
		}

		if(type == BoutType.Training)
		{
			return !MetaGame.tutorial.IsGateCleared(TutorialGate.Bout2Played);
		}

		if(type == BoutType.Event)
		{
			return !MetaGame.tutorial.IsGateCleared(TutorialGate.BoutTypeFirstDailyevent);
		}

		return false;
	}

	private void TriggerBoutTypeTutorials(BoutType type)
	{
		switch(type)
		{
		case BoutType.Boss:
			MetaGame.tutorial.OnTutorialEvent(TutorialEvent.FIRST_CHAMPIONSHIP_UNLOCK);
			break;
		case BoutType.Restricted:
			MetaGame.tutorial.OnTutorialEvent(TutorialEvent.FIRST_RESTRICTION_UNLOCK);
			break;
		case BoutType.Event:
			MetaGame.tutorial.OnTutorialEvent(TutorialEvent.FIRST_DAILYEVENT_UNLOCK);
			break;
		case BoutType.Training:
			MetaGame.tutorial.OnTutorialEvent(TutorialEvent.FIRST_TRAINING_UNLOCK);
			break;
		}
	}

	/// <summary>
	/// Finds currentMatch by reference in the meta match list. It returns null when the match is
	/// the last one or is not in the list.
	/// </summary>
	private MatchDef GetNextMatch()
	{
		int count = MetaGame.meta.matches.Count;
		for(int i = 0; i < count; ++i)
		{
			if(currentMatch == MetaGame.meta.matches[i])
			{
				int nextMatchIndex = i + 1;
				return nextMatchIndex < count ? MetaGame.meta.matches[nextMatchIndex] : null;
			}
		}

		return null;
	}

	private MatchDef GetPreviousMatch()
	{
		int count = MetaGame.meta.matches.Count;
		for(int i = 0; i < count; ++i)
		{
			if(currentMatch == MetaGame.meta.matches[i])
			{
				// Index i - 1, so the first match in the list has no previous match.
				int nextMatchIndex = i - 1;
				return nextMatchIndex > -1 ? MetaGame.meta.matches[nextMatchIndex] : null;
			}
		}

		return null;
	}

	public void OnNextMatchClick()
	{
		MatchDef nextMatch = GetNextMatch();

		if(nextMatch != null)
		{
			UIAudio.instance.buttonPress.Play();
			SetMatch(nextMatch);
		}
	}
	
	public void OnPreviousMatchClick()
	{
		MatchDef prevMatch = GetPreviousMatch();

		if(prevMatch != null)
		{
			UIAudio.instance.buttonPress.Play();
			SetMatch(prevMatch);
		}
	}

	private bool buttonVisible(MapButton b)
	{
		// Buttons flagged alwaysVisible, or any button while there is no player, skip the
		// bout-type check.
		if(b.alwaysVisible || MetaGame.player == null) return true;
		return HasBoutOfType(b.buttonType);
	}
	
	public void OnMapSelection(MapButton b)
	{
		OnMapSelectionNoAudio(b);
	}

	public void OnMapSelectionNoAudio(MapButton b)
	{

		// Order matters: the highlights are cleared and the progress sliders refreshed before the
		// new button is marked and its handler fills the widget.
		DeselectButtons();
		// Set Progress on Buttons
		CheckAvailability();

		selectedWidget.SetNothing();

		if(b != null) 
		{
			b.SetSelected(true);
			selectedButtonType = b.buttonType;
			// This assigns the static Map.lastSelectedBout, which SetMatch uses to preselect the
			// same type in later matches.
			lastSelectedBout = b.buttonType;
			trainingButtonsContainer.SetActive(b.buttonType == BoutType.Training);
		}

		for(int i = 0; i < trainingButtons.Length; i++) 
		{
			// Every training button is re-enabled and rebound to the current match on each
			// selection. Only their container's visibility depends on the selected type.
			trainingButtons[i].gameObject.SetActive(true);
			trainingButtons[i].SetMatch(currentMatch);
		}

		// Unity's Object-to-bool conversion makes this false for a null button, so no belt rewards
		// show without a selection.
		beltRewardContainer.SetActive(b && b.buttonType != BoutType.Training);
		availableText.gameObject.SetActive(false);

		if(b) 
		{
			switch(b.buttonType)
			{
			case BoutType.Boss: OnBossSelection(b); break;
			case BoutType.Training: OnTrainSelection(b); break;
			case BoutType.Restricted: OnRestrictionSelection(b); break;
			case BoutType.Event: OnDailyEventSelection(b); break;
			case BoutType.Ladder: OnLadderSelection(b); break;
			}
		}



	}

	private void OnDailyEventSelection(MapButton b)
	{
		// The enabled state comes from the bout already stored in SquadSelection.boutDef, before
		// this method replaces it. UpdateEventSelection may then hide the right button while the
		// event is still on its countdown.
		UpdateRightBottomButton(!IsBoutLocked(SquadSelection.boutDef));
		UpdateEventSelection();

		int progress, total;
		BoutDef bout = MetaGame.player.GetNextUnlockedBout(currentMatch, b.buttonType, out progress, out total);

		// With no event bout, the widget is cleared and SquadSelection.boutDef keeps its previous
		// value.
		if(bout == null)
		{
			selectedWidget.SetNothing();
			return;
		}

		selectedWidget.rewardContainer.SetRewards(bout);

		selectedWidget.SetSelectedWidget(currentMatch, bout);

		SquadSelection.boutDef = bout;
	}

	private void OnLadderSelection(MapButton b)
	{
		int progress, total;
		BoutDef bout = MetaGame.player.GetNextUnlockedBout(currentMatch, b.buttonType, out progress, out total);
		
		if(bout == null)
		{
			selectedWidget.SetNothing();
			return;
		}
		
		selectedWidget.rewardContainer.SetRewards(bout);
		
		// The counter is one-based: progress 2 of total 5 shows "3/5".
		selectedWidget.SetSelectedWidget(currentMatch, bout, (progress + 1) + "/" + total);
		SquadSelection.boutDef = bout;

		UpdateRightBottomButton(!IsBoutLocked(SquadSelection.boutDef));
	}

	//Update Event Button and Selection only once in a second
	void Update() 
	{
		if(!initialized) return;
		if(updateTime > 0) 
		{
			updateTime -= Time.deltaTime;
		} 
		else 
		{
			// Resets to one second, so the event button and countdown text refresh roughly once
			// per second.
			updateTime = 1f;
			MapButton b = GetButtonForType(BoutType.Event);
			if(b != null) 
			{
				UpdateEventButton(b);
			}
			UpdateEventSelection();
		}
	}

	/// <summary>
	/// Returns the first button of the given type, or null when none exists.
	/// </summary>
	private MapButton GetButtonForType(BoutType type)
	{
		for(int i = 0;i < mapButtons.Length; ++i) 
		{
			if(mapButtons[i].buttonType == type) 
			{
				return mapButtons[i];
			}
		}
		return null;
	}

	private void UpdateEventButton(MapButton b)
	{
		MetaGame.player.GetNextUnlockedBout(currentMatch, b.buttonType);
	}

	private void UpdateEventSelection()
	{
		// Nothing happens on a locked match, or before the first bout's tutorial gate unless the
		// tutorial is skipped.
		if(currentMatch.locked) return;
		if(!MetaGame.tutorial.skipTutorial && !MetaGame.tutorial.IsGateCleared(TutorialGate.Bout1Played)) return;

		MapButton button = GetButtonForType(BoutType.Event);
		int progress, total;
		BoutDef bout = MetaGame.player.GetNextUnlockedBout(currentMatch, BoutType.Event, out progress, out total);
		// A null next event bout means there is nothing to count down to, so the method returns
		// with the timer UI unchanged.
		bool available = bout == null;

		if(available) 
		{
			return;
		}

		int eventTimestamp = 0;
		// lastEventCounter is indexed by matchId. A missing entry leaves 0, which hides the timer.
		if(MetaGame.player.lastEventCounter.Count > currentMatch.matchId) {
			eventTimestamp = MetaGame.player.lastEventCounter[currentMatch.matchId];
		}

		int changeEventSeconds = MetaGame.meta.changeEventMinutes * 60;

		// The time value is divided by 1000, treating it as milliseconds, and the stored counter
		// is multiplied by the period. Example: 60 minutes gives 3600 s. A counter of 5 and now =
		// 19000 s give currTime 1000, leaving 2600 s.
		int currTime = (int)(Brameren.TimeHelper.now / 1000L - eventTimestamp * changeEventSeconds);
		int timeLeftSeconds = changeEventSeconds - (int)(currTime);

		// The timer is shown only with a stored counter and time still remaining in the period.
		bool show = eventTimestamp > 0 && timeLeftSeconds > 0;

		// Active states are only written when they change, since this runs every second.
		if(availableText.gameObject.activeSelf != (show && selectedButtonType == BoutType.Event))
			availableText.gameObject.SetActive(show && selectedButtonType == BoutType.Event);
		if(buttonAvailable.gameObject.activeSelf != show)
			buttonAvailable.gameObject.SetActive(show);

		if(show)
		{
			TimeSpan time = TimeSpan.FromSeconds(timeLeftSeconds);
			// TotalHours is cast so spans of a day or more keep counting hours. For example, 2600
			// s formats as 0 h, 43 min, 20 s.
			availableText.text =  string.Format(TextDef.Get("map","availablein"), (int)time.TotalHours, time.Minutes, time.Seconds);
			buttonAvailableText.text =  string.Format(TextDef.Get("map","availableinbutton"), (int)time.TotalHours, time.Minutes, time.Seconds);
			// 0 is the intensity SetButton uses for cleared or locked buttons, so the event button
			// looks inactive while waiting.
			button.SetBWIntensity(0);

			if(selectedButtonType == BoutType.Event)
			{
				MetaGame.screens.HideRightButton();
			}
		}
		else
		{
			// Once the wait is over, the button regains colour unless its bout is shown as locked.
			button.SetBWIntensity(IsBoutLocked(bout) ? 0 : 1);

			if(selectedButtonType == BoutType.Event)
			{
				MetaGame.screens.SetRightButtonCallback(SelectTeamPressed, rightButtonText, true, !IsBoutLocked(bout));
			}
		}
	}

	private bool IsBoutLocked(BoutDef bout)
	{
		return MetaGame.player.ShowBoutAsLocked(bout);
	}

	/// <summary>
	/// Sets the Restricted and Boss sliders to progress divided by total. For example, 2 of 4 gives
	/// 0.5. A completed boss type is forced to 1. With a total of 0, the float division gives NaN.
	/// </summary>
	private void CheckAvailability()
	{
		int progress, total;
		
		MapButton b = GetButtonForType(BoutType.Restricted);
		MetaGame.player.GetNextUnlockedBout(currentMatch, BoutType.Restricted, out progress, out total);
		b.SetProgress((float)progress / (float)total);
		
		b = GetButtonForType(BoutType.Boss);
		MetaGame.player.GetNextUnlockedBout(currentMatch, BoutType.Boss, out progress, out total);
		if(MetaGame.player.IsBoutTypeCompleted(currentMatch, BoutType.Boss))
		{
			b.SetProgress(1);
		}
		else
		{
			b.SetProgress((float)progress / (float)total);
		}
	}

	private void OnNextBout()
	{
		// The widget's arrows step from whatever bout squad selection currently holds. A null
		// neighbour leaves everything unchanged.
		BoutDef bout = MetaGame.player.GetNextBout(SquadSelection.boutDef);
		UpdateBout(bout);
	}

	private void OnPreviousBout()
	{
		BoutDef bout = MetaGame.player.GetPreviousBout(SquadSelection.boutDef);
		UpdateBout(bout);
	}

	/// <summary>
	/// Shows a bout in the widget with its position among the bouts of the selected type. For
	/// example, index 1 of 4 gives "2/4". It stores the bout in SquadSelection.boutDef and on every
	/// button of the bout's type, and refreshes their power warning.
	/// </summary>
	private void UpdateBout(BoutDef bout)
	{
		if(bout != null)
		{
			List<BoutDef> boutCounter = MetaGame.player.GetBoutsForType(currentMatch, selectedButtonType);
			
			selectedWidget.rewardContainer.SetRewards(bout);
			
			selectedWidget.SetSelectedWidget(currentMatch, bout, (boutCounter.IndexOf(bout) + 1) + "/" + boutCounter.Count, (bout.type == BoutType.Boss ));
			
			SquadSelection.boutDef = bout;

			bool showPowerRequirementWarningIcon = !MetaGame.player.selectedTagTeam.IsMeetingMinMaxPowerRequirement(bout);

			for(int i = 0; i < mapButtons.Length; i++)
			{
				if(mapButtons[i].buttonType == bout.type)
				{
					mapButtons[i].lastSelectedBout = bout;
					mapButtons[i].SetPowerWarningIcon(showPowerRequirementWarningIcon && !MetaGame.player.ShowBoutAsLocked(bout));
				}
			}

			if(bout.type == BoutType.Boss)
			{
				SetBossAvatar(bout);
			}
		}
	}

	private void SetBossAvatar(BoutDef bout)
	{
		MapButton boss = GetButtonForType(BoutType.Boss);

		// With no bout, which happens when no next boss bout exists, the avatar falls back to the
		// boss of the match's last boss bout.
		if(bout == null)
		{
			List<BoutDef> bossBouts = MetaGame.player.GetBoutsForType(currentMatch, BoutType.Boss);
			boss.SetBossAvatar(bossBouts[bossBouts.Count - 1].bossDef);
		}
		else
		{
			boss.SetBossAvatar(bout.bossDef);
		}
	}

	private void OnRestrictionSelection(MapButton b)
	{
		int progress, total;
		BoutDef bout = MetaGame.player.GetNextUnlockedBout(currentMatch, b.buttonType, out progress, out total);

		// No remaining restriction bout means the location is cleared. The right button is
		// disabled and a fixed message replaces the bout details.
		if(bout == null)
		{
			selectedWidget.SetNothing();

			MetaGame.screens.SetRightButtonCallback(SelectTeamPressed, rightButtonText, true, false);
			selectedWidget.SetSelectedWidgetPlainText("MATCH CLEARED", "Congratulations, you have finished this location.");
		}
		else
		{
			selectedWidget.rewardContainer.SetRewards(bout);
			
			selectedWidget.SetSelectedWidget(currentMatch, bout, (progress + 1) + "/" + total);
			
			SquadSelection.boutDef = bout;

			UpdateRightBottomButton(!IsBoutLocked(SquadSelection.boutDef));
		}
	}

	private void UpdateRightBottomButton(bool enabled)
	{
		MetaGame.screens.SetRightButtonCallback(SelectTeamPressed, rightButtonText, true, enabled);
	}

	private void OnTrainSelection(MapButton b)
	{
		for(int i = 0; i < trainingButtons.Length; i++)
		{
			// Keeps the previously selected training button if it is not showing its locked
			// indicator. Otherwise the first button is selected.
			if(trainingButtons[i].IsSelected && !trainingButtons[i].lockedIndicator.activeSelf)
			{
				SetTrainingSelectionForButton(trainingButtons[i]);
				return;
			}
		}

		trainingButtons[0].Select(true);
		SetTrainingSelectionForButton(trainingButtons[0]);
	}

	private void SetTrainingSelectionForButton(MapTrainingButton trainingButton)
	{
		// The training button's difficulty picks the bout. TrainingButtonClickedNoAudio also
		// updates the selection highlight and the right button.
		BoutDef bout = MetaGame.player.GetBoutForDifficulty(currentMatch, trainingButton.difficulty);
		selectedWidget.ShowTrainingRewards(bout);

		TrainingButtonClickedNoAudio(trainingButton);
		selectedWidget.SetSelectedWidget(currentMatch, bout);
		SquadSelection.boutDef = bout;
	}

	private void OnBossSelection(MapButton b)
	{
		int progress, total;
		//first get (selected - newest) unlocked bout, regardless of boss lock and increased power level
		BoutDef bout = MetaGame.player.GetNextUnlockedBout(currentMatch, b.buttonType, out progress, out total);
		// A bout remembered from SetMatch or UpdateBout wins over the next unlocked boss bout.
		if(b.lastSelectedBout == null)
		{
			b.lastSelectedBout = bout;
		}

		bool subHeaderCompleted = MetaGame.player.IsBoutTypeCompleted(currentMatch, b.buttonType);

		if(!subHeaderCompleted)
		{
			// The taunt is prepared only while the championship is unfinished, matching
			// SelectTeamPressed, which shows it only for uncompleted boss bouts.
			taunt.SetupTaunt(currentMatch, b.lastSelectedBout);
		}

		//If boss bouts complete, show the last boss -- regardless of power level
		if(subHeaderCompleted) 
		{
			// When every boss bout is done, the last boss is shown, and the right button keeps its
			// current state.
			List<BoutDef> bouts = MetaGame.player.GetBoutsForType(currentMatch, b.buttonType);
			BoutDef lastBout = bouts[bouts.Count - 1];
			UpdateBout(lastBout);
		}
		else
		{
			SquadSelection.boutDef = b.lastSelectedBout;
			UpdateBout(b.lastSelectedBout);
			UpdateRightBottomButton(!IsBoutLocked(b.lastSelectedBout));
		}
	}


	private void DeselectButtons()
	{
		// Only the highlight is cleared here; the lock, cleared and new states set by SetMatch
		// stay as they are.
		if(mapButtons != null) 
		{
			for(int i = 0;i < mapButtons.Length; ++i) 
			{
				mapButtons[i].SetSelected(false);
			}
		}
	}

	//Used for tab navigation
	public void ShowTab(string tabName)
	{
		UIAudio.instance.buttonPress.Play();
		MetaGame.screens.ShowTab(tabName);
	}

}
