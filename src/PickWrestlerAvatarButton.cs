/*
 * One wrestler card button in the pick list. SetButton fills it from a WrestlerCard and the
 * current sort: name, the stat for that sort, an arrow against a comparison card, tier stars,
 * alignment, banners and knock-out colour intensity. Taps go through OnClick to one of the
 * delegates the list assigned: the disabled message, the tag-team caution, toggling
 * multi-selection in the shared PickWrestler.selectedCards, or a plain pick. A plain pick is held
 * back while a tutorial screen runs. Update keeps the knock-out overlay and timer current.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class PickWrestlerAvatarButton : MonoBehaviour
{
	public Text wname;

	internal WrestlerCard wrestler;

	public GameObject tierWidget;
	public GameObject priceWidget;

	public GameObject selectedWidget;
	public GameObject selectedIndicator;

	public GameObject tagTeamWidget;
	public GameObject statsWidget;
	public Image[] stars;

	public Image arrow;
	public Sprite upArrow;
	public Sprite downArrow;

	public Image alignmentIcon;
	public Sprite[] alignmentIcons;

	public Text statsValue;

	public Button button;
	public Image avatar;

	public Image buttonBackgroundImage;
	public Image isNewBanner;

	public Image isPromoteReadyBanner;
	
	public Color buttonDisabledColor;

	public GestureHandler gestureHandler;

	public string disabledMessage { get; set; }

	bool isDisabled;

	PickWrestler dialog;

	public Image knockedOutImage;
	public Text knockedOutTimer;
	public Image[] bwElements;

	public Material bwMaterial;

	public delegate void OnDisabledClickCallback(WrestlerCard w, string message);
	public OnDisabledClickCallback disabledClick;

	public delegate void OnCardInTeamPickedCallback(WrestlerCard w);
	public OnCardInTeamPickedCallback cardInTeamPicked;

	public delegate void OnCardInTeamSelectedCallback(PickWrestlerAvatarButton b);
	public OnCardInTeamSelectedCallback cardInTeamSelected;

	public delegate void OnWrestlerPickedCallback(WrestlerCard w);
	public OnWrestlerPickedCallback wrestlerPicked;

	public delegate void OnLongTapCallback(WrestlerCard w);
	public OnLongTapCallback longTap;
	
	public delegate void OnSelectionChangeCallback(WrestlerCard w, bool isSelected);
	public OnSelectionChangeCallback onSelectionChange;

	public void SetButton(PickWrestler dlg, WrestlerCard w, bool showSelectedWidget = false, PickWrestlerFilter.Filter filter = PickWrestlerFilter.Filter.Attack, WrestlerCard compareWrestler = null)
	{
		if (!MetaGame.tutorial.IsGateCleared (TutorialGate.SwapWrestlers) 
			|| !MetaGame.tutorial.IsGateCleared (TutorialGate.SwapWrestlers)) {
			Destroy (gestureHandler);
		}

		dialog = dlg;

		// Assign our wrestler reference
		wrestler = w;

		// Set the UI elements
		if (wname != null)
		{
			wname.text = w.def.nameEn;
		}
		
		// The price widget shows only under the Price sort. The stat widget hides a zero value,
		// except under Fans.
		priceWidget.SetActive(filter == PickWrestlerFilter.Filter.Price);
		
		int val = GetFilteredStatsValue(wrestler, filter);

		statsWidget.SetActive(val != 0 || filter == PickWrestlerFilter.Filter.Fans);
		statsValue.text = val.ToString();

		UpdateCompareArrow(filter, compareWrestler);

		alignmentIcon.gameObject.SetActive(filter == PickWrestlerFilter.Filter.Alignment);
		// The alignment enum value indexes alignmentIcons, so the array needs an entry for every
		// alignment value.
		alignmentIcon.sprite = alignmentIcons[(int)wrestler.alignment];

		for (int i=0; i<stars.Length; i++)
		{
			int level = (i+1);
			// Star i is lit when i+1 is at most the tier: tier 3 lights stars 0 to 2.
			stars[i].gameObject.SetActive(level <= wrestler.def.tier);
		}

		selectedWidget.SetActive(showSelectedWidget);
		tagTeamWidget.SetActive(w.tagTeam != null);

		avatar.sprite = w.def.GetSprite(WrestlerSpriteType.Puck);

		// In multi-select mode the tick comes from the shared list, so a rebuilt list keeps
		// earlier ticks.
		if (showSelectedWidget && PickWrestler.selectedCards != null)
		{
			SetSelected(PickWrestler.selectedCards.Contains(w));
		}
		else
		{
			SetSelected(false);
		}

		for (int i=0; i<bwElements.Length; i++)
		{
			bwElements[i].material = Instantiate<Material>(bwMaterial); // This is important, if the material isn't unique it will impact others UI as well
		}
		
		// Knocked-out cards get intensity 0 and others 1; Update keeps this in step later.
		SetColorIntensity(wrestler.knockedOut ? 0.0f : 1.0f);
		
		bool hasWrestlerbeenSeen = MetaGame.player.HasSeenWrestler(w);

		isNewBanner.gameObject.SetActive(hasWrestlerbeenSeen && w.dupes == 0 && w.tagTeam == null);
		isPromoteReadyBanner.gameObject.SetActive(w.CanPromoteWhenBeltAssigned() || w.CanBePromoted() == null);
	}

	private int GetFilteredStatsValue(WrestlerCard w, PickWrestlerFilter.Filter f)
	{
		// This debug flag shows the definition id instead, which int.Parse needs to be numeric.
		if (DebugMenu.showFullBodyScaleParameter)
		{
			return int.Parse(w.def.id);
		}
		
		if (f == PickWrestlerFilter.Filter.Attack)
		{
			return w.attack;
		}
		
		if (f == PickWrestlerFilter.Filter.Health)
		{
			return w.hp;
		}
		
		if (f == PickWrestlerFilter.Filter.Range)
		{
			return w.range;
		}
		
		if (f == PickWrestlerFilter.Filter.Weight)
		{
			return w.weight;
		}
		
		if (f == PickWrestlerFilter.Filter.Power)
		{
			return w.power;
		}
		
		if (f == PickWrestlerFilter.Filter.Fans)
		{
			return w.fans;
		}

		if (f == PickWrestlerFilter.Filter.Price)
		{
			return w.salePrice;
		}
		
		if (f == PickWrestlerFilter.Filter.Level)
		{
			return w.level;
		}

		// Sorts not handled here, such as Alignment, give 0, which hides the stat widget.
		return 0;
	}

	private void UpdateCompareArrow(PickWrestlerFilter.Filter filter, WrestlerCard compare)
	{
		int me = GetFilteredStatsValue(wrestler, filter);
		// With no comparison card the value meets itself, diff is 0 and the arrow hides. Attack 12
		// against 10 gives diff 2 and the up arrow.
		int cmp = compare != null ? GetFilteredStatsValue(compare, filter) : me;

		int diff = me-cmp;

		arrow.gameObject.SetActive(diff != 0);

		if (diff > 0)
		{
			arrow.sprite = upArrow;
		}

		if (diff < 0)
		{
			arrow.sprite = downArrow;
		}
	}
	
	public void SetDisabled(string message)
	{
		isDisabled = true;
		buttonBackgroundImage.color = buttonDisabledColor;
		avatar.color = buttonDisabledColor;

		disabledMessage = message;
	}

	private void OnDisabledClick(WrestlerCard w, string message)
	{
		if (disabledClick != null)
		{
			disabledClick(w, message);
		}
	}

	private void OnCardInTeam(WrestlerCard w)
	{
		if (cardInTeamPicked != null)
		{
			cardInTeamPicked(w);
		}
	}
	
	private void OnCardInTeam(PickWrestlerAvatarButton b)
	{
		if (cardInTeamSelected != null)
		{
			cardInTeamSelected(b);
		}
	}

	private void OnWrestlerPicked(WrestlerCard w)
	{
		// While a tutorial screen runs, the pick is delivered once it ends, checked once per
		// frame.
		if (TutorialScreen.IsRunningScreen())
		{
			StartCoroutine(WaitForTutorial(w));
		}
		else if (wrestlerPicked != null)
		{
			wrestlerPicked(w);
		}
	}
	
	private IEnumerator WaitForTutorial(WrestlerCard w)
	{
		while (TutorialScreen.IsRunningScreen())
		{
			yield return null;
		}
		
		if (wrestlerPicked != null)
		{
			wrestlerPicked(w);
		}
	}
	
	private void OnSelectionChange(WrestlerCard w, bool isSelected)
	{
		if (onSelectionChange != null)
		{
			onSelectionChange(w, isSelected);
		}
	}
	
	private int GetPickedWrestlers()
	{
		if (dialog == null)
		{
			return 0;
		}
		
		return dialog.GetPickedWrestlers().Count;
	}

	public void OnClick()
	{
		// The branch order sets priority: disabled first, then the tag-team caution outside
		// multi-select, then toggling in multi-select, then a plain pick.
		if (isDisabled)
		{
			OnDisabledClick(wrestler, disabledMessage);
		}
		else if (wrestler != null && PickWrestler.cautionAboutTeams && wrestler.tagTeam != null && !selectedWidget.activeSelf)
		{
			OnCardInTeam(wrestler);
		}
		else if (selectedWidget.activeSelf)
		{
			SetSelected(!IsSelected());
		}
		else
		{
			OnWrestlerPicked(wrestler);
		}
	}

	public void OnLongTap()
	{
		if (longTap != null)
		{
			longTap(wrestler);
		}
	}

	public void SetSelected(bool selected)
	{
		// Add is guarded against duplicates, so selecting twice keeps a single entry.
		if (!selected && PickWrestler.selectedCards.Contains(wrestler))
		{
			PickWrestler.selectedCards.Remove(wrestler);
		}
		else if (selected && !PickWrestler.selectedCards.Contains(wrestler))
		{
			PickWrestler.selectedCards.Add(wrestler);
		}
	
		selectedIndicator.SetActive(selected);
		
		OnSelectionChange(wrestler, selected);
	}
	
	public bool IsSelected()
	{
		// The indicator's active state is what counts as selected; PickWrestler.GetPickedWrestlers
		// reads it.
		return selectedIndicator.activeSelf;
	}

	float updateTime = 0;
	void Update()
	{
		// Runs every frame while colour disagrees with the knock-out state, and otherwise at most
		// once a second.
		if (!ShouldUpdateColorIntensity())
		{
			if (updateTime + 1.0f > Time.time)
			{
				return; // Not enough time has passed to consider updating the knock out information
			}

			updateTime = Time.time;
		}

		if (wrestler != null && knockedOutImage != null)
		{
			if (wrestler.knockedOut)
			{
				knockedOutImage.gameObject.SetActive(true);
				// Minutes left are the def's knockOutTime divided by 60, minus the minutes since
				// the knock-out. For example, 5.5 left shows "5:30".
				float timer = wrestler.def.knockOutTime/60f - Brameren.TimeHelper.minutesSince(wrestler.knockOutTime);

				knockedOutTimer.text = string.Format("{0}:{1:D2}", (int)timer, (int)((int)(timer*60f) % 60));
			}
			else
			{
				knockedOutImage.gameObject.SetActive(false);
			}

			SetColorIntensity(wrestler.knockedOut ? 0.0f : 1.0f);
		}
	}
	
	void SetColorIntensity(float intensity)
	{
		// The per-card material copies made in SetButton keep this change off other cards.
		int id = Shader.PropertyToID("_bwIntensity");
		
		for (int i=0; i<bwElements.Length; i++)
		{
			bwElements[i].materialForRendering.SetFloat(id, intensity);
		}
	}
	
	/// <summary>
	/// The first element's material stands for all of them; true means its intensity doesn't yet
	/// match the knock-out state.
	/// </summary>
	bool ShouldUpdateColorIntensity()
	{
		float intensity = 0;
		
		int id = Shader.PropertyToID("_bwIntensity");
		if (bwElements.Length > 0)
		{
			intensity = bwElements[0].materialForRendering.GetFloat(id);
		}
		
		if (wrestler != null)
		{
			if (intensity > 0 && wrestler.knockedOut)
			{
				return true;
			}
			
			if (intensity < 1 && !wrestler.knockedOut)
			{
				return true;
			}
		}
		
		return false;
	}
}
