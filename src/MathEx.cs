using UnityEngine;

public static class MathEx
{
	/// <summary>
	/// Maps x from [x0, x1] onto [from, to], clamped at both ends.
	/// </summary>
	public static float Lerp(float from, float to, float x, float x0, float x1)
	{
		return Mathf.Lerp(from, to, Mathf.InverseLerp(x0, x1, x));
	}

	public static float Square(float x)
	{
		return x * x;
	}
}
