/*
 * Keeps back-button handling off while enabled by raising a shared counter, so several disablers
 * can overlap.
 */
using UnityEngine;

public class BackButtonDisabler : MonoBehaviour
{
	void OnEnable ()
	{
		ScreenHelper.disableBackCount++;
	}

	void OnDisable ()
	{
		ScreenHelper.disableBackCount--;
	}
}
