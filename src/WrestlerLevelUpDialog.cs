/*
 * A level-up popup that shows the wrestler card from before the level-up and how much each stat
 * changed.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;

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

	public void Show(WrestlerCard oldWrestler, WrestlerCard newWrestler, int newLevel, Callback onAccept)
	{
		// The base popup is shown first, with only the accept callback, and the fields are filled
		// in afterwards.
		Show(null, null, onAccept);

		if(oldWrestler != null)
		{
			// Passing false keeps the knockout timer hidden and the intensity at 1.
			wrestlerContainer.SetWrestler(oldWrestler, false);

			level.text = newLevel.ToString();
			maxLevel.text = oldWrestler.def.maxLevel.ToString();

			if(newWrestler != null)
			{
				health.text = GetAddedValue(oldWrestler.hp, newWrestler.hp);
				attack.text = GetAddedValue(oldWrestler.attack, newWrestler.attack);
				range.text = GetAddedValue(oldWrestler.range, newWrestler.range);
				power.text = GetAddedValue(oldWrestler.power, newWrestler.power);
			}
		}
	}

	/// <summary>
	/// Show passes the card before the level-up first, so the result is newWrestler's value minus
	/// oldWrestler's.
	/// </summary>
	private string GetAddedValue(int oldValue, int newValue)
	{
		int addedValue = (newValue - oldValue);
		if (addedValue <= 0)
		{
			// A change of zero or less uses this grey-tagged format. For example, going from 10 to
			// 10 gives "+<color=#CCCCCC>0</color>".
			const string formatStr = "+<color=#CCCCCC>{0}</color>";
			return string.Format(formatStr, addedValue);
		}

		return string.Format("+{0}", addedValue);
	}
}
