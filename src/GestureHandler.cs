/*
 * Fires gestureEvent once a pointer has been held for waitTime (0.3 s). Pointer up cancels the
 * gesture, and the countdown only advances while long presses are allowed by
 * TutorialScreen.instance.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class GestureHandler : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
	public enum Gesture { LongTap }

	public Gesture gesture;

	public UnityEvent gestureEvent;

	bool haveTouch = false;
	float waitTime = .3f;
	float currentTime;

	public void OnPointerDown(PointerEventData eventData)
	{
		haveTouch = true;
		currentTime = waitTime;
	}

	public void OnPointerUp(PointerEventData eventData)
	{
		haveTouch = false;
	}

	void Update()
	{
		if (haveTouch && (currentTime > 0) && TutorialScreen.instance.AllowLongPresses())
		{
			currentTime -= Time.deltaTime;
			if (currentTime < 0)
			{
				OnGesture();
			}
		}
	}

	void OnGesture()
	{
		gestureEvent.Invoke();
	}
}
