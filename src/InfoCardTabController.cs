/*
 * Runs the wrestler info card screen. Callers fill the static wrestler list and the wrestler to
 * inspect through SetWrestler or SetWrestlers before the screen is enabled. OnEnable then destroys
 * old cards and starts Initialize, which waits for MetaGame.ready, sorts the list and builds
 * either one card per wrestler or a single card that the arrows page through by selectedIndex. Tab
 * toggles go through SetTab, which stores the static selectedTab and broadcasts it to every card
 * through the static tabChanged event. Selling opens a confirmation dialog and returns to the
 * previous tab once the sale succeeds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class InfoCardTabController : MonoBehaviour
{
	public enum TabType
	{
		None = -1,
		Stats,
		Promotion,
		Abilities,
		Info
	}

	public delegate void BackCallback();

	public delegate void TabChangedCallback(TabType tab);

	public ScrollRectSnap scrollSnap;
	public ScrollRect scrollRect;
	public PickWrestlerFilter pickWrestlerFilter;

	[Header("Tab buttons")]
	public ToggleGroup toggleGroup;
	public Toggle[] toggleButtons;
	public Image promoteBanner;

	[Header("wrestler card element")]
	public InfoCardElement infocardTemplate;
	public Transform list;
	public ScreenHelper screenHelper;
	[Header("Sell")]
	public TabStoreConfirmation sellDialog;
	public AudioSequence sellSound;

	/// <summary>
	/// Static, so the last chosen tab is kept between openings; None makes Initialize fall back to
	/// Stats.
	/// </summary>
	public static TabType selectedTab = TabType.None;

	public static BackCallback onBack;

	public static TabChangedCallback tabChanged;

	/// <summary>
	/// Set by SetWrestler or SetWrestlers; when null, Initialize shows the first wrestler of the
	/// sorted list.
	/// </summary>
	private static WrestlerCard inspectingWrestler;

	public static List<WrestlerCard> wrestlers;

	private static PickWrestlerFilter.Filter sortingFilter;

	private static bool inversedSorting;

	/// <summary>
	/// Set when OnEnable runs before MetaGame is ready; Initialize then appends the debug
	/// wrestlers.
	/// </summary>
	private bool debugMode;

	private bool scroll;

	private InfoCardElement infoCardElement;

	private int selectedIndex;

	private IEnumerator Start()
	{
		screenHelper.onBackButton = OnBack;
		yield return null;
	}

	private void OnEnable()
	{
		if (!MetaGame.ready)
		{
			debugMode = true;
		}
		// Old cards must be removed, and tabChanged reset, before Initialize builds new ones, or
		// stale cards would keep receiving tab changes.
		ClearList(list, infocardTemplate);
		StartCoroutine(Initialize());
	}

	/// <summary>
	/// Replaces the list with a one-entry list; sortingFilter and inversedSorting keep whatever a
	/// previous SetWrestlers left, and the tab is shown only when onShown is given.
	/// </summary>
	public static void SetWrestler(WrestlerCard w, ScreenManager.LoadCallback onShown = null)
	{
		wrestlers = new List<WrestlerCard>();
		inspectingWrestler = w;
		wrestlers.Add(w);
		if (onShown != null)
		{
			MetaGame.screens.ShowTab("infocard", onShown);
		}
	}

	/// <summary>
	/// Copies the entries into a new list held by this class, so later sorting replaces only that
	/// list.
	/// </summary>
	public static void SetWrestlers(List<WrestlerCard> wrestlerList, WrestlerCard _inspectWrestler, PickWrestlerFilter.Filter _sortingFilter = PickWrestlerFilter.Filter.Recent, bool _inversedSorting = false)
	{
		wrestlers = new List<WrestlerCard>();
		inspectingWrestler = _inspectWrestler;
		inversedSorting = _inversedSorting;
		sortingFilter = _sortingFilter;
		for (int i = 0; i < wrestlerList.Count; i++)
		{
			wrestlers.Add(wrestlerList[i]);
		}
	}

	/// <summary>
	/// Appends five entries built from three cards, the first two appearing twice, to give the
	/// pager something to step through.
	/// </summary>
	private void CreateDebugWrestlers()
	{
		WrestlerDef wrestlerDef = WrestlerDef.FindById("150");
		WrestlerDef wrestlerDef2 = WrestlerDef.FindById("109");
		WrestlerDef wrestlerDef3 = WrestlerDef.FindById("112");
		WrestlerCard item = new WrestlerCard(null, wrestlerDef2);
		WrestlerCard item2 = new WrestlerCard(null, wrestlerDef3);
		WrestlerCard item3 = new WrestlerCard(null, wrestlerDef);
		if (wrestlers == null)
		{
			wrestlers = new List<WrestlerCard>();
		}
		wrestlers.Add(item);
		wrestlers.Add(item2);
		wrestlers.Add(item3);
		wrestlers.Add(item2);
		wrestlers.Add(item);
	}

	private IEnumerator Initialize()
	{
		// Waits one frame before reading the static state, then keeps waiting until MetaGame is
		// ready.
		yield return null;
		selectedIndex = 0;
		while (!MetaGame.ready)
		{
			yield return null;
		}
		if (debugMode)
		{
			CreateDebugWrestlers();
		}
		if (wrestlers.Count > 0)
		{
			pickWrestlerFilter.SetSelectedFilter(sortingFilter, inversedSorting);
			wrestlers = pickWrestlerFilter.GetSortedResult(wrestlers, inversedSorting);
		}
		// Needs at least one wrestler in the list when no wrestler is being inspected.
		WrestlerCard selectedCard = ((inspectingWrestler != null) ? inspectingWrestler : wrestlers[0]);
		scrollRect.enabled = scroll;
		if (scroll)
		{
			for (int i = 0; i < wrestlers.Count; i++)
			{
				CreateItem(list, wrestlers[i], i > 0, i < wrestlers.Count - 1);
			}
			scrollSnap.SetScreens(wrestlers.Count, GerSelectedIndex());
			scrollSnap.screenChanged = OnSwitchedWrestler;
			SelectWrestler(selectedCard);
		}
		else
		{
			// Example: three wrestlers with the inspected one at index 1 shows both arrows; if it
			// is absent from the sorted list, IndexOf gives -1 and no left arrow is shown.
			selectedIndex = wrestlers.IndexOf(selectedCard);
			infoCardElement = CreateItem(list, selectedCard, selectedIndex > 0, selectedIndex < wrestlers.Count - 1);
			SelectWrestler(selectedCard);
		}
		if (selectedTab == TabType.None)
		{
			selectedTab = TabType.Stats;
		}
		// Runs after the cards exist, so the broadcast overrides the Stats tab that CreateItem
		// gave each card.
		EnableTab(selectedTab);
	}

	/// <summary>
	/// The toggle index is cast to TabType, so toggleButtons must follow the enum order Stats,
	/// Promotion, Abilities, Info.
	/// </summary>
	private void EnableTab(TabType type)
	{
		SetTab(type);
		for (int i = 0; i < toggleButtons.Length; i++)
		{
			if (type == (TabType)i)
			{
				toggleButtons[i].isOn = true;
			}
		}
	}

	/// <summary>
	/// Returns the inspected wrestler's position in the sorted list, or -1 if it is null or not
	/// present.
	/// </summary>
	private int GerSelectedIndex()
	{
		for (int i = 0; i < wrestlers.Count; i++)
		{
			if (inspectingWrestler != null && inspectingWrestler == wrestlers[i])
			{
				return i;
			}
		}
		return -1;
	}

	public void OnTogglePromotion(bool enabled)
	{
		if (enabled)
		{
			SetTab(TabType.Promotion);
		}
	}

	public void OnToggleInfo(bool enabled)
	{
		if (enabled)
		{
			SetTab(TabType.Info);
		}
	}

	public void OnToggleStats(bool enabled)
	{
		if (enabled)
		{
			SetTab(TabType.Stats);
		}
	}

	public void OnToggleAbilities(bool enabled)
	{
		if (enabled)
		{
			SetTab(TabType.Abilities);
		}
	}

	/// <summary>
	/// Plays the button sound, stores the tab statically and notifies every card subscribed in
	/// CreateItem.
	/// </summary>
	private void SetTab(TabType tab)
	{
		UIAudio.instance.buttonPress.Play();
		selectedTab = tab;
		if (tabChanged != null)
		{
			tabChanged(tab);
		}
	}

	/// <summary>
	/// Hides the template and destroys every other card child, or every child when there is no
	/// template, then clears tabChanged so only cards made afterwards are subscribed.
	/// </summary>
	private void ClearList(Transform list, InfoCardElement template)
	{
		if (template != null)
		{
			template.gameObject.SetActive(false);
		}
		foreach (Transform item in list)
		{
			InfoCardElement component = item.GetComponent<InfoCardElement>();
			if (template == null || (component != null && component != template))
			{
				item.gameObject.SetActive(false);
				tabChanged -= component.SetTab;
				Object.Destroy(item.gameObject);
			}
		}
		tabChanged = null;
	}

	/// <summary>
	/// Each card subscribes to tabChanged and starts on Stats; its arrows call back into
	/// NextWrestler and PreviousWrestler, and its sell action into OnSell.
	/// </summary>
	private InfoCardElement CreateItem(Transform root, WrestlerCard card, bool hasLeftPage, bool hasRightPage)
	{
		InfoCardElement infoCardElement = Object.Instantiate(infocardTemplate);
		infoCardElement.transform.SetParent(root, false);
		tabChanged += infoCardElement.SetTab;
		infoCardElement.SetElement(card, hasLeftPage, hasRightPage, OnSell, NextWrestler, PreviousWrestler);
		infoCardElement.SetTab(TabType.Stats);
		infoCardElement.gameObject.SetActive(true);
		return infoCardElement;
	}

	/// <summary>
	/// Stays on the last wrestler at the end of the list; with three wrestlers, index 1 moves to 2,
	/// the right arrow hides and the left stays visible.
	/// </summary>
	private void NextWrestler()
	{
		if (selectedIndex < wrestlers.Count - 1)
		{
			selectedIndex++;
		}
		UIAudio.instance.buttonPress.Play();
		infoCardElement.leftArrow.gameObject.SetActive(selectedIndex > 0 && wrestlers.Count > 0);
		infoCardElement.rightArrow.gameObject.SetActive(selectedIndex < wrestlers.Count - 1);
		infoCardElement.SetWrestler(wrestlers[selectedIndex]);
		SelectWrestler(wrestlers[selectedIndex]);
	}

	/// <summary>
	/// Stays at index 0 at the start; the arrows and the single card are then refreshed for the new
	/// index.
	/// </summary>
	private void PreviousWrestler()
	{
		if (selectedIndex > 0)
		{
			selectedIndex--;
		}
		UIAudio.instance.buttonPress.Play();
		infoCardElement.leftArrow.gameObject.SetActive(selectedIndex > 0);
		infoCardElement.rightArrow.gameObject.SetActive(selectedIndex < wrestlers.Count - 1);
		infoCardElement.SetWrestler(wrestlers[selectedIndex]);
		SelectWrestler(wrestlers[selectedIndex]);
	}

	/// <summary>
	/// Writes a counter such as "2 of 3" for selectedIndex 1 in a list of three, and clears it for
	/// an empty list.
	/// </summary>
	private void SelectWrestler(WrestlerCard w)
	{
		if (wrestlers.Count > 0)
		{
			MetaGame.screens.rightText.text = string.Format("{0} of {1}", selectedIndex + 1, wrestlers.Count);
		}
		else
		{
			MetaGame.screens.rightText.text = string.Empty;
		}
		OnElementChange(w);
	}

	/// <summary>
	/// Called by the scroll snap with the screen index; it only refreshes the promote banner and
	/// leaves selectedIndex as it is.
	/// </summary>
	private void OnSwitchedWrestler(int index)
	{
		OnElementChange(wrestlers[index]);
	}

	/// <summary>
	/// A null result from CanBePromoted means the wrestler can be promoted, matching its use on the
	/// promotion tab.
	/// </summary>
	private void OnElementChange(WrestlerCard w)
	{
		promoteBanner.gameObject.SetActive(w.CanPromoteWhenBeltAssigned() || w.CanBePromoted() == null);
	}

	/// <summary>
	/// The message changes when the wrestler is in the player's tag team. On confirm, the buttons
	/// are disabled while the sale runs; the callback hides the dialog and leaves the screen only
	/// when the sale succeeded.
	/// </summary>
	private void OnSell(WrestlerCard w)
	{
		string message = ((!MetaGame.player.IsInTagTEam(w)) ? (string.Format("Do you really want to sell\n<color=#0000AA>{0}</color>?", w.def.nameEn) ) : (string.Format("<color=#0000AA>{0}</color> is in your team.\n Are you sure you want to sell this wrestler?", w.def.nameEn) ) );
		sellDialog.SetupConfirmation(null, message,string.Format("{0:#,###,###.##}", w.salePrice), delegate
		{
			sellSound.Play();
			sellDialog.EnableButtons(false);
			MetaGame.meta.SellWrestler(w, delegate(bool ok)
			{
				sellDialog.Hide();
				if (ok)
				{
					OnBack();
				}
			});
		}, delegate
		{
			sellDialog.Hide();
		});
		sellDialog.Show();
	}

	/// <summary>
	/// Runs the static onBack hook before the previous tab is loaded.
	/// </summary>
	public void OnBack()
	{
		if (onBack != null)
		{
			onBack();
		}
		UIAudio.instance.buttonPress.Play();
		MetaGame.screens.LoadPreviousTab();
	}
}
