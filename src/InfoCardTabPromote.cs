/*
 * Drives the promotion tab, which shows whether a wrestler meets the fans, level and belt
 * requirements and holds the promote and change-belt actions. UpdateUI splits the work into one
 * panel method per requirement plus the promote button, and at max tier the requirement panels and
 * the button panel are hidden. Promoting confirms in a dialog, then either hands off to the
 * alignment selection tab or calls PromoteWrestler and shows the promotion stinger with before and
 * after copies. Belt changes open the belts tab filtered to the wrestler's tier and return through
 * OnBeltSelected.
 */
using UnityEngine;
using UnityEngine.UI;

public class InfoCardTabPromote : InfoCardTab
{
	[Header("Promotion Preview")]
	public PromotionPreview promotionPreview;

	[Header("Fans Panel")]
	public Text fansValue;

	public Text requiredFans;

	public Image checkBoxFans;

	public RectTransform requiredFansPanel;

	public Image requiredFansDisabledBackGround;

	public Image requiredFansPanelBackground;

	[Header("Level Panel")]
	public string valueColor = "#FFFFFF";

	public string maxValueColor = "#9C9C9C";

	public Text xpValue;

	public Text levelValue;

	public Text requiredLevel;

	public AnimatedBar xpBar;

	public Image checkBoxLevel;

	public Image requiredLevelDisabledBackground;

	public RectTransform requiredLevelPanel;

	public Image requiredLevelPanelBackground;

	[Header("Belts Panel")]
	public Image beltIcon;

	public Text beltTitle;

	public Button changeBeltButton;

	public Button changeBeltButtonAnimated;

	public string noBeltText = "NO BELTS AVAILABLE";

	public string noBeltSelectedText = "NO BELT SELECTED";

	public Image requiredBeltIcon;

	public RectTransform requiredBeltPanel;

	public Image checkBoxBelt;

	public Image requiredBeltDisabledBackground;

	public Image requiredBeltPanelBackground;

	public Sprite[] beltIcons;

	[Header("Promote button")]
	public Image promotionGlow;

	public Button promoteButton;

	public Text promoteButtonText;

	public RectTransform promoteButtonPanel;

	public Sprite activatedButton;

	public Sprite disabledButton;

	[Header("Promote dialogs")]
	public PopupDialog dialog;

	/// <summary>
	/// Set while an EquipBelt call is pending, so a second selection in that time is ignored.
	/// </summary>
	private bool equippingBelt;

	public override void SetWrestler(WrestlerCard w)
	{
		base.SetWrestler(w);
		// Refreshes only while the infocard tab is current and this panel is active.
		if (!(MetaGame.screens.currentTabId != "infocard") && base.gameObject.activeSelf)
		{
			UpdateUI(currentWrestler);
		}
	}

	private void OnEnable()
	{
		if (currentWrestler != null)
		{
			UpdateUI(currentWrestler);
		}
	}

	private void UpdateUI(WrestlerCard w)
	{
		// At max tier the requirement panels and the promote button are hidden, and the preview is
		// told it has reached the top.
		bool flag = w.def.tier == w.def.maxTier;
		promotionPreview.SetWrestler(w, flag);
		UpdateFansPanel(w, !flag);
		UpdateLevelPanel(w, !flag);
		UpdateBeltPanel(w, !flag);
		UpdatePromoteButton(w, flag);
	}

	private void UpdateFansPanel(WrestlerCard w, bool showRequirements)
	{
		fansValue.text = GetFormattedValue(w.fans);
		// The fans threshold is looked up for the wrestler's current tier.
		requiredFans.text = GetFormattedValue(MetaGame.meta.GetFansTresholdForTier(w.def.tier));
		checkBoxFans.gameObject.SetActive(w.MeetsFansRequirement());
		ShowRequirementPanel(requiredFansPanel, requiredFansPanelBackground, requiredFansDisabledBackGround, showRequirements);
	}

	private void UpdateLevelPanel(WrestlerCard w, bool showRequirements)
	{
		// Shows XP within the current level against that level's maximum, as in "120/300".
		SetPropertytext(xpValue, w.currentXpForLevel, w.levelsCurve.LevelMaxXp(w.xp));
		SetPropertytext(levelValue, w.level, w.maxLevel);
		requiredLevel.text = w.GetRequiredLevelForPromotion().ToString();
		xpBar.SetValue(w.levelFraction, false);
		checkBoxLevel.gameObject.SetActive(w.MeetsLevelRequirement());
		ShowRequirementPanel(requiredLevelPanel, requiredLevelPanelBackground, requiredLevelDisabledBackground, showRequirements);
	}

	private void UpdateBeltPanel(WrestlerCard w, bool showRequirements)
	{
		// True only when the player's belt list exists and holds a belt of the wrestler's tier;
		// the null check comes first, so the loop never reads a missing list.
		bool flag = MetaGame.player.belts != null && PlayerHasRequiredBelt(w.def.tier);
		// When such a belt exists, exactly one change button shows, and it is the animated one if
		// assigning a belt would make the wrestler promotable.
		changeBeltButton.gameObject.SetActive(flag && !currentWrestler.CanPromoteWhenBeltAssigned());
		changeBeltButtonAnimated.gameObject.SetActive(flag && currentWrestler.CanPromoteWhenBeltAssigned());
		beltIcon.gameObject.SetActive(w.HasBelt());
		if (w.HasBelt())
		{
			// Belt icons are indexed by tier minus one, so a tier 1 belt uses beltIcons[0] and the
			// array must cover the highest belt tier.
			beltIcon.sprite = beltIcons[w.belt.tier - 1];
			beltTitle.text = w.belt.name;
		}
		else if (flag)
		{
			beltTitle.text = noBeltSelectedText;
		}
		else
		{
			beltTitle.text = noBeltText;
		}
		if (showRequirements)
		{
			// The required belt matches the wrestler's current tier, so a tier 2 wrestler shows
			// beltIcons[1].
			int num = w.def.tier - 1;
			requiredBeltIcon.sprite = beltIcons[num];
		}
		checkBoxBelt.gameObject.SetActive(w.HasBelt() && w.HasCorrectBeltForPromotion());
		ShowRequirementPanel(requiredBeltPanel, requiredBeltPanelBackground, requiredBeltDisabledBackground, showRequirements);
	}

	private bool PlayerHasRequiredBelt(int requiredTier)
	{
		for (int i = 0; i < MetaGame.player.belts.Count; i++)
		{
			if (MetaGame.player.belts[i].tier == requiredTier)
			{
				return true;
			}
		}
		return false;
	}

	private void UpdatePromoteButton(WrestlerCard w, bool reachedMaxTier)
	{
		// CanBePromoted returns null when nothing blocks promotion and an error message otherwise.
		bool flag = w.CanBePromoted() == null;
		promoteButtonPanel.gameObject.SetActive(!reachedMaxTier);
		promoteButton.interactable = flag;
		promoteButton.image.sprite = (promoteButton.interactable ? activatedButton : disabledButton);
		promoteButtonText.color = (flag ? Color.white : promoteButton.colors.disabledColor);
		promotionGlow.gameObject.SetActive(flag);
	}

	/// <summary>
	/// Checks again before asking, since the state may have changed after the button was enabled.
	/// chooseAlignment is computed before the dialog opens because CanChooseAlignment also fills
	/// the AlignmentSelection face and heel options.
	/// </summary>
	public void OnPromoteButtonClick()
	{
		string errorMessage = currentWrestler.CanBePromoted();
		if (!string.IsNullOrEmpty(errorMessage))
		{
			Debug.LogError("Error while promoting: " + errorMessage);
			return;
		}
		bool chooseAlignment = CanChooseAlignment();
		dialog.Show(string.Format("PROMOTE WRESTLER", new object[0]), string.Format("Do you really want to promote {0}?", currentWrestler.def.nameEn), delegate
		{
			if (chooseAlignment)
			{
				AlignmentSelection.promotingWrestler = currentWrestler;
				dialog.Hide();
				MetaGame.screens.ShowTab("alignmentselection", null, false, true);
			}
			else
			{
				dialog.EnableButtons(false);
				ExecutePromotion(currentWrestler.alignment);
			}
		}, delegate
		{
			dialog.Hide();
		});
	}

	/// <summary>
	/// Only a Neutral wrestler with at least two promotion options gets a choice. The option whose
	/// originalAlignment is Face becomes the face choice and the other one the heel; if the first
	/// is not Face, the second is taken as the face.
	/// </summary>
	private bool CanChooseAlignment()
	{
		if (currentWrestler.alignment != WrestlerAlignment.Neutral)
		{
			return false;
		}
		System.Collections.Generic.List<WrestlerDef> promotionOptions = MetaGame.meta.GetPromotionOptions(currentWrestler.def);
		if (promotionOptions != null && promotionOptions.Count > 1)
		{
			AlignmentSelection.faceWrestler = ((promotionOptions[0].originalAlignment == WrestlerAlignment.Face) ? promotionOptions[0] : promotionOptions[1]);
			AlignmentSelection.heelWrestler = ((promotionOptions[0].originalAlignment == WrestlerAlignment.Face) ? promotionOptions[1] : promotionOptions[0]);
			return true;
		}
		return false;
	}

	/// <summary>
	/// A copy taken before promoting, with dupes and xp set on it, lets the stinger compare old and
	/// new. On failure the dialog buttons are re-enabled before the dialog is hidden.
	/// </summary>
	private void ExecutePromotion(WrestlerAlignment alignment)
	{
		WrestlerCard oldWrestler = new WrestlerCard(currentWrestler);
		oldWrestler.dupes = currentWrestler.dupes;
		oldWrestler.xp = currentWrestler.xp;
		MetaGame.meta.PromoteWrestler(currentWrestler, alignment, delegate(bool success, WrestlerCard promotedWrestler)
		{
			if (success)
			{
				SetWrestler(promotedWrestler);
				PromotionStinger.oldWrestler = oldWrestler;
				PromotionStinger.newWrestler = promotedWrestler;
				MetaGame.screens.ShowScreen("tabpromotionstinger", null, false);
				dialog.Hide();
			}
			else
			{
				dialog.EnableButtons(true);
				dialog.Hide();
			}
		});
	}

	/// <summary>
	/// The belts tab is set up in the shown callback: selection mode with confirmation, only belts
	/// of the wrestler's tier, and this tab subscribed to the selection.
	/// </summary>
	public void OnBeltButton()
	{
		MetaGame.inspectingWrestler = currentWrestler;
		MetaGame.screens.ShowTab("belts", delegate
		{
			BeltsOverview.selectionMode = true;
			BeltsOverview.confirmSelection = true;
			BeltsOverview.filterBelts = (BeltDef b) => b.tier == currentWrestler.def.tier;
			BeltsOverview.onSelected += OnBeltSelected;
			equippingBelt = false;
		}, false, true);
	}

	/// <summary>
	/// Unsubscribes first, so each OnBeltButton handles at most one selection. A null belt or a
	/// pending equip is ignored. After equipping, the tab refreshes, the belts selection flags are
	/// reset and navigation goes back.
	/// </summary>
	public void OnBeltSelected(BeltDef def)
	{
		BeltsOverview.onSelected -= OnBeltSelected;
		if (!(def == null || equippingBelt))
		{
			equippingBelt = true;
			MetaGame.meta.EquipBelt(currentWrestler, def, delegate
			{
				SetWrestler(currentWrestler);
				BeltsOverview.selectionMode = false;
				BeltsOverview.confirmSelection = false;
				MetaGame.screens.OnBackButton();
				equippingBelt = false;
			});
		}
	}

	/// <summary>
	/// A shown panel uses its normal background; a hidden one enables the disabled background
	/// instead.
	/// </summary>
	private void ShowRequirementPanel(RectTransform panel, Image background, Image disabledBackground, bool show)
	{
		panel.gameObject.SetActive(show);
		background.enabled = show;
		disabledBackground.enabled = !show;
	}

	private void SetPropertytext(Text text, int value, int maxValue)
	{
		text.text = string.Format("<color={0}>{1}</color><color={2}>/{3}</color>", valueColor, value.ToString(), maxValueColor, maxValue.ToString());
	}

	/// <summary>
	/// Zero is handled apart because the custom "#" format prints nothing for 0; 1234567 gives
	/// "1,234,567" where the culture groups digits with commas.
	/// </summary>
	private string GetFormattedValue(int value)
	{
		if (value == 0)
		{
			return value.ToString();
		}
		return string.Format("{0:#,###,###.##}", value);
	}
}
