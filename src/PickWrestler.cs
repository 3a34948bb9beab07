/*
 * Screen that lists the player's wrestlers, or in useDefs mode one card per wrestler definition,
 * as buttons, and hands the pick back through static callbacks. Callers configure it beforehand
 * through static fields: filter, disabled and selection callbacks, header text, mode flags and the
 * default sort. On enable it applies the default sort and starts a coroutine that rebuilds the
 * list under root with a short pause after each button. A sort change restarts that coroutine.
 * Picking, multi-picking or going back resets part of the static configuration and saves the
 * filter selection if the sort changed.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;

public class PickWrestler : MonoBehaviour {
	
	public PickWrestlerAvatarButton button;
	public PickWrestlerFilter filter;
	
	public PickFilterDialog filterDialogTemplate;
	public GameObject filterDialogRoot;
	
	public BtnLocker lockerButton;
	public BtnExpandGym expandGymButton;

	public ScreenHelper screenHelper;

	public RectTransform root;

	public PopupDialog popupDialog;


	public CurrencyStore currencyStore;

	public LockerStore lockerStore;


	/// <summary>
	/// When set, only cards for which it returns true get a button; null lists every card.
	/// </summary>
	public delegate bool FilterCallback(WrestlerCard w);
	public static FilterCallback filterCallback;

	/// <summary>
	/// True shows the card greyed out; the out message is what the popup shows when that card is
	/// tapped.
	/// </summary>
	public delegate bool DisabledFilterCallback(WrestlerCard w, out string disabledMessage);
	public static DisabledFilterCallback disabledFilterCallback;

	public delegate void SelectionCallback(WrestlerCard w);
	public static SelectionCallback selectionCallback;

	public delegate void OnLongTapCallback(WrestlerCard w);
	public static OnLongTapCallback longTap;

	public delegate void OnLockerCallback();
	public static OnLockerCallback lockerCallback;

	public delegate void MultipleSelectionCallback(List<WrestlerCard> w);
	public static MultipleSelectionCallback multipleSelectionCallback;
	
	public delegate void OnFilterChangedCallback(PickWrestlerFilter.Filter newFilter, bool inverted);
	public static OnFilterChangedCallback filterChangedCallback;

	/// <summary>
	/// Card the others are measured against: it gets no button of its own, and each button's arrow
	/// compares its stat with this card's.
	/// </summary>
	public static WrestlerCard compareWrestler = null;

	public static string headerText = "SELECT WRESTLER";

	public static bool cautionAboutTeams = false;

	public static bool useDefs = false;

	public static bool pickEmpty = false;

	public static bool showExpand = false;

	public static bool showLockers = false;
	
	/// <summary>
	/// Static, so the last chosen sort carries over to the next opening; OnFilterChanged overwrites
	/// it.
	/// </summary>
	public static PickWrestlerFilter.Filter defaultFilter = PickWrestlerFilter.Filter.Power;
	public static bool defaultInvertedFilter = false;

	/// <summary>
	/// True when the sort differs from the default at change time; it gates saving the filter
	/// selection on leaving.
	/// </summary>
	private bool filterChanged;
	private bool updatingList; //Prevents concurrent coroutines from running
	/// <summary>
	/// Pause after each created button, spreading list building over several frames.
	/// </summary>
	private float loadingDelay = 0.01f;
	
	public static List<WrestlerCard> selectedCards = new List<WrestlerCard>();
	
	void Start()
	{
		MetaGame.Create();

		filter.onFilterChanged += OnFilterChanged;

		screenHelper.onBackButton += OnBack;
	}

	void OnDestroy()
	{
		filter.onFilterChanged -= OnFilterChanged;

		screenHelper.onBackButton -= OnBack;
	}

	void OnEnable()
	{
		popupDialog.Hide();

		filterChanged = false;

		// Set wrestler list count X/X
		SetHeader(headerText);

		// The right button opens the filter dialog; OnFilterChanged replaces this placeholder text
		// with the real sort name.
		MetaGame.screens.SetRightButtonCallback(this.OpenPickFilterDialog, "SORTED BY NONE", false, true);

		filter.SetSelectedFilter(defaultFilter, defaultInvertedFilter);

		StartUpdatingList();
	}

	void OnDisable()
	{
		ResetScreen();
	}

	void OnTabLoaded()
	{

	}

	/// <summary>
	/// The order is: clear old children, then the optional expand button first, then wrestler or
	/// definition cards with a pause after each, then locker slots, then seen-flag clearing and the
	/// tutorial event. A restart can stop it at any pause, and the next run clears whatever was
	/// already built.
	/// </summary>
	IEnumerator UpdateWrestlerList()
	{
		updatingList = true;

		foreach (Transform child in root)
		{
			// Destroy only takes effect at the end of the frame, so children are hidden and
			// detached now to keep them out of the layout and out of GetComponentsInChildren.
			child.gameObject.SetActive(false);
			Destroy(child.gameObject);
		}

		root.DetachChildren();

		// A maxWrestlers of -1 means no limit, so there is nothing to expand.
		if (showExpand && !useDefs && MetaGame.player.maxWrestlers != -1)
		{
			BtnExpandGym expand = (BtnExpandGym)Instantiate(expandGymButton);

			expand.transform.SetParent(root, false);

			expand.onClick = delegate() {
				OnExpandGym();
			};
		}

		// Shared by all cards, each disabledFilterCallback call overwrites it; with no callback it
		// stays empty.
		string disabledMessage = string.Empty;

		if (!useDefs && MetaGame.meta != null)
		{
			// Grab all wrestlers filtered and add sort order
			List<WrestlerCard> sortedWrestlers = filter.GetSortedResult(MetaGame.player.wrestlers, filter.GetCurrentInvertedState());

			for (int i=0; i<sortedWrestlers.Count; i++)
			{
				WrestlerCard sw = sortedWrestlers[i];

				if (filterCallback == null || filterCallback(sw))
				{
					bool buttonDisabled = false;

					if (disabledFilterCallback != null)
					{
						buttonDisabled = disabledFilterCallback(sw, out disabledMessage);
					}
					
					CreateButton(sw, buttonDisabled, disabledMessage);

					yield return new WaitForSeconds(loadingDelay);
				}
			}
		}

		if (useDefs)
		{
			foreach (KeyValuePair<string, WrestlerDef> d in MetaGame.meta.wrestlers)
			{
				var w = new WrestlerCard(null, d.Value);
				
				if (filterCallback == null || filterCallback(w))
				{
					bool buttonDisabled = false;
					
					if (disabledFilterCallback != null)
					{
						buttonDisabled = disabledFilterCallback(w, out disabledMessage);
					}
					
					CreateButton(w, buttonDisabled, disabledMessage);
					yield return new WaitForSeconds(loadingDelay);
				}
			}
		}
		
		// Cleared before the locker step, but nothing below yields, so the coroutine finishes in
		// this same frame.
		updatingList = false;
		
		if (showLockers)
		{
			if (MetaGame.player.maxWrestlers == -1)
			{
				if (!showExpand)
				{
					CreateLockerButton();
				}
			}
			else
			{
				// With maxWrestlers 20 and wrestlersCount 18 this makes 2 locker buttons. A full
				// roster makes none unless pickEmpty forces at least one.
				int emptySlotsLeft = MetaGame.player.maxWrestlers - MetaGame.player.wrestlersCount;
				
				if (pickEmpty)
				{
					emptySlotsLeft = Mathf.Max(MetaGame.player.maxWrestlers - MetaGame.player.wrestlersCount, 1);
				}
				
				if (emptySlotsLeft > 0)
				{
					for (int i=0; i<emptySlotsLeft; i++)
					{
						CreateLockerButton();
					}
				}
			}
		}
		
		if (!useDefs)
		{
			ClearNewWrestlerFlags();
		}
	
		MetaGame.tutorial.OnTutorialEvent(TutorialEvent.PICK_WRESTLER_LOADED);
	}
	
	/// <summary>
	/// Records the newest wrestler as seen after the list has shown it; the seen id only moves
	/// forward.
	/// </summary>
	private void ClearNewWrestlerFlags()
	{
		WrestlerCard lastAdded = MetaGame.player.GetLastAddedWrestler();
		if (lastAdded == null)
		{
			return;
		}
		
		if (lastAdded.id > MetaGame.player.lastSeenWrestlerId)
		{
			MetaGame.player.SetLastSeenWrestler(lastAdded);
		}
	}

	public void OnFilterChanged(PickWrestlerFilter.Filter newFilter, bool inverted)
	{
		// Compared with the static defaults, not the previous call, so reapplying the same sort
		// leaves the list untouched.
		filterChanged = defaultFilter != newFilter || inverted != defaultInvertedFilter; 
		
		MetaGame.screens.SetRightButtonText( string.Format("SORTED BY {0}", filter.GetFilterName().ToUpper()) );

		if (!filterChanged)
		{
			return;
		}

		defaultFilter = newFilter;
		defaultInvertedFilter = inverted;

		if (filterChangedCallback != null)
		{
			filterChangedCallback.Invoke(newFilter, inverted);
		}

		StartUpdatingList();
	}

	/// <summary>
	/// Started and stopped by name, because StopCoroutine with a string only stops coroutines
	/// started with that same string.
	/// </summary>
	private void StartUpdatingList()
	{
		if (updatingList)
		{
			StopCoroutine("UpdateWrestlerList");
		}
		
		StartCoroutine("UpdateWrestlerList");
	}

	/// <summary>
	/// Reuses one dialog instance: it is given this screen's filter and moved under
	/// filterDialogRoot before it shows.
	/// </summary>
	public void OpenPickFilterDialog()
	{
		filterDialogRoot.SetActive(true);
		filterDialogTemplate.gameObject.SetActive(true);
		
		filterDialogTemplate.filter = filter;
		filterDialogTemplate.transform.SetParent(filterDialogRoot.transform, false);

		// Show Filter Pop OVer
		filterDialogTemplate.gameObject.SetActive(true);
	}

	private void SetHeader(string text)
	{
		MetaGame.screens.SetTitle(text, true, !useDefs, true);

		// A limit of zero or below is shown as INFINITE.
		if (MetaGame.player.maxWrestlers > 0)
		{
			MetaGame.screens.rightText.text = string.Format("{0} / {1}", MetaGame.player.wrestlersCount, MetaGame.player.maxWrestlers);
		}
		else
		{
			MetaGame.screens.rightText.text = "INFINITE";
		}

		MetaGame.screens.SetRightButton(MetaGame.screens.blackButton);
	}

	/// <summary>
	/// Restores header text, mode flags, filterChangedCallback and compareWrestler, and empties the
	/// shared selection. showExpand, showLockers and the other callbacks are kept.
	/// </summary>
	private void ResetScreen()
	{
		headerText = "SELECT WRESTLER";
		cautionAboutTeams = false;
		useDefs = false;
		pickEmpty = false;
		filterChangedCallback = null;
		compareWrestler = null;
		
		ClearSelection();
	}

	public void OnWrestlerPicked(WrestlerCard wrestler)
	{
		UIAudio.instance.buttonPress.Play();
		
		// Resetting before the callback means any statics the callback sets for the next opening
		// survive.
		ResetScreen();

		if (selectionCallback != null)
		{
			selectionCallback(wrestler);
		}
		
		if (filterChanged)
		{
			MetaGame.player.filterSelection.Save();
		}
	}
	
	private void OnLongTap(WrestlerCard w)
	{
		if (longTap != null)
		{
			longTap(w);
		}
	}
	
	public void OnMultipleWrestlersPicked()
	{
		UIAudio.instance.buttonPress.Play();
		
		// ResetScreen empties selectedCards, but the picked list is read from the buttons'
		// indicators, so it is not lost.
		ResetScreen();
		
		GetPickedWrestlers();
		
		if (multipleSelectionCallback != null)
		{
			multipleSelectionCallback(GetPickedWrestlers());
		}
		
		if (filterChanged)
		{
			MetaGame.player.filterSelection.Save();
		}
	}
	
	private void ClearSelection()
	{
		selectedCards.Clear();
	}
	
	public List<WrestlerCard> GetPickedWrestlers()
	{
		List<WrestlerCard> retVal = new List<WrestlerCard>();
		
		PickWrestlerAvatarButton[] buttons = root.GetComponentsInChildren<PickWrestlerAvatarButton>();
		foreach (PickWrestlerAvatarButton button in buttons)
		{
			if (button.IsSelected())
			{
				retVal.Add(button.wrestler);
			}
		}
		
		return retVal;
	}

	public void OnSelectionChange(WrestlerCard wrestler, bool selected)
	{
	}

	public void OnBack()
	{
		if (filterChanged)
		{
			MetaGame.player.filterSelection.Save();
		}
		
		MetaGame.screens.LoadPreviousTab();
		
		ResetScreen();
	}

	private void CreateButton(WrestlerCard w, bool isDisabled, string disabledMessage = "")
	{
		// The comparison card itself is left out of the list.
		if (w != null && w == compareWrestler)
		{
			return;
		}

		PickWrestlerAvatarButton go = Instantiate(button, root.position, Quaternion.identity) as PickWrestlerAvatarButton;
		go.transform.SetParent(root, false);

		go.gameObject.SetActive(true);

		// Passing false for showSelectedWidget starts every button outside multi-select mode.
		go.SetButton(this, w, false, filter.GetCurrentFilter(), compareWrestler);
		go.disabledClick = OnCardDisabled;
		go.cardInTeamPicked = OnCardInTeam;
		go.cardInTeamSelected = OnCardInTeam;
		go.wrestlerPicked = OnWrestlerPicked;
		go.longTap = OnLongTap;
		go.onSelectionChange = OnSelectionChange;

		ScrollItem scroll = go.GetComponent<ScrollItem>();

		// The button template must carry a ScrollItem; its scroll area is this screen's
		// RectTransform.
		scroll.SetScrollArea(GetComponent<RectTransform>());

		if (isDisabled)
		{
			go.SetDisabled(disabledMessage);
		}
	}
	
	private void CreateLockerButton()
	{
		BtnLocker go = (BtnLocker)Instantiate(lockerButton);
		go.transform.SetParent(root, false);
		
		go.onClick = delegate() {
			OnLockerClick();
		};
	}

	public void OnCardDisabled(WrestlerCard wrestler, string disabledMessage)
	{
		popupDialog.Show(string.Empty, disabledMessage, () => { popupDialog.Hide(); }, null);
	}

	public void OnCardInTeam(PickWrestlerAvatarButton button)
	{
	}

	public void OnCardInTeam(WrestlerCard wrestler)
	{
		OnWrestlerPicked(wrestler);
	}

	/// <summary>
	/// After the locker store finishes, rerunning OnEnable rebuilds the header count and the list
	/// for the new capacity.
	/// </summary>
	public void OnExpandGym()
	{
		lockerStore.Setup(null, () => {
			ResetScreen();
			OnEnable();
		});
	}
	
	public void OnLockerClick()
	{
		if (lockerCallback != null)
		{
			lockerCallback();
		}
	}
}
