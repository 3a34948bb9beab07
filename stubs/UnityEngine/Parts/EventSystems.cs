// Part of the stand-in of the Unity engine: UnityEngine.EventSystems (pointer events) and the host's finger drag.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
	public class UIBehaviour : MonoBehaviour { }

	public class EventSystem : UIBehaviour
	{
		public static EventSystem current { get; set; }
		public int pixelDragThreshold { get; set; } = 5;

		internal override void OnEngineEnable() { base.OnEngineEnable(); if (current == null) current = this; }
		internal override void OnEngineDisable() { base.OnEngineDisable(); if (current == this) current = null; }
	}

	public class PointerEventData
	{
		public PointerEventData(EventSystem eventSystem) { }
		public Vector2 position { get; set; }
		public Vector2 delta { get; set; }
	}

	public interface IEventSystemHandler { }
	public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
	public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
	public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
	public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }

	/// <summary>
	/// Not Unity's API: the host's finger on the screen (play/'s "drag" command, tests).
	/// </summary>
	public static class PointerInput
	{
		/// <summary>
		/// A finger drag from screenFrom to screenTo in screen pixels: pointer down, steps drags, end drag,
		/// pointer up; with screenFrom == screenTo a tap: down, up. The events go to the handlers on the object
		/// under the finger (and up its parents).
		/// </summary>
		public static void Drag(Vector2 screenFrom, Vector2 screenTo, int steps = 8)
		{
			GameObject target = FindTarget(screenFrom);
			if (target == null)
				return;
			var data = new PointerEventData(EventSystem.current) { position = screenFrom };
			Send<IPointerDownHandler>(target, h => h.OnPointerDown(data));
			if (screenFrom != screenTo) {
				for (int i = 1; i <= steps; i++) {
					Vector2 p = Vector2.Lerp(screenFrom, screenTo, (float)i / steps);
					data.delta = p - data.position;
					data.position = p;
					Send<IDragHandler>(target, h => h.OnDrag(data));
				}
				data.delta = Vector2.zero;
				Send<IEndDragHandler>(target, h => h.OnEndDrag(data));
			}
			Send<IPointerUpHandler>(target, h => h.OnPointerUp(data));
		}

		// The topmost (last made) active handler whose collider or rectangle holds the point; else the
		// topmost one whose area cannot be told (no collider, an empty rectangle).
		static GameObject FindTarget(Vector2 screen)
		{
			GameObject hit = null, unknown = null;
			foreach (MonoBehaviour b in Object.FindObjectsOfType<MonoBehaviour>()) {
				if (!(b is IEventSystemHandler) || !b.isActiveAndEnabled)
					continue;
				bool? inside = Contains(b.gameObject, screen);
				if (inside == true)
					hit = b.gameObject;
				else if (inside == null)
					unknown = b.gameObject;
			}
			return hit ?? unknown;
		}

		static bool? Contains(GameObject go, Vector2 screen)
		{
			Collider2D col = go.GetComponent<Collider2D>();
			if (col != null && Camera.main != null)
				return col.OverlapPoint(Camera.main.ScreenPointToRay(screen).origin);
			RectTransform rt = go.transform as RectTransform;
			if (rt == null)
				return null;
			var corners = new Vector3[4];
			rt.GetWorldCorners(corners);
			Camera cam = null;
			for (Transform t = go.transform; t != null && cam == null; t = t.parent) {
				Canvas canvas = t.GetComponent<Canvas>();
				if (canvas != null)
					cam = canvas.worldCamera;
			}
			Vector2 a = cam != null ? (Vector2)cam.WorldToScreenPoint(corners[0]) : (Vector2)corners[0];
			Vector2 b = cam != null ? (Vector2)cam.WorldToScreenPoint(corners[2]) : (Vector2)corners[2];
			if (Mathf.Abs(b.x - a.x) < 1f || Mathf.Abs(b.y - a.y) < 1f)
				return null;
			return screen.x >= Mathf.Min(a.x, b.x) && screen.x <= Mathf.Max(a.x, b.x) && screen.y >= Mathf.Min(a.y, b.y) && screen.y <= Mathf.Max(a.y, b.y);
		}

		// Like Unity's ExecuteEvents.ExecuteHierarchy: the first object from target up its parents with a handler.
		static void Send<T>(GameObject target, System.Action<T> call) where T : class, IEventSystemHandler
		{
			for (Transform t = target.transform; t != null; t = t.parent) {
				var handlers = new List<T>();
				foreach (MonoBehaviour b in t.GetComponents<MonoBehaviour>())
					if (b is T h && b.isActiveAndEnabled)
						handlers.Add(h);
				if (handlers.Count > 0) {
					foreach (T h in handlers)
						call(h);
					return;
				}
			}
		}
	}
}
