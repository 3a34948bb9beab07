/*
 * Shows one ability's name, description and icon in a UI slot, and reports presses with the
 * ability's definition. SetAbilities fills an array of these slots from a wrestler's ability list
 * and hides the slots left over. SetAbility keeps the wrestler and the list index so later
 * handlers can read them back through WDef, Def and IdxInWdef.
 */
using UnityEngine;
using UnityEngine.UI;

public class AbilityContainer : MonoBehaviour
{
    public Text abilityName;
    public Text description;
    public Image icon;
    public Button button;
    public bool smallSprite;

    WrestlerDef wdef;
    AbilityDef def;
    /// <summary>
    /// Position of the ability inside the wrestler's abilities array, or -1 when no wrestler was
    /// given.
    /// </summary>
    int idxInWdef;

    public delegate void PressedCallback (AbilityDef def);
    public PressedCallback onPressed;

    public WrestlerDef WDef
    {
        get
        {
            return wdef;
        }
    }

    public AbilityDef Def
    {
        get
        {
            return def;
        }
    }

    public int IdxInWdef
    {
        get
        {
            return idxInWdef;
        }
    }

    public void SetAbility(AbilityDef def, WrestlerDef wdef = null, int idxInWdef = -1)
    {
        this.wdef = wdef;
        this.def = def;
        this.idxInWdef = idxInWdef;

        if (abilityName != null)
        {
            abilityName.text = def.nameEn.ToUpper ();
            // Red marks an ability the wrestler flags as a replacement for an unimplemented one;
            // without a wrestler the name stays white.
            abilityName.color = wdef != null && wdef.IsReplacementForUnimplemented (def) ? Color.red : Color.white;
        }

        if (description != null)
        {
            bool gender = wdef.infoGender == "M";
            // An infoGender of "M" selects the male description, and any other value selects the
            // female one.
            description.text = gender ? def.descriptionEN : def.descriptionENFemale;
        }

        if (icon != null)
        {
            icon.sprite = def.GetSprite (smallSprite);
        }
    }

    /// <summary>
    /// Boss-only abilities are skipped unless asked for, so the returned count can be smaller than
    /// def.abilities.Length. The slot array must have at least as many entries as the abilities
    /// that get shown.
    /// </summary>
    public static int SetAbilities (AbilityContainer[] abilities, WrestlerDef def, bool includeBossAbilities = false, PressedCallback pressed = null)
    {
        int count = 0;
        for (int i = 0; i < def.abilities.Length; i++)
        {
            if(includeBossAbilities || !def.abilities[i].bossOnly)
            {
                AbilityContainer container = abilities [count];
                // Adds to any handler already attached rather than replacing it.
                container.onPressed += pressed;
                container.gameObject.SetActive (true);
                // Passes i, the index in the wrestler's list, not the slot index: with a boss-only
                // ability at 0, the first slot gets index 1.
                container.SetAbility (def.abilities [i], def, i);
                count++;
            }
        }
        for (int i = count; i < abilities.Length; i++)
        {
            abilities [i].gameObject.SetActive (false);
        }
        return count;
    }

    public void OnPressed()
    {
        if (onPressed != null)
        {
            onPressed (def);
        }
    }
}
