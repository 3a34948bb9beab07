using System.Collections. Generic;
using System.Linq;

/// Checks to see if the player has more than 'hasMoreThen'
/// of the boost with the given 'sku'.
public class PlayerHasBoost : TutorialCondition
{
    public int hasMoreThen;
    public string consumableSku = string.Empty;

    public override bool IsMet
    {
        get
        {
            SortedList<string, ConsumableDef> boostsFromMeta = new SortedList<string, ConsumableDef>();

            // Get all possible boosts from meta data
            foreach (StoreItemDef item in MetaGame.meta.storeItems)
            {

                // Only store items whose sku has this prefix are collected.
                if (!item.sku.StartsWith("se.brameren.tmh.consumable")) continue;

                ConsumableDef extracted = MetaGame.meta.consumables[item.key];

                if (!boostsFromMeta.Keys.Contains(extracted.nameEN))
                    boostsFromMeta.Add(extracted.nameEN, extracted);
            }

            // Check if the user has any of them in inventory.
            foreach (KeyValuePair<string, int> consumable in MetaGame.player.consumablesInventory)
            {

                ConsumableDef filler = null;

                // Inventory keys with no consumable definition are skipped.
                if (!MetaGame.meta.consumables.TryGetValue(consumable.Key, out filler))
                        continue; // Unknown consumable, skip it

                int numAvailable = 0;
                MetaGame.player.consumablesInventory.TryGetValue(filler.id, out numAvailable);

                // Needs strictly more than hasMoreThen together with a matching skuName. For
                // example, hasMoreThen = 0 needs at least 1 in stock.
                if (   numAvailable > hasMoreThen &&
                           filler.skuName == consumableSku  ) return true;
            }

            return false;
        }
    }
}
