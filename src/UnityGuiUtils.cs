using UnityEngine;

/// <summary>
/// Sizes and bounds of UI rects.
/// </summary>
public static class UnityGuiUtils
{
	static readonly Vector3[] corners = new Vector3[4];

	public static Vector2 GetSize(RectTransform rt)
	{
		return rt.rect.size;
	}

	public static void SetSize(RectTransform rt, Vector2 size)
	{
		SetWidth(rt, size.x);
		SetHeight(rt, size.y);
	}

	public static void SetWidth(RectTransform rt, float width)
	{
		rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
	}

	public static void SetHeight(RectTransform rt, float height)
	{
		rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);
	}

	/// <summary>
	/// The world-space box around the rect's four corners.
	/// </summary>
	public static Bounds WorldBounds(RectTransform rt)
	{
		rt.GetWorldCorners(corners);
		Bounds bounds = new Bounds(corners[0], Vector3.zero);
		for (int i = 1; i < corners.Length; i++)
		{
			bounds.Encapsulate(corners[i]);
		}
		return bounds;
	}
}
