/*
 * Describes one wrestler ability read from a CSV row and pairs it with a Resources prefab of the
 * same id. Load also builds a female-pronoun copy of the description. Each def whose prefab loads
 * joins a shared static pool, and GetRandomImplementedAbility draws from that pool, so Load must
 * run for the defs before any random draw. Lookups by id go through the meta's ability table, and
 * GetSprite maps the ability type to an icon with a fallback.
 */
using System.Text.RegularExpressions;
using Brameren;
using UnityEngine;
using static MetaGame;
using System.Collections.Generic;

public class AbilityDef : MetaDef
{
    public string id;
    public AbilityType type;
    public string nameEn;
    public string descriptionEN, descriptionENFemale;
    public string alignment;
    public string trigger;
    public bool bossOnly;

    public Ability abilityPrefab;

    public int index;

    override public void Load(CSVReader csv)
    {
        id = csv.Get("id", string.Empty);
        // Enum.Parse throws if the type cell is empty or is not an AbilityType name.
        type = (AbilityType)System.Enum.Parse(typeof(AbilityType), csv.Get("type", string.Empty));
        nameEn = csv.Get("nameen", string.Empty);
        descriptionEN = csv.Get("descriptionen", string.Empty);
        alignment = csv.Get("alignment", string.Empty);
        trigger = csv.Get("trigger", string.Empty);
        // Only a lowercase "y" marks a boss-only ability; any other value, including empty, leaves
        // it false.
        bossOnly = csv.Get("bossonly", string.Empty) == "y";

        abilityPrefab = Resources.Load<Ability>(id);
        // Only abilities with a prefab in Resources enter the random pool; the list is created
        // when the first such def loads.
        if (abilityPrefab != null)
        {
            if (implementedAbilities == null)
                implementedAbilities = new List<AbilityDef>();

            implementedAbilities.Add(this);
        }

        // The regexes are case-sensitive whole-word matches, so "his" becomes "her" while a
        // capitalised "He" or "His" stays unchanged.
        descriptionENFemale = Regex.Replace(descriptionEN, @"\bhis\b", "her");
        descriptionENFemale = Regex.Replace(descriptionENFemale, @"\bhe\b", "she");
        descriptionENFemale = Regex.Replace(descriptionENFemale, @"\bhim\b", "her");
    }

    private static List<AbilityDef> implementedAbilities = null;
    /// <summary>
    /// Rejection sampling: a uniform pick is redrawn until it is not boss-only, is not a countdown
    /// trigger when avoidCountdown is set, and shares no type with a non-null entry of
    /// avoidAbilities. A failed outer check restarts the inner checks, so the result satisfies all
    /// three. Needs at least one loaded def with a prefab.
    /// </summary>
    public static AbilityDef GetRandomImplementedAbility(bool avoidCountdown, AbilityDef[] avoidAbilities)
    {
        AbilityDef result;

        do
        {
            do
            {
                do
                {
                    result = implementedAbilities[Random.Range(0, implementedAbilities.Count)];
                }
                while(result.bossOnly);
            }
            while(avoidCountdown && result.trigger == "countdown");
        }
        while(ArrayEx.Find<AbilityDef>(avoidAbilities, (a) => a != null && a.type == result.type) != null);

        return result;
    }

    public static AbilityDef FindById(string id)
    {
        AbilityDef ret = null;
        MetaDef.meta.abilities.TryGetValue(id, out ret);
        return ret;
    }

    override public string ToString()
    {
        return string.Format("[AbilityDef: id={0}, type={1}",
            id,
            type
        );
    }

    public Sprite GetSprite(bool small = false)
    {
        string smallPiece = small ? "_small" : string.Empty;

        // A name ending in " II" selects the second icon variant; e.g. small=true with such a name
        // appends "_small_2" after the lowercased type name.
        bool is2 = nameEn.EndsWith(" II");
        string iiPiece = is2 ? "_2" : string.Empty;

        var spriteName = "icon_ability_" + type.ToString().ToLower() + smallPiece + iiPiece;

        var sprite = Resources.Load<Sprite>(spriteName);
        // A missing icon falls back to the swing-kick icon, which keeps the small suffix but drops
        // the variant suffix.
        if (sprite == null)
            return Resources.Load<Sprite>("icon_ability_swingkick" + smallPiece);
        else
            return sprite;
    }
}
