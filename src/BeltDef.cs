/*
 * Holds a belt row (numeric id, tier, English name) and looks belts up by id in the meta's belt
 * table, returning null when the id is absent; the large icon is picked by tier, not by id.
 */
using Brameren;
using UnityEngine;
using static MetaGame;

public class BeltDef : MetaDef
{
    // CSV data
    public int id;
    public int tier;
    public string name;

    // Constructors
    public BeltDef()
    {
    }

    override public void Load(CSVReader csv)
    {
        // int.Parse throws if the id or tier cell is empty or not a number, because the default is
        // an empty string.
        id = int.Parse(csv.Get("id", string.Empty));
        tier = int.Parse(csv.Get("tier", string.Empty));
        name = csv.Get("nameen", string.Empty);
    }

    public static BeltDef FindById(int id)
    {
        BeltDef ret = null;
        MetaDef.meta.belts.TryGetValue(id, out ret);
        return ret;
    }

    override public string ToString()
    {
        return string.Format("[BeltDef: id={0}, tier={1} nameEn={2}",
            id,
            tier,
            name
        );
    }

    public Sprite GetLargeSprite()
    {
        return Resources.Load<Sprite>("belt_large_tier_" + tier);
    }
}
