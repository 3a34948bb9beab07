/*
 * Rebuilds a row of boss pucks for one match and bout type and marks which bosses are already
 * cleared.
 */
using UnityEngine;
using System.Collections.Generic;

public class BossChecklistWidget : MonoBehaviour
{
    public BossChecklistItem bossTemplate;
    
    public void SetMatch(MatchDef match, BoutType boutType)
    {
        //Clear
        foreach (Transform card in transform)
        {
            BossChecklistItem item = card.GetComponent<BossChecklistItem>();
            if (item != null && item != bossTemplate)
            {
                card.gameObject.SetActive(false);
                Destroy(card.gameObject);
            }
        }
        bossTemplate.gameObject.SetActive(false);

        List<BoutDef> bouts = MetaGame.player.GetBoutsForType(match, boutType);

		// Stays true for bouts before the next unlocked one, turns false at it, and stays false
		// for the rest unless the whole bout type is completed. With bouts A, B, C and B next, A
		// is cleared while B and C are not.
		bool cleared = true;
		for (int i = 0; i < bouts.Count; i++)
		{
			// Asked again on each pass, though the result does not depend on i.
			BoutDef nextBoss = MetaGame.player.GetNextUnlockedBout(match, boutType);
			if(MetaGame.player.IsBoutTypeCompleted(match, boutType))
			{
				cleared = true;
			}
			else if(bouts[i] == nextBoss && nextBoss != null)
			{
				cleared = false;
			}
            
            CreateBossItem(bouts[i], cleared);
        }
    }

    void CreateBossItem(BoutDef boutDef, bool cleared)
    {
        BossChecklistItem card = Instantiate<BossChecklistItem>(bossTemplate);
        card.transform.SetParent(transform, false);

		card.SetBoss (boutDef.bossDef, cleared);
        card.gameObject.SetActive(true);

		// The item's first child must carry an AspectRatioFitter, which fits the puck inside its
		// parent.
		var fitter = card.transform.GetChild (0).GetComponent<UnityEngine.UI.AspectRatioFitter> ();
		fitter.aspectMode = UnityEngine.UI.AspectRatioFitter.AspectMode.FitInParent;
	}
}
