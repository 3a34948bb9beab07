using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;

/// <summary>
/// Popup that shows a wrestler's new level and how much each stat rose from startWrestler.
/// </summary>
public class WrestlerLevelUpDialog : PopupDialog
{
	public WrestlerContainer wrestlerContainer;

	public Text level;
	public Text maxLevel;

	public Text health;
	public Text attack;
	[FormerlySerializedAs("speed")]
	public Text range;
	public Text power;

	public void Show(WrestlerCard w, WrestlerCard startWrestler, int newLevel, Callback onAccept)
	{
		Show(null, null, onAccept);

		if(w != null)
		{
			wrestlerContainer.SetWrestler(w, false);

			level.text = newLevel.ToString();
			maxLevel.text = w.def.maxLevel.ToString();

			if(startWrestler != null)
			{
				health.text = GetAddedValue(w.hp, startWrestler.hp);
				attack.text = GetAddedValue(w.attack, startWrestler.attack);
				range.text = GetAddedValue(w.range, startWrestler.range);
				power.text = GetAddedValue(w.power, startWrestler.power);
			}
		}
	}

	/// <summary>
	/// The call passes the new card first, so oldValue holds the current stat, and the result is
	/// startWrestler's value minus it.
	/// </summary>
	private string GetAddedValue(int oldValue, int newValue)
	{
		int addedValue = (newValue - oldValue);
		// Zero or negative gains are drawn in grey, still with a leading "+".
		if (addedValue <= 0)
		{
			const string formatStr = "+<color=#CCCCCC>{0}</color>";
			return string.Format(formatStr, addedValue);
		}

		return string.Format("+{0}", addedValue);
	}
}
