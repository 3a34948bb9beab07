/*
 * Fills a stats panel for one wrestler: name, base hit points, attack and range, bonus labels,
 * abilities, a role-coloured puck background and tier stars. ShowStats activates the panel and
 * takes one of two paths. With a card, base stats are the card totals minus bonuses, and ability
 * presses open tooltips. Without a card, values come straight from the wrestler and no bonuses are
 * shown. HideStats deactivates both the panel and its tooltip object.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;

public class WrestlerStats : MonoBehaviour
{
    public Text wrestlerName;

    public Sprite fullStar;
    public Sprite emptyStar;

    public Image[] stars;

    public Text HP;
    public Text HPBonus;
    public Text ATK;
    public Text ATKBonus;

    /// <summary>
    /// FormerlySerializedAs keeps values that were serialized under the SPD names for these fields.
    /// </summary>
    [FormerlySerializedAs("SPD")] public Text RNG;
    [FormerlySerializedAs("SPDBonus")]  public Text RNGBonus;

    public ToolTips toolTips;
    public AbilityContainer[] abilities;

    public Image puckBackground;

    public string greenColor = "#00FF00";
    public string redColor = "#FF0000";
    public string blueColor = "#0000FF";
    public string whiteColor = "#FFFFFF";

    public Color greenPuckColor = Color.green;
    public Color redPuckColor = Color.red;
    public Color bluePuckColor = Color.blue;
    public Color defaultPuckColor = Color.red;

	public Color heelBonusColor = Color.green;
	public Color faceBonusColor = Color.red;

    /// <summary>
    /// Set by ShowStats and read by OnAbilityPressed to give the tooltip the wrestler's definition.
    /// </summary>
    private Wrestler wrestler;
    
    void Awake()
    {
    }

    void Start()
    {
	
    }

    public void ShowStats(Wrestler w)
    {
        wrestler = w;

        gameObject.SetActive(true);

        if (w.card != null)
        {
            SetBonusStat(HPBonus, w.card.hpBonus, w.card.alignment);
            SetBonusStat(ATKBonus, w.card.attackBonus, w.card.alignment);
            SetBonusStat(RNGBonus, w.card.rangeBonus, w.card.alignment);

            SetDataForCard(w.card);
        }
        else
        {
            HPBonus.text = string.Empty;
            ATKBonus.text = string.Empty;
            RNGBonus.text = string.Empty;

            SetDataForDef(w);
        }
    }

    void SetDataForDef(Wrestler w)
    {
        wrestlerName.text = w.def.nameEn;

        HP.text = string.Format("{0}", w.health.HPMax);
        ATK.text = string.Format("{0}", w.attack);
        // Range is speed times constitution times the card range multiplier, truncated to an int.
        RNG.text = string.Format("{0}", (int)(w.speed * w.constitution * WrestlerCard.rangeMultiplier));

        AbilityContainer.SetAbilities(abilities, w.def, false, null);


        RoleDef role = RoleDef.FindById(w.def.role);

        puckBackground.color = GetPuckBackgroundColor(role.color);

        SetStars(w.def);
    }

    void SetDataForCard(WrestlerCard card)
    {
        wrestlerName.text = card.def.nameEn;

        // Card totals include bonuses, so the base is total minus bonus: hp 120 with hpBonus 20
        // shows 100 beside +20.
        HP.text = string.Format("{0}", card.hp - card.hpBonus);
        ATK.text = string.Format("{0}", card.attack - card.attackBonus);
        RNG.text = string.Format("{0}", card.range - card.rangeBonus);

        // Only the card path passes a press handler; the definition path passes null.
        AbilityContainer.SetAbilities(abilities, card.def, false, OnAbilityPressed);

        RoleDef role = RoleDef.FindById(card.def.role);

        puckBackground.color = GetPuckBackgroundColor(role.color);

        SetStars(card.def);
    }

    void OnAbilityPressed(AbilityDef def)
    {
        toolTips.ShowToolTip(def, wrestler.def);
    }

    /// <summary>
    /// A zero bonus clears the label; otherwise it reads +N, coloured by alignment. Other
    /// alignments keep the label's current colour.
    /// </summary>
    void SetBonusStat( Text bonus, int bonusValue, WrestlerAlignment alignment)
    { 
        if (bonusValue == 0)
        { 
            bonus.text = string.Empty;
    
        } 
        else 
        { 
            bonus.text = string.Format("+{0}", bonusValue); 
            switch (alignment)
            { 
            case WrestlerAlignment.Face: 
                bonus.color = faceBonusColor; 
                    break; 
            case WrestlerAlignment.Heel: 
                bonus.color = heelBonusColor; 
                    break; 
            } 
        }
    }

    /// <summary>
    /// Shows maxTier stars and hides the rest. Full stars are counted from the end: with maxTier 5
    /// and tier 2, stars 3 and 4 are full and 0 to 2 are empty.
    /// </summary>
    private void SetStars(WrestlerDef def)
    {
        for (int i = 0; i < stars.Length; i++)
        {
            stars[i].gameObject.SetActive(i < def.maxTier);
            if (i < def.maxTier)
            {
                stars[i].sprite = ((def.maxTier - i <= def.tier )) ? fullStar : emptyStar;
            }
        }

    }

    /// <summary>
    /// Names other than green, red and blue map to whiteColor.
    /// </summary>
    string GetColorCode(string color)
    {

        if (color == "green")
        {
            return greenColor;
        }
        else if (color == "red")
        {
            return redColor;
        }
        else if (color == "blue")
        {
            return blueColor;
        }
        else if (color == "white")
        {
            return whiteColor;
        }
        else
        {
            return whiteColor;
        }
    }


    /// <summary>
    /// White and any unrecognised name both map to defaultPuckColor.
    /// </summary>
    Color GetPuckBackgroundColor(string color)
    {

        if (color == "green")
        {
            return greenPuckColor;
        }
        else if (color == "red")
        {
            return redPuckColor;
        }
        else if (color == "blue")
        {
            return bluePuckColor;
        }
        else if (color == "white")
        {
            return defaultPuckColor;
        }
        else
        {
            return defaultPuckColor;
        }
    }


    /// <summary>
    /// The tooltip is hidden along with the panel so it does not stay open on its own.
    /// </summary>
    public void HideStats()
    {
        gameObject.SetActive(false);
        toolTips.gameObject.SetActive(false);
    }
}
