// Part of the stand-in of the Unity engine: UnityEngine.UI widgets; they hold their values, nothing is drawn.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public class Graphic : UIBehaviour
	{
		static Material defaultMaterial;
		Material _material;

		public Color color { get; set; } = Color.white;
		public Material material { get { return _material ?? (defaultMaterial ?? (defaultMaterial = new Material())); } set { _material = value; } }
		public Material materialForRendering { get { return material; } }
		public RectTransform rectTransform { get { return transform as RectTransform; } }
		public Canvas canvas { get { for (Transform t = transform; t != null; t = t.parent) { Canvas c = t.GetComponent<Canvas>(); if (c != null) return c; } return null; } }
		public void SetNativeSize() { }
	}

	public class Image : Graphic
	{
		float _fillAmount = 1f;
		public Sprite sprite { get; set; }
		public float fillAmount { get { return _fillAmount; } set { _fillAmount = Mathf.Clamp01(value); } }
		public float eventAlphaThreshold { get; set; }
	}

	public class Text : Graphic
	{
		public string text { get; set; } = "";
		public int fontSize { get; set; } = 14;
		// no font metrics: half the font size a character
		public float preferredWidth { get { return (text ?? "").Length * fontSize * 0.5f; } }
	}

	public struct ColorBlock
	{
		public Color normalColor { get; set; }
		public Color disabledColor { get; set; }
	}

	public class Selectable : UIBehaviour
	{
		Image _image;
		public bool interactable { get; set; } = true;
		public ColorBlock colors { get; set; } = new ColorBlock { normalColor = Color.white, disabledColor = new Color(0.78f, 0.78f, 0.78f, 0.5f) };
		// the target graphic a saved scene gives a widget: the Image beside it
		public Image image { get { return _image ?? (_image = GetComponent<Image>() ?? gameObject.AddComponent<Image>()); } set { _image = value; } }
	}

	public class Button : Selectable
	{
		[Serializable]
		public class ButtonClickedEvent : UnityEvent { }

		public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
	}

	public class Toggle : Selectable
	{
		[Serializable]
		public class ToggleEvent : UnityEvent<bool> { }

		bool _isOn;
		public ToggleEvent onValueChanged = new ToggleEvent();

		public bool isOn
		{
			get { return _isOn; }
			set { if (_isOn == value) return; _isOn = value; onValueChanged.Invoke(value); }
		}
	}

	public class ToggleGroup : UIBehaviour { }

	public class Slider : Selectable
	{
		[Serializable]
		public class SliderEvent : UnityEvent<float> { }

		float _value, _min, _max = 1f;
		public SliderEvent onValueChanged { get; set; } = new SliderEvent();
		public bool wholeNumbers { get; set; }
		public float minValue { get { return _min; } set { _min = value; this.value = _value; } }
		public float maxValue { get { return _max; } set { _max = value; this.value = _value; } }

		public float value
		{
			get { return _value; }
			set
			{
				float v = Mathf.Clamp(value, _min, _max);
				if (wholeNumbers) v = (float)Math.Round(v);
				if (v == _value) return;
				_value = v;
				onValueChanged.Invoke(v);
			}
		}
	}

	public class InputField : Selectable
	{
		public string text { get; set; } = "";
	}

	[RequireComponent(typeof(RectTransform))]
	public class ScrollRect : UIBehaviour
	{
		float h;
		/// <summary>A child of the scroll, whose own rectangle is the view.</summary>
		public RectTransform content { get; set; }
		public Vector2 velocity { get; set; }
		public bool horizontal { get; set; } = true;
		public float verticalNormalizedPosition { get; set; }

		/// <summary>0 puts the content's left edge on the view's, 1 its right edge on the view's; the content, laid out
		/// first, is moved there when it is set and every frame (nothing else moves it: no drag, no inertia).</summary>
		public float horizontalNormalizedPosition
		{
			get { return h; }
			set
			{
				h = value;
				if (content == null) return;
				content.GetComponent<HorizontalLayoutGroup>()?.Place();
				Rect view = ((RectTransform)transform).rect, r = content.rect;
				content.localPosition = new Vector3(view.xMin - h * (r.width - view.width) - r.xMin, content.localPosition.y, content.localPosition.z);
			}
		}

		void LateUpdate() { horizontalNormalizedPosition = h; }
	}

	public class CanvasScaler : UIBehaviour
	{
		public float matchWidthOrHeight { get; set; }
	}

	public class AspectRatioFitter : UIBehaviour
	{
		public enum AspectMode { None, WidthControlsHeight, HeightControlsWidth, FitInParent, EnvelopeParent }

		public AspectMode aspectMode { get; set; }
		public float aspectRatio { get; set; } = 1f;
	}

	public class LayoutElement : UIBehaviour
	{
		public float minHeight { get; set; } = -1f;
	}

	[RequireComponent(typeof(RectTransform))]
	public abstract class LayoutGroup : UIBehaviour { }

	/// <summary>Places its active children side by side from its left edge and is as wide as they are (what a content
	/// size fitter beside it does), every frame and before a scroll moves it.</summary>
	public class HorizontalLayoutGroup : LayoutGroup
	{
		void LateUpdate() { Place(); }

		internal void Place()
		{
			RectTransform rt = (RectTransform)transform;
			float x = 0;
			foreach (Transform c in rt)
				if (c.gameObject.activeSelf && c is RectTransform r) x += r.rect.width;
			rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, x);
			x = rt.rect.xMin;
			foreach (Transform c in rt)
				if (c.gameObject.activeSelf && c is RectTransform r) {
					r.localPosition = new Vector3(x + r.pivot.x * r.rect.width, r.localPosition.y, r.localPosition.z);
					x += r.rect.width;
				}
		}
	}
}
