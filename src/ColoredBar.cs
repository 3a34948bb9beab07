/*
 * Progress bar that, after the base fill update, tints its fill from the empty colour through the
 * halfway colour to the full colour according to the value.
 */
using UnityEngine;
using UnityEngine.UI;

public class ColoredBar : AnimatedBar
{
	public Color emptyColor = Color.red;
	public Color halfwayColor = Color.yellow;
	public Color fullColor = Color.green;
	private float halfWayValue = 0.5f;

	public override void SetBar (float v)
	{
		base.SetBar (v);
		fillArea.color = GetColor (v);
	}

	private Color GetColor (float f)
	{
		// Values below 0.5 blend empty to halfway and the rest blend halfway to full; for example,
		// 0.75 gives t = 0.25 / 0.5 = 0.5, midway between yellow and green.
		if (f < 0.5f) {
			return Color.Lerp(emptyColor, halfwayColor, f / halfWayValue);
		} else {
			float i = (f - 0.5f);
			return Color.Lerp(halfwayColor, fullColor, i / halfWayValue);
		}
	}
}
