using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Pages a horizontal ScrollRect one screen at a time: once the scroll comes to rest it snaps to the
/// nearest screen, and screenChanged hears when the current screen changes.
/// </summary>
public class ScrollRectSnap : MonoBehaviour
{
	public ScrollRect scrollRect;

	public Action<int> screenChanged;

	int screens = 1;
	int current;

	public void SetScreens(int screens, int current)
	{
		this.screens = screens;
		this.current = current;
		scrollRect.horizontalNormalizedPosition = PositionOf(current);
	}

	void Update()
	{
		if (screens < 2)
		{
			return;
		}
		int nearest = Mathf.RoundToInt(Mathf.Clamp01(scrollRect.horizontalNormalizedPosition) * (screens - 1));
		if (scrollRect.velocity == Vector2.zero)
		{
			scrollRect.horizontalNormalizedPosition = PositionOf(nearest);
		}
		if (nearest != current)
		{
			current = nearest;
			if (screenChanged != null)
			{
				screenChanged(current);
			}
		}
	}

	float PositionOf(int screen)
	{
		return screens < 2 ? 0 : (float)screen / (screens - 1);
	}
}
