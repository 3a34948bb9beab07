/*
 * Describes a consumable boost read from a CSV row: stat multipliers, proc chances, a quality
 * tier, an icon name and an optional prefab. Multipliers default to 1 and chances to 0, so missing
 * columns leave stats unchanged. The sprites for each screen are loaded from Resources on every
 * property access by prefixing the icon name. GetDescription fills the description template with
 * the numbers expressed as percentages.
 */
using Brameren;
using UnityEngine;
using static MetaGame;

public class ConsumableDef : MetaDef
{
    // Constructors
    public ConsumableDef()
    {
    }

    //
    // CSV data
    //

    public string id { get; private set; }
    public string nameEN { get; private set; }
    public string skuName { get; private set; }
    public string descriptionEN { get; private set; }
    public float attackMult { get; private set; }
    public float constitutionMult { get; private set; }
    public float weightMult { get; private set; }
    public float speedMult { get; private set; }
    public float healthMult { get; private set; }
    public float XPMult { get; private set; }
    public float radiusMult { get; private set; }
    public float extraFansMult { get; private set; }
    public float extraCashMult { get; private set; }
    public float extraAttackChance { get; private set; }
    public float heartsChance { get; private set; }
    public float chairsChance { get; private set; }
    public float countdownReduceMult { get; private set; }
    public float powerMult { get; private set; }
    public string prefabName { get; private set; }
    public int quality { get; private set; }
    public string icon { get; private set; }

    //
    // Auto data
    //

    public ConsumableBoost consumablePrefab;

    /// <summary>
    /// Each getter runs a Resources.Load with no caching and returns null when no sprite exists
    /// under that name.
    /// </summary>
    public Sprite sprite
    {
        get { return Resources.Load("consumable_" + icon, typeof(Sprite)) as Sprite; }
    }

    public Sprite spriteReward
    {
        get { return Resources.Load("sponsor_" + icon, typeof(Sprite)) as Sprite; }
    }

    public Sprite spriteSquad
    {
        get { return Resources.Load("squad_boost_" + icon, typeof(Sprite)) as Sprite; }
    }

    public Sprite hudTraySprite
    {
        get { return Resources.Load("hud_tray_" + icon, typeof(Sprite)) as Sprite; }
    }

    override public void Load(CSVReader csv)
    {
        // Data
        id = csv.Get("id", string.Empty);
        nameEN = csv.Get("nameen", string.Empty);
        descriptionEN = csv.Get("descriptionen", string.Empty);
        skuName = csv.Get("sku", string.Empty);
        // Neutral defaults apply: a missing multiplier column reads as 1, a missing chance as 0,
        // quality as 1 and icon as "default".
        attackMult = float.Parse(csv.Get("attack mult", "1"));
        constitutionMult = float.Parse(csv.Get("constitution mult", "1"));
        weightMult = float.Parse(csv.Get("weight mult", "1"));
        speedMult = float.Parse(csv.Get("speed mult", "1"));
        healthMult = float.Parse(csv.Get("health mult", "1"));
        XPMult = float.Parse(csv.Get("xp mult", "1"));
        radiusMult = float.Parse(csv.Get("radius mult", "1"));
        extraFansMult = float.Parse(csv.Get("extra fans mult", "1"));
        extraCashMult = float.Parse(csv.Get("extra cash mult", "1"));
        extraAttackChance = float.Parse(csv.Get("extra attack chance", "0"));
        heartsChance = float.Parse(csv.Get("hearts chance", "0"));
        chairsChance = float.Parse(csv.Get("chairs chance", "0"));
        countdownReduceMult = float.Parse(csv.Get("countdown reduce mult", "1"));
        powerMult = float.Parse(csv.Get("power mult", "1"));
        quality = int.Parse(csv.Get("quality", "1"));
        icon = csv.Get("icon", "default");
        prefabName = csv.Get("prefabname", string.Empty);

        // The prefab is loaded only when a name is given; otherwise consumablePrefab stays null.
        if (!string.IsNullOrEmpty(prefabName))
            consumablePrefab = Resources.Load<ConsumableBoost>(prefabName);
    }

    /// <summary>
    /// Placeholders {0} to {12} follow the commented indices. Most multipliers become a percent
    /// change, e.g. attackMult 1.25 gives 25. extraCashMult and countdownReduceMult are multiplied
    /// by 100 without subtracting 1, extraAttackChance is multiplied by 100, and the hearts and
    /// chairs chances pass through unscaled.
    /// </summary>
    public string GetDescription()
    {
        return string.Format(descriptionEN,
            (attackMult - 1) * 100, 		// 0
            (constitutionMult - 1) * 100, 	// 1
            (weightMult - 1) * 100, 		// 2
            (speedMult - 1) * 100, 			// 3
            (healthMult - 1) * 100, 		// 4
            (XPMult - 1) * 100, 			// 5
            (radiusMult - 1) * 100, 		// 6
            extraAttackChance * 100, 		// 7
            (extraFansMult - 1) * 100, 		// 8
            extraCashMult * 100, 			// 9
            heartsChance, 					// 10
            chairsChance, 					// 11
            countdownReduceMult * 100 		// 12
        );
    }
}
