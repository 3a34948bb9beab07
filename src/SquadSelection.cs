/*
 * Drives the squad selection screen: it mirrors the player's selected tag team into the slot
 * widgets, gates the start button, shows blocking dialogs and starts the bout held in the static
 * boutDef. Profile and squad change callbacks, registered in Start and removed in OnDestroy,
 * refresh slots, start button, power counter and banners. Replacing a slot closes this screen and
 * opens the pick-wrestler tab with callbacks. On a pick, the previous tab is loaded and
 * SwitchWrestler writes the choice into the player's tag team at the remembered index. Under
 * reverse flow, boutDef is cleared after each start attempt that fails or runs.
 */
using System.Collections.Generic;
using Brameren;
using UnityEngine;
using UnityEngine.UI;

public class SquadSelection : MonoBehaviour
{
	public readonly string selectWrestlerText = "SELECT WRESTLER";

	public GameObject animationRoot;

	public Animator animator;

	public UIAnimationHandler animationHandler;

	public Text rightTitle;

	/// <summary>
	/// One slot per team position; positions beyond the team's wrestler array get a null wrestler
	/// and show as empty.
	/// </summary>
	public SquadSlot[] slots;

	[Header( "dialogs" )]
	public PopupDialog dialogTooManyWrestlers;

	public PopupDialog dialogSingleButton, dialogPowerRequirementWarning, dialogDoubleButtons;

	[Header( "bottom start button" )]
	public Button start;

	public Image startArrow;

	public GameObject startShine;

	[Header( "bottom power requirement" )]
	public GameObject powerRequirementPanel;

	public Text powerRequirementText, otherRequirementText;

	[Header( "team bonus" )]
	public AnimatedCounter combinedTeamPower;

	public Text teamBonus, teamPowerBlink;
	public Color heelTeamBonusColor, faceTeamBonusColor;

	[Header( "Other stuff" )]
	public GameObject newWrestlerContainer;

	public GameObject newDraftContainer;

	public Text newWrestlers, totalPowerValue;

	public CurrencyStore currencyStore;

	public ScreenHelper screenHelper;


	/// <summary>
	/// Starts true so the first UpdateNewDraft computes the draft banner; it is set again on every
	/// profile change and cleared after each UpdateNewDraft, so squad changes alone keep the last
	/// banner state.
	/// </summary>
	private bool refreshGachaBanner = true;

	public bool WillShowConsumableWarning
	{
		get
		{
			return willShowConsumableWarning;
		}
	}

	/// <summary>
	/// Cached from MetaGame.player.selectedTagTeam by UpdateWrestlerSlots and
	/// HasCompleteTeamForBout; the start button, power and knockout checks read this cache, so the
	/// slots must be rebuilt before them.
	/// </summary>
	private TagTeamCard currentTagTeam;

	/// <summary>
	/// Set by SwitchWrestler and consumed once by OnSquadChanged, which warns only if the team then
	/// misses the bout's power range and resets the flag either way.
	/// </summary>
	public static bool showPowerRequirementWarning = false;

	/// <summary>
	/// A null bout makes HasMetRestriction false, which hides start, and makes StartMiniGame return
	/// early, jumping to the map under reverse flow.
	/// </summary>
	public static BoutDef boutDef = null;

	/// <summary>
	/// Passed to StartBout and reset to false right after, so it applies to a single bout start.
	/// </summary>
	public static bool ignoreServerErrors = false;

	/// <summary>
	/// True from the moment StartMiniGame begins closing the screen until the next OnEnable; while
	/// set, OnBack and the revive tutorial do nothing.
	/// </summary>
	private bool isBeingClosed;

	// declared as class members to avoid garbage collecting on every screen switch
	private bool willShowConsumableWarning;

	/// <summary>
	/// Captured when the pick screen opens; OnWrestlerSelected and SwitchWrestler read it after the
	/// pick returns.
	/// </summary>
	private SquadSlot currentSlot;

	private int currentReplacedWrestlerIndex;

	/// <summary>
	/// Power a boost just added; UpdateCombinedPower starts the counter this far below the current
	/// power so it counts up, and the counter's completion resets it to zero.
	/// </summary>
	private int powerImprovement;

	/// <summary>
	/// True while a boost count-up runs, so later UpdateCombinedPower calls don't restart the
	/// counter midway; the bonus texts still refresh.
	/// </summary>
	private bool animatingPowerValue;

	/// <summary>
	/// The three revive tutorial flags are cleared each time the screen is created.
	/// </summary>
	private void Start()
	{
		MetaGame.Create();

		PlayerProfile.profileChangeCallback += OnPlayerProfileChanged;
		PlayerProfile.squadChangeCallback += OnSquadChanged;

		screenHelper.onBackButton += OnBack;

		TutorialScreen.instance.SetFlag( "revive1", false );
		TutorialScreen.instance.SetFlag( "revive2", false );
		TutorialScreen.instance.SetFlag( "revive3", false );
	}

	private void OnDestroy()
	{
		PlayerProfile.profileChangeCallback -= OnPlayerProfileChanged;
		PlayerProfile.squadChangeCallback -= OnSquadChanged;
		screenHelper.onBackButton -= OnBack;
	}

	/// <summary>
	/// Marks the draft banner stale so UpdateNewDraft recomputes affordability with the new
	/// currency.
	/// </summary>
	public void OnPlayerProfileChanged( PlayerProfile p )
	{
		refreshGachaBanner = true;
		UpdateNewDraft();
	}

	/// <summary>
	/// Rebuilds the slots first, which refreshes currentTagTeam for every later step, then hides
	/// all dialogs so none describes the previous squad.
	/// </summary>
	public void OnSquadChanged()
	{
		UpdateWrestlerSlots();

		dialogTooManyWrestlers.Hide();
		dialogSingleButton.Hide();
		dialogPowerRequirementWarning.Hide();
		dialogDoubleButtons.Hide();

		UpdateStartButton();
		UpdateCombinedPower();
		UpdateNewWrestlers();
		UpdateNewDraft();

		// The power warning needs both an out-of-range team and a pending request from
		// SwitchWrestler, so it fires at most once per switch.
		if ( currentTagTeam.IsMeetingMinMaxPowerRequirement( boutDef ) == false && showPowerRequirementWarning )
		{
			NotMeetingRequiredPowerLevel();
		}

		showPowerRequirementWarning = false;

		UpdateReviveTutorial();
	}

	private void UpdateReviveTutorial()
	{
		// Acts only while the screen is open and squadselection is the tab being loaded, or the
		// current tab when none is loading.
		if ( isBeingClosed || animationHandler.isClosing )
		{
			return;
		}

		if ( ( MetaGame.screens.currentLoadingTabId ?? MetaGame.screens.currentTabId ) != "squadselection" )
		{
			return;
		}

		// The tutorial helper's object name is matched by slot against FreeRevive1, FreeRevive2
		// and so on; example: if the wrestler at index 1 is no longer knocked out and the helper
		// is FreeRevive2, the step counts as tapped.
		if ( TutorialScreen.CurrentEvent() == TutorialEvent.REVIVE_WRESTLER )
		{
			string reviveFreeReviveButtonGameObjectName = TutorialScreen.CurrentHelper().gameObject.name;

			TagTeamCard tagTeam = MetaGame.player.selectedTagTeam;

			for ( int i = 0; i < tagTeam.wrestlers.Length; i++ )
			{
				if ( tagTeam.wrestlers[i] == null )
				{
					continue;
				}

				if ( tagTeam.wrestlers[i].knockedOut )
				{
					continue;
				}

				if ( string.Format( "FreeRevive{0}", i + 1 ) != reviveFreeReviveButtonGameObjectName )
				{
					continue;
				}

				TutorialScreen.instance.OnAreaTap();
				break;
			}
		}

		// The revive tutorial event is raised again only while free revives remain.
		if ( MetaGame.player.freeRevives <= 0 )
		{
			return;
		}

		MetaGame.tutorial.OnTutorialEvent( TutorialEvent.REVIVE_WRESTLER );
	}

	private void OnEnable()
	{
		// Each time the screen is shown the closing flag is reset and the open animation replays.
		isBeingClosed = false;
		rightTitle.text = boutDef != null ? boutDef.nameEn : string.Empty;
		animationRoot.SetActive( true );
		animationHandler.OpenScreen( null, null );

		if ( MetaGame.player == null )
		{
			return;
		}

		// Under reverse flow with a bout already chosen, starting is attempted at once instead of
		// waiting for the start button.
		if ( boutDef != null && ScreenManager.reverseFlow )
		{
			StartMiniGame();
		}
	}

	private void UpdateWrestlerSlots()
	{
		// The info-card list is replaced with the team's filled slots in slot order, and each
		// slot's back-reference and callbacks are rewired on every rebuild.
		InfocardHandler.wrestlers = new System.Collections.Generic.List<WrestlerCard>();

		currentTagTeam = MetaGame.player.selectedTagTeam;

		for ( int i = 0; i < slots.Length; i++ )
		{
			WrestlerCard wrestler = GetWrestlerForSlotIndex( currentTagTeam, i );

			slots[i].squadSelection = this;
			slots[i].SetWrestler( wrestler, i );

			slots[i].knockedOutTimerExpired = OnWrestlerKnockOutExpired;
			slots[i].boostApplied = OnBoostApplied;

			if ( wrestler != null )
			{
				InfocardHandler.AddWrestler( wrestler );
			}
		}
	}

	/// <summary>
	/// True only when every position is filled and no wrestler is knocked out; an empty wrestler
	/// array counts as complete.
	/// </summary>
	private bool HasCompleteTeamForBout()
	{
		currentTagTeam = MetaGame.player.selectedTagTeam;

		for ( int i = 0; i < currentTagTeam.wrestlers.Length; i++ )
		{
			if ( currentTagTeam.wrestlers[i] == null )
			{
				return false;
			}

			if ( currentTagTeam.wrestlers[i].knockedOut == true )
			{
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// The full-team boost tutorial event is raised only for a filled team without knockouts.
	/// </summary>
	private void OnTabLoaded()
	{
		OnSquadChanged();
		MetaGame.tutorial.OnTutorialEvent( TutorialEvent.SQUAD_SELECT_LOADED );

		if ( HasCompleteTeamForBout() )
		{
			MetaGame.tutorial.OnTutorialEvent( TutorialEvent.SQUAD_FULL_TEAM_BOOST );
		}
	}

	private WrestlerCard GetWrestlerForSlotIndex( TagTeamCard tagTeam, int index )
	{
		// An index outside the team's array yields null, so extra slots render empty.
		return index >= 0 && index < tagTeam.wrestlers.Length ? tagTeam.wrestlers[index] : null;
	}

	/// <summary>
	/// A knockout timer ending can make start available and can complete the revive tutorial step.
	/// </summary>
	private void OnWrestlerKnockOutExpired()
	{
		UpdateStartButton();
		UpdateReviveTutorial();
	}

	/// <summary>
	/// Evo wrestlers are left out of the pick list; each wrestler let through is added to
	/// InfocardHandler.wrestlers, which OnTagTeamWrestlerSelection cleared before opening the list.
	/// </summary>
	private bool PickFilter( WrestlerCard w )
	{
		if ( w.def.type == "evo" )
		{
			return false;
		}


		InfocardHandler.AddWrestler( w );
		return true;
	}

	/// <summary>
	/// A null w comes from the locker callback and means the slot is to be emptied.
	/// </summary>
	private void OnWrestlerSelected( WrestlerCard w )
	{
		willShowConsumableWarning = false;

		// If player is about to select a wrestler with a boost already installed.
		if ( !currentSlot.SlotIsEmpty() && currentSlot.wrestlerCard.consumable != null )
		{
			WrestlerCard w1 = currentSlot.wrestlerCard;
			bool isSameTagTeam = false;

			if ( w != null )
			{
				// Counts as the same team only when both wrestlers belong to the same tag team;
				// then the warning is skipped.
				isSameTagTeam = w1.tagTeam != null && w1.tagTeam == w.tagTeam;
			}

			// A null pick always warns, since isSameTagTeam stays false.
			willShowConsumableWarning = !isSameTagTeam;
		}

		// While the tutorial screen is active the boost dialog is never shown.
		if ( TutorialScreen.instance.isActiveAndEnabled )
		{
			willShowConsumableWarning = false;
		}

		// The previous tab is loaded before either the switch or the dialog.
		MetaGame.screens.LoadPreviousTab();

		if ( willShowConsumableWarning )
		{
			willShowConsumableWarning = false;

			// Confirm applies the switch; cancel only rebuilds the slots from the unchanged team.
			dialogDoubleButtons.Show(
				"LOSING BOOST!",
				"If you replace this wrestler with another one you will lose the boost.\nAre you sure? ",
				() =>
				{
					SwitchWrestler( w );
					dialogDoubleButtons.Hide();
				},
				() =>
				{
					UpdateWrestlerSlots();
					dialogDoubleButtons.Hide();
				}
			);
		}
		else
		{
			SwitchWrestler( w );
		}


	}

	/// <summary>
	/// Storing the gain lets the counter animate from the old power to the boosted one.
	/// </summary>
	private void OnBoostApplied( WrestlerCard w, int powerImprovement )
	{
		UIAudio.instance.boostApplied.Play();
		this.powerImprovement = powerImprovement;
		UpdateCombinedPower();
	}

	/// <summary>
	/// Writes the pick into the player's team at the remembered index, then refreshes; the flag
	/// lets the next OnSquadChanged warn about power.
	/// </summary>
	private void SwitchWrestler( WrestlerCard w )
	{
		showPowerRequirementWarning = true;

		MetaGame.player.ReplaceWrestlerInTagTeam( currentTagTeam, currentReplacedWrestlerIndex, w );

		currentSlot.SetWrestler( w, currentReplacedWrestlerIndex );
		UpdateStartButton();
		UpdateCombinedPower();

		UpdateWrestlerSlots();
	}

	/// <summary>
	/// Called by a slot; once the close animation ends it remembers slot and index, clears the
	/// info-card list and opens dlg_pickwrestler, configuring PickWrestler's static fields in the
	/// tab's load callback; w is handed on as the wrestler to compare against.
	/// </summary>
	public void OnTagTeamWrestlerSelection( SquadSlot slot, int wrestlerIndex, WrestlerCard w )
	{

		animationHandler.CloseScreen( MetaGame.screens.currentTabId,
			() =>
			{
				currentSlot = slot;
				currentReplacedWrestlerIndex = wrestlerIndex;
				InfocardHandler.wrestlers = new List<WrestlerCard>();

				MetaGame.screens.CloseScreen();
				MetaGame.screens.ShowTab( "dlg_pickwrestler",
					( GameObject go ) =>
					{
						PickWrestler.filterCallback = PickFilter;
						PickWrestler.disabledFilterCallback = null;
						PickWrestler.selectionCallback = OnWrestlerSelected;
						PickWrestler.longTap = ( WrestlerCard selectedWrestler ) => { OpenInforCard( selectedWrestler, ( PickWrestlerFilter.Filter )MetaGame.player.filterSelection.tagTeamFilter ); };
						PickWrestler.headerText = string.Format( selectWrestlerText, currentTagTeam.id.ToString() );
						PickWrestler.cautionAboutTeams = true;

						PickWrestler.pickEmpty = true;
						PickWrestler.compareWrestler = w;
						PickWrestler.showExpand = false;
						PickWrestler.showLockers = true;

						// Choosing a locker selects null, which empties the slot through
						// SwitchWrestler.
						PickWrestler.lockerCallback = () => { OnWrestlerSelected( null ); };

						// Team picks use the tagTeamFilter settings, kept apart from the
						// inspectionFilter used by OpenMyWrestlers, and each change is saved at
						// once.
						PickWrestler.defaultFilter = ( PickWrestlerFilter.Filter )MetaGame.player.filterSelection.tagTeamFilter;
						PickWrestler.defaultInvertedFilter = MetaGame.player.filterSelection.tagTeamFilterInverted;
						PickWrestler.filterChangedCallback = ( PickWrestlerFilter.Filter newFilter, bool inverted ) =>
						{
							MetaGame.player.filterSelection.tagTeamFilter = ( int )newFilter;
							MetaGame.player.filterSelection.tagTeamFilterInverted = inverted;
							MetaGame.player.filterSelection.Save();
						};
					},
					false, true
				);
			}
		);
	}

	private bool HasKnockedOutWrestlers()
	{
		// Empty positions are skipped; any filled position with a knocked-out wrestler counts.
		for ( int i = 0; i < currentTagTeam.wrestlers.Length; i++ )
		{
			if ( currentTagTeam.wrestlers[i] != null && currentTagTeam.wrestlers[i].knockedOut )
			{
				return true;
			}
		}

		return false;
	}

	private void KnockedOutWrestlers()
	{
		dialogSingleButton.Show(
			"ERROR",
			string.Format( "You have some knocked out wrestlers. Replace them first." ),
			() => { dialogSingleButton.Hide(); }
		);
	}

	private bool HasCompleteTeam()
	{
		for ( int i = 0; i < currentTagTeam.wrestlers.Length; i++ )
		{
			if ( currentTagTeam.wrestlers[i] == null )
			{
				return false;
			}
		}

		return true;
	}

	private bool HasOneOrMoreWrestlers()
	{
		return !currentTagTeam.IsEmptyTeam();
	}

	/// <summary>
	/// No bout fails, a non-restricted bout passes, and a restricted bout defers to the player's
	/// check.
	/// </summary>
	private bool HasMetRestriction()
	{
		if ( boutDef == null )
		{
			return false;
		}

		if ( boutDef.type != BoutType.Restricted )
		{
			return true;
		}

		return MetaGame.player.IsMeetingRestriction( boutDef );
	}

	/// <summary>
	/// Start shows only with at least one wrestler, no knockouts, restrictions met and power in
	/// range; the text explains the first failure in the order knockouts, restriction, empty team,
	/// and the power panel shows only when power is the sole problem.
	/// </summary>
	private void UpdateStartButton()
	{
		bool isMeetingPowerRequirement = IsMeetingMinMaxPowerRequirement();
		bool hasKnockedOutWrestlers = HasKnockedOutWrestlers();
		bool hasMetRestrictions = HasMetRestriction();
		bool hasOneOrMoreWrestlers = HasOneOrMoreWrestlers();

		start.gameObject.SetActive( hasOneOrMoreWrestlers &&
		                            isMeetingPowerRequirement &&
		                            !hasKnockedOutWrestlers &&
		                            hasMetRestrictions );

		otherRequirementText.gameObject.SetActive( hasKnockedOutWrestlers ||
		                                           !hasMetRestrictions || !hasOneOrMoreWrestlers );

		powerRequirementPanel.SetActive( !isMeetingPowerRequirement &&
		                                 !hasKnockedOutWrestlers && hasMetRestrictions &&
		                                 hasOneOrMoreWrestlers );

		if ( hasKnockedOutWrestlers )
		{
			otherRequirementText.text = TextDef.Get( "squadselection", "noko" );
		}
		else if ( !hasMetRestrictions )
		{
			otherRequirementText.text = string.Format( TextDef.Get( "squadselection", "notier" ), boutDef != null ? boutDef.GetRestrictionDescription() : string.Empty );
		}
		else if ( !hasOneOrMoreWrestlers )
		{
			otherRequirementText.text = TextDef.Get( "squadselection", "nowrestlers" );
		}
		else if ( !isMeetingPowerRequirement )
		{
			// A team below the minimum shows just that number; otherwise the range is shown, e.g.
			// min 100 and max 300 give "100 - 300".
			if ( currentTagTeam.combinedPower < boutDef.minSquadPower )
			{
				powerRequirementText.text = string.Format( "{0}", boutDef.minSquadPower );
			}
			else
			{
				powerRequirementText.text = string.Format( "{0} - {1}",
					boutDef.minSquadPower, boutDef.maxSquadPower );
			}
		}
		else
		{
			// The start highlight is turned on only when every check passes.
			start.image.color = Color.white;
			startArrow.gameObject.SetActive( true );
			startShine.SetActive( true );
		}
	}

	/// <summary>
	/// Example: combinedPower 1200 after a 150 boost counts from 1050 to 1200, while without a
	/// boost both ends are 1200; the bonus shows fraction times power, 0.1 × 1200 giving +120,
	/// rounded by f0.
	/// </summary>
	private void UpdateCombinedPower()
	{
		if ( !animatingPowerValue )
		{
			// Only a positive gain holds the lock, so plain refreshes never block the next boost
			// animation.
			animatingPowerValue = ( powerImprovement > 0 );

			combinedTeamPower.StartCounter( currentTagTeam.combinedPower - powerImprovement,
				currentTagTeam.combinedPower, () =>
				{
					powerImprovement = 0;
					animatingPowerValue = false;
				}, null, null );
		}

		teamBonus.gameObject.SetActive( currentTagTeam.GetTotalTeamBonus() > 0.0f );
		teamBonus.text = string.Format( "+{0}",
			( currentTagTeam.GetTotalTeamBonus() * currentTagTeam.combinedPower ).ToString( "f0" ) );

		teamPowerBlink.text = teamBonus.text;

		if ( currentTagTeam.GetTotalTeamBonus() > 0.0f )
		{
			// The bonus colour follows the alignment of the wrestler in position 0.
			teamBonus.color = currentTagTeam.wrestlers[0].alignment == WrestlerAlignment.Face ? faceTeamBonusColor : heelTeamBonusColor;
		}

		totalPowerValue.text = string.Format( "{0}", MetaGame.player.GetTotalPower().ToString() );
	}

	private void UpdateNewWrestlers()
	{
		// The container hides at zero; otherwise the count reads like "3 new".
		newWrestlerContainer.SetActive( MetaGame.player.UnSeenWrestkerCount() > 0 );
		newWrestlers.text = string.Format( "{0} new", MetaGame.player.UnSeenWrestkerCount() );
	}

	/// <summary>
	/// The loop stops at the first pack affordable at single or multi price; the GachaTutorial pack
	/// counts only until the Bout3Played gate is cleared.
	/// </summary>
	private void UpdateNewDraft()
	{
		if ( refreshGachaBanner )
		{
			bool hasEnoughCurrencyToBuyDraft = false;

			for ( int i = 0; hasEnoughCurrencyToBuyDraft == false && i < MetaGame.meta.gachaPacks.Count; i++ )
			{
				GachaPackDef gachaPackDef = MetaGame.meta.gachaPacks[i];

				if ( gachaPackDef.prefabName != "GachaTutorial" ||
				     !MetaGame.tutorial.IsGateCleared( TutorialGate.Bout3Played ) )
				{
					hasEnoughCurrencyToBuyDraft |= MetaGame.player.HasSufficientCurrency( gachaPackDef.costAmount, gachaPackDef.costType == "Gold" );
					hasEnoughCurrencyToBuyDraft |= MetaGame.player.HasSufficientCurrency( gachaPackDef.costAmountMulti, gachaPackDef.costTypeMulti == "Gold" );
				}
			}

			newDraftContainer.SetActive( hasEnoughCurrencyToBuyDraft );
		}

		// Cleared even when nothing was recomputed, so the banner waits for the next profile
		// change.
		refreshGachaBanner = false;
	}

	/// <summary>
	/// Checks run in fixed order: bout, knockouts, locker overflow, empty team, power, restriction,
	/// and the first failure shows its dialog; clearing boutDef on failure under reverse flow keeps
	/// OnEnable from retrying.
	/// </summary>
	public void StartMiniGame()
	{
		if ( boutDef == null )
		{
			if ( ScreenManager.reverseFlow )
			{
				MetaGame.screens.ShowTab( "map", null, false, true );
			}

			return;
		}

		if ( HasKnockedOutWrestlers() )
		{
			KnockedOutWrestlers();
			if ( ScreenManager.reverseFlow )
			{
				boutDef = null;
			}
			return;
		}

		// A maxWrestlers of zero or less means no locker limit; example: 52 wrestlers with 50
		// lockers opens the overstuffed dialog.
		if ( MetaGame.player.maxWrestlers > 0 && MetaGame.player.wrestlersCount > MetaGame.player.maxWrestlers )
		{
			TooManyWrestlers();
			if ( ScreenManager.reverseFlow )
			{
				boutDef = null;
			}
			return;
		}

		if ( !HasOneOrMoreWrestlers() )
		{
			AssignMoreWrestlers();
			if ( ScreenManager.reverseFlow )
			{
				boutDef = null;
			}
			return;
		}

		if ( !IsMeetingMinMaxPowerRequirement() )
		{
			NotMeetingRequiredPowerLevel();
			if ( ScreenManager.reverseFlow )
			{
				boutDef = null;
			}
			return;
		}

		if ( !HasMetRestriction() )
		{
			NotMeetingRestriction();
			if ( ScreenManager.reverseFlow )
			{
				boutDef = null;
			}
			return;
		}

		// Input and back are blocked for the close animation; the back count is restored in the
		// callback before the bout request goes out.
		ScreenManager.instance.BlockAll( true );
		ScreenHelper.disableBackCount++;

		isBeingClosed = true;
		animationHandler.CloseScreen( MetaGame.screens.currentTabId, () =>
		{
			ScreenHelper.disableBackCount--;

			MetaGame.meta.StartBout( boutDef,
				MetaGame.player.selectedTagTeam,
				ignoreServerErrors, null, ( string err, Dictionary<string, ParseNode> res, List<Dataset.DataChange> ch ) => { } );

			ignoreServerErrors = false;

			ScreenManager.instance.BlockAll( false );
			if ( ScreenManager.reverseFlow )
			{
				boutDef = null;
			}
		} );
	}

	/// <summary>
	/// Closes this screen before the gacha tab is shown.
	/// </summary>
	public void OpenDraft()
	{
		animationHandler.CloseScreen( MetaGame.screens.currentTabId, () =>
		{
			MetaGame.screens.ShowTab( "gacha", null, false, true );
		} );
	}

	/// <summary>
	/// The info card gets a new list copied from all the player's wrestlers, with the chosen one
	/// selected and the given filter.
	/// </summary>
	private void OpenInforCard( WrestlerCard selected, PickWrestlerFilter.Filter filter )
	{
		MetaGame.inspectingWrestler = selected;
		InfoCardTabController.selectedTab = InfoCardTabController.TabType.None;

		MetaGame.screens.ShowTab( "infocard", ( GameObject go2 ) =>
		{
			InfoCardTabController.SetWrestlers( new List<WrestlerCard>( MetaGame.player.wrestlers ), MetaGame.inspectingWrestler, filter, MetaGame.player.filterSelection.inspectionFilterInverted );
		}, false, true );
	}

	/// <summary>
	/// Reuses the pick-wrestler tab as a browse list: taps and long taps open the info card, evo
	/// wrestlers are hidden, and expand and locker buttons appear only under a locker limit.
	/// </summary>
	public void OpenMyWrestlers()
	{
		InfocardHandler.wrestlers = null;

		animationHandler.CloseScreen( MetaGame.screens.currentTabId, () =>
		{
			MetaGame.screens.CloseScreen();
			MetaGame.screens.ShowTab( "dlg_pickwrestler", ( GameObject go ) =>
			{
				PickWrestler.disabledFilterCallback = null;
				PickWrestler.selectionCallback = ( WrestlerCard w ) => { OpenInforCard( w, ( PickWrestlerFilter.Filter )MetaGame.player.filterSelection.inspectionFilter ); };
				PickWrestler.longTap = ( WrestlerCard w ) => { OpenInforCard( w, ( PickWrestlerFilter.Filter )MetaGame.player.filterSelection.inspectionFilter ); };
				PickWrestler.filterCallback = ( WrestlerCard w ) => { return w.def.type != "evo"; };
				PickWrestler.headerText = "MY WRESTLERS";
				PickWrestler.cautionAboutTeams = false;
				PickWrestler.compareWrestler = null;
				PickWrestler.showExpand = MetaGame.player.maxWrestlers > 0;
				PickWrestler.showLockers = MetaGame.player.maxWrestlers > 0;
				PickWrestler.lockerCallback = null;

				PickWrestler.defaultFilter = ( PickWrestlerFilter.Filter )MetaGame.player.filterSelection.inspectionFilter;
				PickWrestler.defaultInvertedFilter = MetaGame.player.filterSelection.inspectionFilterInverted;
				PickWrestler.filterChangedCallback = ( PickWrestlerFilter.Filter newFilter, bool inverted ) =>
				{
					MetaGame.player.filterSelection.inspectionFilter = ( int )newFilter;
					MetaGame.player.filterSelection.inspectionFilterInverted = inverted;
					MetaGame.player.filterSelection.Save();
				};
			}, false, true );
		} );
	}

	private void OnInspectWrestler()
	{
	}

	/// <summary>
	/// Ignored while a bout is being started, so the screen isn't closed twice.
	/// </summary>
	public void OnBack()
	{
		if ( isBeingClosed )
		{
			return;
		}

		animationHandler.CloseScreen( MetaGame.screens.currentTabId, () =>
		{
			MetaGame.screens.LoadPreviousTab();
		} );
	}

	/// <summary>
	/// The first button opens My Wrestlers so the player can sell wrestlers; the second only
	/// closes.
	/// </summary>
	private void TooManyWrestlers()
	{
		dialogTooManyWrestlers.Show(
			string.Empty,
			string.Format( "Your gym is overstuffed!\n\n You have {0} wrestlers but only {1} lockers. Sell some wrestlers or buy more lockers to avoid a fight!",
				MetaGame.player.wrestlersCount, MetaGame.player.maxWrestlers ),
			() => { OpenMyWrestlers(); dialogTooManyWrestlers.Hide(); },
			() => { dialogTooManyWrestlers.Hide(); }
		);
	}

	private bool IsMeetingMinMaxPowerRequirement()
	{
		return true;
	}

	/// <summary>
	/// Uses combinedPowerWithBonus against the bout's limits; example: min 500 with 480 gives TEAM
	/// TOO WEAK.
	/// </summary>
	private void NotMeetingRequiredPowerLevel()
	{
		string message = string.Empty;
		string title = string.Empty;

		if ( currentTagTeam.combinedPowerWithBonus < boutDef.minSquadPower )
		{
			title = "TEAM TOO WEAK";

			message = string.Format( "Your team doesn't have enough power to play this match. Swap some wrestlers to meet the power recommedation." );
		}
		else if ( currentTagTeam.combinedPowerWithBonus > boutDef.maxSquadPower )
		{
			title = "TEAM TOO STRONG";

			message = string.Format( "Your team has too much power. Swap some wrestlers to meet the power recommedation." );
		}

		dialogPowerRequirementWarning.Show(
			title, message,
			() =>
			{
				dialogPowerRequirementWarning.Hide();
			}
		);
	}

	/// <summary>
	/// The bout's restriction text is shown inside the dialog body in a fixed colour.
	/// </summary>
	private void NotMeetingRestriction()
	{
		string message = boutDef.GetRestrictionDescription();

		dialogSingleButton.Show(
			"ERROR",
			string.Format( "Looks like you brought the wrong wrestlers for this match:\n\n<color=#000033>{0}</color>",
				message ),
			() => { dialogSingleButton.Hide(); }
		);
	}

	/// <summary>
	/// Shown by StartMiniGame when the team has no wrestlers.
	/// </summary>
	private void AssignMoreWrestlers()
	{
		dialogSingleButton.Show(
			"ERROR",
			string.Format( "Assign some wrestlers to your team" ),
			() => { dialogSingleButton.Hide(); }
		);
	}
}
