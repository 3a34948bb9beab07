/*
 * Rank-up popup built on the two-button dialog that shows the new rank and the reward amount with
 * a gold or locker icon. Because it has no deny callback, the back key also accepts.
 */
using UnityEngine;
using UnityEngine.UI;

public class RankUpDialog : PopupDialog
{
	public Text rankValue;
	public Text rewardValue;
	public Image rewardIcon;

	public Sprite goldIcon;
	public Sprite lockerIcon;

	public void Show(int rank, bool isGolReward, int rewardAmount, Callback onAccept)
	{
		Show(string.Empty, string.Empty, onAccept, null);

		rankValue.text = string.Format("RANK {0}", rank);
		rewardValue.text = string.Format("+{0}", rewardAmount);

		rewardIcon.sprite = isGolReward ? goldIcon : lockerIcon;
	}
}
