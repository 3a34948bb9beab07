/*
 * Fills the stats tab: full-body art, tier and alignment header, HP, attack and range bars, power,
 * XP and level, the ability slots and the sell button. Each stat bar is scaled by two adjusted
 * copies of the wrestler and by the game-wide maxima. It refreshes on SetWrestler while active or
 * else on OnEnable.
 */
using UnityEngine;
using UnityEngine.UI;

public class InfoCardTabStats : InfoCardTab
{

	public FullBodyWrestler fullBodyWrestler;

	[Header("Header")]
	public TierAlignmentPanel tierAlignmentPanel;

	[Header("basestats Panel")]
	public Text power;

	public FlexibleBar hpBar;

	public Text hpValue;

	public FlexibleBar atkBar;

	public Text atkValue;

	public FlexibleBar rngBar;

	public Text rngValue;

	public string propertyNameColor = "#FFCC00";

	public string valueColor = "#FFFFFF";

	public string maxValueColor = "#9C9C9C";

	[Header("XP Panel")]
	public Text xp;

	public Text level;

	public AnimatedBar xpBar;

	[Header("Sell")]
	public Text sellPrice;

	public Sprite activatedSellButton;

	public Sprite disabledSellButton;

	public Button sellButton;

	public Text sellText;

	public Image cashIcon;

	[Header("Abilities")]
	public Image[] abilitySlots;

	public Sprite lockedAbility;

	public override void SetWrestler(WrestlerCard w)
	{
		base.SetWrestler(w);
		if (base.gameObject.activeSelf)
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
		fullBodyWrestler.SetWrestler(w);
		tierAlignmentPanel.SetWrestler(w, true);
		// The copy with dupes set to 5 supplies the per-tier maximum stats, and the copy with xp
		// set to 0 supplies the stats at zero XP as the lower bound of each bar.
		WrestlerCard wrestlerCard = new WrestlerCard(w);
		wrestlerCard.dupes = 5;
		WrestlerCard wrestlerCard2 = new WrestlerCard(w);
		wrestlerCard2.xp = 0;
		SetPropertyBar(hpBar, hpValue, w.hp, wrestlerCard2.hp, wrestlerCard.maxHpForTier, (int)MetaGame.meta.hpMaxEver);
		SetPropertyBar(atkBar, atkValue, w.attack, wrestlerCard2.attack, wrestlerCard.maxAttackForTier, (int)MetaGame.meta.atkMaxEver);
		SetPropertyBar(rngBar, rngValue, w.range, wrestlerCard2.range, wrestlerCard.maxRangeForTier, (int)MetaGame.meta.maxRangeEver);
		power.text = w.power.ToString();
		SetPropertytext(xp, "XP", w.currentXpForLevel, w.levelsCurve.LevelMaxXp(w.xp));
		SetPropertytext(level, "LEVEL", w.level, w.maxLevel);
		xpBar.SetValue(w.levelFraction, false);
		UpdateSellButton(w);
		// Selling is disabled once the player is at the minimum number of wrestlers.
		cashIcon.color = (MetaGame.player.HasReachedMinimumWrestlerAmount() ? sellButton.colors.disabledColor : Color.white);
		for (int i = 0; i < abilitySlots.Length; i++)
		{
			if (i < w.def.abilities.Length)
			{
				abilitySlots[i].sprite = w.def.abilities[i].GetSprite(true);
			}
			else
			{
				abilitySlots[i].sprite = lockedAbility;
			}
			// With maxTier 3 the third ability slot is hidden; other slots show an ability sprite
			// or the locked sprite.
			bool flag = currentWrestler.def.maxTier == 3 && i == 2;
			abilitySlots[i].gameObject.SetActive(!flag);
		}
	}

	private void UpdateSellButton(WrestlerCard w)
	{
		// The price, cash icon, label and sprite all follow interactable, so a disabled button is
		// greyed with its disabledColor.
		sellButton.interactable = !MetaGame.player.HasReachedMinimumWrestlerAmount();
		sellPrice.text = string.Format("{0:#,###,###.##}", w.salePrice);
		sellPrice.color = (sellButton.interactable ? Color.white : sellButton.colors.disabledColor);
		cashIcon.color = (sellButton.interactable ? Color.white : sellButton.colors.disabledColor);
		sellText.color = ((!sellButton.interactable) ? sellButton.colors.disabledColor : Color.white);
		sellButton.image.sprite = (sellButton.interactable ? activatedSellButton : disabledSellButton);
	}

	/// <summary>
	/// The bar starts at 90% of the zero-XP value, so even that value shows some fill. Example:
	/// value 150, min 100, max 200 gives a start of 90 and a fill of 60/110, about 0.55; the
	/// background length is max over maxEver, such as 200/400 = 0.5.
	/// </summary>
	private void SetPropertyBar(FlexibleBar flexBar, Text text, int value, int minValue, int maxValue, int maxEver)
	{
		float num = (float)minValue * 0.9f;
		float fillFraction = ((float)value - num) / ((float)maxValue - num);
		flexBar.SetFlexibleBackgroundValue((float)maxValue / (float)maxEver);
		flexBar.SetBarNoWrap(fillFraction);
		text.text = value.ToString();
	}

	private void SetPropertytext(Text text, string propertyName, int value)
	{
		text.text = string.Format("<color={0}>{1}</color> <color={2}>{3}</color>", propertyNameColor, propertyName, valueColor, value.ToString());
	}

	/// <summary>
	/// Writes a coloured line such as "LEVEL 3/10", using the three colour fields.
	/// </summary>
	private void SetPropertytext(Text text, string propertyName, int value, int maxValue)
	{
		text.text = string.Format("<color={0}>{1}</color> <color={2}>{3}</color><color={4}>/{5}</color>", propertyNameColor, propertyName, valueColor, value.ToString(), maxValueColor, maxValue.ToString());
	}
}
