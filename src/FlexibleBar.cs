/*
 * Smoothly resizes a background strip to a fraction of its parent's width on top of the animated
 * bar.
 */
using UnityEngine;

// Could be made more generic, but for now its all we need.
public class FlexibleBar : AnimatedBar
{
	public RectTransform parent;
	public RectTransform flexibleBackground;
	public float flexibleBackgroundSpeed = 0.7f;
	private float toBgValue = 0;	
	private float currentBgValue = -1;
	
	public void SetFlexibleBackgroundValue(float _value)
	{
		toBgValue = _value;
		// A negative current value means unset, so the first target is applied at once instead of
		// animated.
		if (currentBgValue < 0) currentBgValue = toBgValue;
	}
	
	private void Update()
	{
		// Moves toward the target at a fixed rate per second and clamps on arrival, e.g. at 0.7 a
		// change from 0.2 to 0.9 takes one second.
		if (toBgValue > currentBgValue)
		{
			currentBgValue += flexibleBackgroundSpeed * Time.deltaTime;
			if (currentBgValue > toBgValue) currentBgValue = toBgValue;
		}
		if (toBgValue < currentBgValue)
		{
			currentBgValue -= flexibleBackgroundSpeed * Time.deltaTime;
			if (currentBgValue < toBgValue) currentBgValue = toBgValue;
		}
		SetFlexibleBar(currentBgValue);
	}
	
	private void SetFlexibleBar(float value)
	{
		UnityGuiUtils.SetWidth(flexibleBackground, parent.rect.width * value);
	}
}
