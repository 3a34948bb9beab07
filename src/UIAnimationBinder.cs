/*
 * Mirrors an animated helper UI object onto this one. Start caches both objects' RectTransform and
 * Image and hides the helper's image, and then each LateUpdate copies its position, scale,
 * rotation, pivot and color across.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIAnimationBinder : MonoBehaviour
{
	public GameObject animationObject;
	public bool ignoreScreenPosition;

	private RectTransform animTransform;
	private RectTransform rectTransform;

	private Image animImage;
	private Image image;

	void Start()
	{
		rectTransform = GetComponent<RectTransform>();
		animTransform = animationObject.GetComponent<RectTransform>();

		image = GetComponent<Image>();
		animImage = animationObject.GetComponent<Image>();

		if(animImage != null)
		{
			animImage.enabled = false;
		}
	}	

	void LateUpdate()
	{
		if(rectTransform != null)
		{
			if(!ignoreScreenPosition)
			{
				// Skipped when ignoreScreenPosition is set, so placement stays with the layout
				// while everything else still follows the helper.
				rectTransform.position = animTransform.position;
			}

			rectTransform.localScale = animTransform.localScale;
			rectTransform.rotation = animTransform.rotation;

			rectTransform.pivot = animTransform.pivot;
		}

		if(image != null)
		{
			image.color = animImage.color;
		}
	}
}
