/*
 * Drives the end-of-round experience display. ExecuteAnimation sets the level label, then either
 * fills the bar at once at the level cap or animates it through every gained level. Update keeps
 * the XP counter in step with the bar.
 */
using UnityEngine;
using UnityEngine.UI;

public class EorXPPanel : MonoBehaviour
{
	public delegate void Callback();

	public Text level;
	public Text xp;

	public AnimatedBar xpBar;

	public Text levelsGained;

	private int currentEarnedXP;

	private Callback animationDone;
	private Callback levelUp;

	public Color noRewardColor;
	public string levelUpTextColor = "#ffffff";
	public string levelUpFlagTextColor = "#50C6FB";
	public string levelUpText = "LEVEL UP!";

	public void InitAnimation(float startFraction) {
		xpBar.SetValue(startFraction);
	}

	public void ExecuteAnimation(int newLevel, int maxlevel, int earnedLevels, float fromLevelFraction, float toLevelFraction, int earnedXP, Callback onAnimationDone, Callback onLevelUp = null)
	{
		this.animationDone = onAnimationDone;

		// Capped only with nothing gained and a nonzero cap, e.g. newLevel 20, maxlevel 20,
		// earnedLevels 0; the done callback then fires at once.
		bool maxxed = (newLevel >= maxlevel) && (maxlevel != 0) && (earnedLevels == 0);
		this.levelUp = onLevelUp;
		currentEarnedXP = earnedXP;

		if ( earnedXP > 0 ) xp.color = Color.white;
		else xp.color = noRewardColor;

		SetLevel(newLevel-earnedLevels,maxlevel);
		if (maxxed)
		{
			xpBar.SetValue(1);
			OnAnimationDone();
			return;
		}

		int ranksEarnedSoFar = 0;
		float extra = earnedLevels > 0 ? 0.01f : 0;
		// Each gained level adds one whole unit to the target, e.g. from 0.4 to 0.3 with 2 levels
		// runs 0.4 to 2.31. The delegate counts earnedLevels down, so for newLevel 7 the label
		// shows 5, 6, then 7.
		xpBar.SetValue(fromLevelFraction, toLevelFraction+earnedLevels+extra, true, OnAnimationDone, delegate() {
			earnedLevels--;
			levelsGained.text =  string.Format("<color={1}>{3}</color> <color={2}>+{0}</color>",++ranksEarnedSoFar,levelUpFlagTextColor, levelUpTextColor, levelUpText);
			OnLevelUp();
			SetLevel(newLevel-earnedLevels,maxlevel);
		}, UIAudio.instance.eorGrowingBar);
	}

	public void PauseAnimation(bool pause)
	{
		xpBar.SetPause(pause);
	}

	public void SetLevel(int current, int max = 0)
	{
		if (max > 0)
		{
			level.text = string.Format("{0}<color=#9C9C9C>/{1}</color>", current, max);
		}
		else
		{
			level.text = string.Format("{0}", current);
		}
	}

	private void Update()
	{
		// Shows the bar's progress share of the earned XP, e.g. 0.5 of 120 gives "+60".
		xp.text = string.Format("+{0}", (int)(xpBar.GetDeltaFraction() * currentEarnedXP));
	}

	private void OnAnimationDone()
	{
		if (animationDone != null)
		{
			animationDone();
		}
	}

	private void OnLevelUp()
	{
		if (levelUp != null)
		{
			levelUp();
		}
	}
}
