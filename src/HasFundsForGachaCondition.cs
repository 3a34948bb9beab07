/*
 * Holds when the player can afford the first gacha pack.
 */
using UnityEngine;

public class HasFundsForGachaCondition : TutorialCondition
{
    public override bool IsMet
    {
        get
        {
            GachaPackDef gachaPack = MetaGame.meta.gachaPacks[0];
            // Any cost type other than "Gold" is passed as non-gold currency.
            bool isGold = (gachaPack.costType == "Gold");
            return MetaGame.player.HasSufficientCurrency(gachaPack.costAmount, isGold);
        }
    }
}
