/*
 * Feeds up to MAX_SPOTLIGHTS lights into the shader of this Image's material and fades that
 * material's _Color alpha for the house lights. Awake caches the shader property ids, the world
 * rect and a private material copy; Update then writes each spotlight's centre, color and radius
 * every frame. HOTween drives HouseLightColor by property name for the raise and lower fades.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Holoville.HOTween;

public class SpotlightController : MonoBehaviour
{
	public const int MAX_SPOTLIGHTS = 6;
	public float houseLightTime = 0.3f;
	public float maxOpacity = 0.8f;
	public Spotlight[] spotlights;

	// we have 3 different properties for each spotlight, therefore cache all the property ids
	private int[] radiusPropertyIds;
	private int[] centrePropertyIds;
	private int[] colorPropertyIds;
	private int _ColorPropertyId;


	private Image image;
	private RectTransform rectTransform;
	private Rect rect;

	public bool houseLightsDown
	{
		get;
		private set;
	}

	void Awake()
	{
		// The id arrays hold MAX_SPOTLIGHTS entries and Update indexes them by spotlight slot, so
		// the spotlights array must not be longer than that.
		radiusPropertyIds = new int[MAX_SPOTLIGHTS];
		centrePropertyIds = new int[MAX_SPOTLIGHTS];
		colorPropertyIds = new int[MAX_SPOTLIGHTS];

		for (int i = 0; i < MAX_SPOTLIGHTS; i++)
		{
			radiusPropertyIds[i] = Shader.PropertyToID("radius" + (i+1));
			// For i = 0 the names are "radius1", "centre1UV" and "color1".
			centrePropertyIds[i] = Shader.PropertyToID("centre" + (i+1) + "UV");
			colorPropertyIds[i] = Shader.PropertyToID("color" + (i+1));
		}

		_ColorPropertyId = Shader.PropertyToID("_Color");

		image = GetComponent<Image>();

		rectTransform = GetComponent<RectTransform>();

		Vector3[] corners = new Vector3[4];
		rectTransform.GetWorldCorners(corners);

		// Taking the min and max across the corners keeps the rect valid whatever the corner
		// order; it is read once here, so later moves or resizes of the transform are not picked
		// up.
		rect = Rect.MinMaxRect(
			Mathf.Min(corners[0].x, corners[1].x, corners[2].x),
			Mathf.Min(corners[0].y, corners[1].y, corners[2].y),
			Mathf.Max(corners[0].x, corners[1].x, corners[2].x),
			Mathf.Max(corners[0].y, corners[1].y, corners[2].y)
		);

		// create a fresh material for the image so that we don't post changes to the original
		image.material = new Material(image.materialForRendering);
	}

    void Update()
    {
	    for (int i = 0; i < spotlights.Length; i++)
	    {
		    if (spotlights[i] && spotlights[i].gameObject.activeInHierarchy)
		    {
			    // PointToNormalized maps the world position into 0..1 across the rect, clamped at
			    // its edges.
			    image.materialForRendering.SetVector(centrePropertyIds[i],
				    Rect.PointToNormalized(rect, spotlights[i].transform.position));
			    image.materialForRendering.SetColor(colorPropertyIds[i], spotlights[i].color);
			    // The radius is expressed as a fraction of the rect width: 50 over a 500-wide rect
			    // gives 0.1.
			    image.materialForRendering.SetFloat(radiusPropertyIds[i], spotlights[i].radius / rect.width);
		    }
		    else
		    {
			    // Missing or inactive lights get radius 0, so a value from an earlier frame does
			    // not linger.
			    image.materialForRendering.SetFloat(radiusPropertyIds[i], 0.0f);
		    }
	    }
	}

	public void RaiseHouseLights(Action onComplete = null)
	{
		Color c = HouseLightColor;
		// The tween finds HouseLightColor by name, so renaming that property breaks both fades.
		HOTween.To(this, houseLightTime, new TweenParms()
			.Prop("HouseLightColor", new Color(c.r,c.g,c.b,0.0f))
			.OnComplete(() =>
			{
				if (onComplete != null)
				{
					onComplete();
				}

				// houseLightsDown turns false only once the fade to alpha 0 completes, after the
				// callback; LowerHouseLights sets it true at once.
				houseLightsDown = false;
			})
		);
	}

	public void LowerHouseLights(Action onComplete = null)
	{
		Color c = HouseLightColor;

		houseLightsDown = true;

		HOTween.To(this, houseLightTime, new TweenParms()
			.Prop("HouseLightColor", new Color(c.r, c.g, c.b, maxOpacity))
				.OnComplete(() =>
				{
					if (onComplete != null)
					{
						onComplete();
					}
				})
		);
	}

	public Color HouseLightColor
	{
		get
		{
			return image.materialForRendering.GetColor(_ColorPropertyId);
		}
		set
		{
			image.materialForRendering.SetColor(_ColorPropertyId, value);
		}
	}
}
