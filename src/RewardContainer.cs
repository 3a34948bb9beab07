/*
 * Shows the rewards for a bout. Each currency row appears only when its amount is positive, and
 * the belt row appears only when the bout has a belt reward.
 */
using UnityEngine;
using UnityEngine.UI;

public class RewardContainer : MonoBehaviour
{
	public GameObject goldContainer;
	public GameObject cashContainer;
	public GameObject xpContainer;
	public GameObject fansContainer;
	public GameObject beltContainer;
    public Image beltImage;
    public Sprite[] beltIcons;
    public Text beltNameText;

	public Text goldText;
	public Text cashText;
	public Text xpText;
	public Text fansText;

	void OnEnable()
	{
		
	}

	public void SetRewards(BoutDef def)
	{
		// Gold that was already claimed is hidden: an unclaimed 50 gold shows "+50", while a
		// claimed reward shows no gold row.
		var gold = (!def.rewardClaimed && def.goldReward > 0) ? def.goldReward : 0;
		SetRewards(gold, def.cashReward, def.fansReward, def.xpReward);

		beltContainer.SetActive(def.beltReward != 0);

		if (def.beltReward != 0)
		{
            var belt = def.beltRewardDef;

		    TextDef.Apply(beltNameText, belt.name);
            // Belt tiers start at 1, so tier 1 uses beltIcons[0].
            beltImage.sprite = beltIcons[belt.tier - 1];
		}
	}

	void SetRewards(int gold, int cash, int fans, int xp)
	{		
		goldContainer.SetActive(gold > 0);
		cashContainer.SetActive(cash > 0);
		xpContainer.SetActive(xp > 0);
		fansContainer.SetActive(fans > 0);

		TextDef.Apply(goldText, "+" + gold);
		TextDef.Apply(cashText, "+" + cash);
		TextDef.Apply(xpText, "+" + xp);
		TextDef.Apply(fansText, "+" + fans);
	}
}
