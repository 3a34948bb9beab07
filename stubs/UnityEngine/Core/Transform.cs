// Part of the stand-in of the Unity engine: Transform and RectTransform (the hierarchy and its positions).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		internal Vector3 lp;
		internal Quaternion lr = Quaternion.identity;
		internal Vector3 ls = Vector3.one;
		internal Transform parentTransform;
		internal List<Transform> children = new List<Transform>();

		public Vector3 localPosition { get { return lp; } set { lp = value; } }
		public Quaternion localRotation { get { return lr; } set { lr = value; } }
		public Vector3 localScale { get { return ls; } set { ls = value; } }
		public Vector3 localEulerAngles { get { return lr.eulerAngles; } set { lr = Quaternion.Euler(value); } }

		public Vector3 position
		{
			get { return parentTransform == null ? lp : parentTransform.localToWorldMatrix.MultiplyPoint3x4(lp); }
			set { lp = parentTransform == null ? value : parentTransform.worldToLocalMatrix.MultiplyPoint3x4(value); }
		}

		public Quaternion rotation
		{
			get { return parentTransform == null ? lr : parentTransform.rotation * lr; }
			set { lr = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
		}

		internal Vector3 lossyScale { get { return parentTransform == null ? ls : Vector3.Scale(parentTransform.lossyScale, ls); } }

		public Matrix4x4 localToWorldMatrix
		{
			get
			{
				Matrix4x4 local = Matrix4x4.TRS(lp, lr, ls);
				return parentTransform == null ? local : parentTransform.localToWorldMatrix * local;
			}
		}

		public Matrix4x4 worldToLocalMatrix
		{
			get
			{
				Vector3 inv = new Vector3(ls.x != 0 ? 1 / ls.x : 0, ls.y != 0 ? 1 / ls.y : 0, ls.z != 0 ? 1 / ls.z : 0);
				Matrix4x4 local = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, inv) * Matrix4x4.TRS(Vector3.zero, Quaternion.Inverse(lr), Vector3.one)
					* Matrix4x4.TRS(-lp, Quaternion.identity, Vector3.one);
				return parentTransform == null ? local : local * parentTransform.worldToLocalMatrix;
			}
		}

		public Transform parent { get { return parentTransform; } set { SetParent(value, true); } }
		public int childCount { get { return children.Count; } }
		public Transform GetChild(int index) { return children[index]; }

		public void SetParent(Transform parent) { SetParent(parent, true); }

		public void SetParent(Transform parent, bool worldPositionStays)
		{
			if (parent == (object)parentTransform) return;
			Vector3 wp = position, ws = lossyScale;
			Quaternion wr = rotation;
			bool was = gameObject.activeInHierarchy;
			if (parentTransform != null) parentTransform.children.Remove(this);
			parentTransform = parent;
			if (parent != null) {
				parent.children.Add(this);
				if (parent.gameObject.asset && !gameObject.asset) Engine.MakeAsset(gameObject);
			}
			if (worldPositionStays) {
				position = wp;
				rotation = wr;
				Vector3 ps = parent == null ? Vector3.one : parent.lossyScale;
				ls = new Vector3(ps.x != 0 ? ws.x / ps.x : 0, ps.y != 0 ? ws.y / ps.y : 0, ps.z != 0 ? ws.z / ps.z : 0);
			}
			if (was != gameObject.activeInHierarchy) Engine.ActiveChanged(gameObject);
		}

		public void DetachChildren()
		{
			foreach (Transform child in children.ToArray()) child.SetParent(null, true);
		}

		/// <summary>A child by name, or a path "a/b" below this transform; inactive children too.</summary>
		public Transform Find(string name)
		{
			Transform t = this;
			foreach (string part in name.Split('/')) {
				Transform found = null;
				foreach (Transform child in t.children)
					if (child.gameObject.name == part) { found = child; break; }
				if (found == null) return null;
				t = found;
			}
			return t;
		}

		public Transform FindChild(string name) { return Find(name); }

		List<Transform> siblings { get { return parentTransform != null ? parentTransform.children : null; } }
		/// <summary>
		/// A root transform reports index 0 here and SetSiblingIndex leaves it where it is, whereas
		/// Unity orders root objects among the scene's roots.
		/// </summary>
		public int GetSiblingIndex() { return siblings != null ? siblings.IndexOf(this) : 0; }
		public void SetSiblingIndex(int index)
		{
			List<Transform> s = siblings;
			if (s == null) return;
			s.Remove(this);
			s.Insert(Mathf.Clamp(index, 0, s.Count), this);
		}
		public void SetAsFirstSibling() { SetSiblingIndex(0); }
		public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }

		/// <summary>The children, indexed live as Unity does.</summary>
		public IEnumerator GetEnumerator()
		{
			for (int i = 0; i < children.Count; i++) yield return children[i];
		}

		internal virtual void CopyFrom(Transform t)
		{
			lp = t.lp;
			lr = t.lr;
			ls = t.ls;
		}
	}

	public sealed class RectTransform : Transform
	{
		public enum Axis { Horizontal, Vertical }

		Vector2 min = new Vector2(0.5f, 0.5f), max = new Vector2(0.5f, 0.5f), piv = new Vector2(0.5f, 0.5f), size = new Vector2(100, 100);

		/// <summary>The object's Transform becomes a RectTransform, as adding one does in Unity.</summary>
		internal static RectTransform Replace(Transform old)
		{
			GameObject go = old.gameObject;
			RectTransform rt = new RectTransform { gameObject = go, parentTransform = old.parentTransform, children = old.children };
			rt.CopyFrom(old);
			foreach (Transform child in rt.children) child.parentTransform = rt;
			if (old.parentTransform != null) old.parentTransform.children[old.parentTransform.children.IndexOf(old)] = rt;
			go.components[go.components.IndexOf(old)] = rt;
			go.transformComponent = rt;
			return rt;
		}

		Vector2 parentSize { get { RectTransform p = parentTransform as RectTransform; return p != null ? p.rect.size : Vector2.zero; } }
		Vector2 anchorReference
		{
			get
			{
				Vector2 ps = parentSize, a = min + Vector2.Scale(max - min, piv);
				Vector2 pmin = parentTransform is RectTransform p ? p.rect.min : Vector2.zero;
				return pmin + Vector2.Scale(ps, a);
			}
		}

		public Rect rect
		{
			get
			{
				Vector2 s = size + Vector2.Scale(parentSize, max - min);
				return new Rect(-piv.x * s.x, -piv.y * s.y, s.x, s.y);
			}
		}

		public Vector2 anchoredPosition
		{
			get { return (Vector2)lp - anchorReference; }
			set { Vector2 p = value + anchorReference; lp = new Vector3(p.x, p.y, lp.z); }
		}

		public Vector2 sizeDelta { get { return size; } set { size = value; } }
		public Vector2 pivot { get { return piv; } set { piv = value; } }
		public Vector2 anchorMin { get { return min; } set { min = value; } }
		public Vector2 anchorMax { get { return max; } set { max = value; } }

		public Vector2 offsetMin
		{
			get { return anchoredPosition - Vector2.Scale(size, piv); }
			set
			{
				Vector2 d = value - offsetMin;
				size -= d;
				anchoredPosition += Vector2.Scale(d, Vector2.one - piv);
			}
		}

		public Vector2 offsetMax
		{
			get { return anchoredPosition + Vector2.Scale(size, Vector2.one - piv); }
			set
			{
				Vector2 d = value - offsetMax;
				size += d;
				anchoredPosition += Vector2.Scale(d, piv);
			}
		}

		public void SetSizeWithCurrentAnchors(Axis axis, float value)
		{
			int i = (int)axis;
			Vector2 ps = parentSize;
			if (i == 0) size.x = value - ps.x * (max.x - min.x);
			else size.y = value - ps.y * (max.y - min.y);
		}

		public void GetWorldCorners(Vector3[] corners)
		{
			Rect r = rect;
			Matrix4x4 m = localToWorldMatrix;
			corners[0] = m.MultiplyPoint3x4(new Vector3(r.xMin, r.yMin, 0));
			corners[1] = m.MultiplyPoint3x4(new Vector3(r.xMin, r.yMax, 0));
			corners[2] = m.MultiplyPoint3x4(new Vector3(r.xMax, r.yMax, 0));
			corners[3] = m.MultiplyPoint3x4(new Vector3(r.xMax, r.yMin, 0));
		}

		internal override void CopyFrom(Transform t)
		{
			base.CopyFrom(t);
			if (t is RectTransform r) { min = r.min; max = r.max; piv = r.piv; size = r.size; }
		}
	}
}

namespace UnityEngine
{
	public static class RectTransformUtility
	{
		/// <summary>Without a camera (an overlay canvas) world and screen coordinates are the same.</summary>
		public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) { return cam == null ? (Vector2)worldPoint : (Vector2)cam.WorldToScreenPoint(worldPoint); }
	}
}
