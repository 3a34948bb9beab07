// Stand-in for the HOTween v1 tween engine (Holoville.HOTween): property tweens that run on the frame clock.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Holoville.HOTween.Core;

namespace Holoville.HOTween.Core
{
	public class TweenDelegate
	{
		public delegate void TweenCallback();
	}

	/// <summary>
	/// The hidden object's component: advances every running tween on its update type.
	/// </summary>
	public class HOTweenComponent : MonoBehaviour
	{
		void Update()
		{
			HOTween.Step(UpdateType.Update, Time.deltaTime);
		}

		void FixedUpdate()
		{
			HOTween.Step(UpdateType.FixedUpdate, Time.fixedDeltaTime);
		}
	}

	public abstract class ABSTweenComponent
	{
		internal UpdateType updateType = HOTween.defUpdateType;

		/// <summary>
		/// Advances by dt; true once finished.
		/// </summary>
		internal abstract bool Advance(float dt);
	}
}

namespace Holoville.HOTween
{
	/// <summary>
	/// The stub has only seven of HOTween's ease types; the library has many more, such as the
	/// sine, expo, elastic and bounce families.
	/// </summary>
	public enum EaseType
	{
		Linear,
		EaseInCubic,
		EaseOutCubic,
		EaseInOutCubic,
		EaseInQuint,
		EaseInOutQuint,
		EaseOutQuad,
	}

	/// <summary>
	/// The stub has only two update types; HOTween also has LateUpdate and
	/// TimeScaleIndependentUpdate.
	/// </summary>
	public enum UpdateType
	{
		Update,
		FixedUpdate,
	}

	public static class HOTween
	{
		public static UpdateType defUpdateType = UpdateType.Update;

		static readonly List<ABSTweenComponent> running = new List<ABSTweenComponent>();
		static HOTweenComponent component;

		public static Tweener To(object p_target, float p_duration, TweenParms p_parms)
		{
			Tweener tweener = new Tweener(p_target, p_duration, p_parms);
			Add(tweener);
			return tweener;
		}

		internal static void Add(ABSTweenComponent tween)
		{
			if (!component)
			{
				// A new engine world (or the first tween): the old tweens went with the old object.
				running.Clear();
				GameObject go = new GameObject("HOTween");
				UnityEngine.Object.DontDestroyOnLoad(go);
				component = go.AddComponent<HOTweenComponent>();
			}
			running.Add(tween);
		}

		internal static void Remove(ABSTweenComponent tween)
		{
			running.Remove(tween);
		}

		internal static void Step(UpdateType updateType, float dt)
		{
			foreach (ABSTweenComponent tween in running.ToArray())
			{
				if (tween.updateType == updateType && running.Contains(tween) && tween.Advance(dt))
				{
					running.Remove(tween);
				}
			}
		}
	}

	public class TweenParms
	{
		internal readonly List<KeyValuePair<string, object>> props = new List<KeyValuePair<string, object>>();
		/// <summary>
		/// A tween with no Ease call uses EaseOutQuad here, while HOTween's default ease is
		/// EaseOutExpo.
		/// </summary>
		internal EaseType easeType = EaseType.EaseOutQuad;
		internal TweenDelegate.TweenCallback onComplete;

		public TweenParms Prop(string p_propName, object p_endVal)
		{
			props.Add(new KeyValuePair<string, object>(p_propName, p_endVal));
			return this;
		}

		public TweenParms Ease(EaseType p_easeType)
		{
			easeType = p_easeType;
			return this;
		}

		public TweenParms OnComplete(TweenDelegate.TweenCallback p_function)
		{
			onComplete = p_function;
			return this;
		}
	}

	public class Tweener : ABSTweenComponent
	{
		readonly object target;
		readonly float duration;
		readonly TweenParms parms;
		float elapsed;
		MemberInfo[] members;
		object[] startValues;

		internal Tweener(object target, float duration, TweenParms parms)
		{
			this.target = target;
			this.duration = duration;
			this.parms = parms;
		}

		internal override bool Advance(float dt)
		{
			// A destroyed target ends its tween without completing it.
			UnityEngine.Object unityTarget = target as UnityEngine.Object;
			if (!ReferenceEquals(unityTarget, null) && !unityTarget)
			{
				return true;
			}
			if (members == null)
			{
				Startup();
			}
			elapsed = Math.Min(elapsed + dt, duration);
			float t = duration > 0 ? Eased(parms.easeType, elapsed / duration) : 1;
			for (int i = 0; i < members.Length; i++)
			{
				SetValue(members[i], Lerp(startValues[i], parms.props[i].Value, t));
			}
			if (elapsed < duration)
			{
				return false;
			}
			if (parms.onComplete != null)
			{
				parms.onComplete();
			}
			return true;
		}

		// The start values are read when the tween first runs, as HOTween does.
		void Startup()
		{
			members = new MemberInfo[parms.props.Count];
			startValues = new object[parms.props.Count];
			const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy;
			for (int i = 0; i < members.Length; i++)
			{
				string name = parms.props[i].Key;
				Type type = target.GetType();
				members[i] = (MemberInfo)type.GetProperty(name, flags) ?? type.GetField(name, flags);
				if (members[i] == null)
				{
					throw new ArgumentException("HOTween: " + type.Name + " has no property or field " + name);
				}
				startValues[i] = members[i] is PropertyInfo p ? p.GetValue(target) : ((FieldInfo)members[i]).GetValue(target);
			}
		}

		void SetValue(MemberInfo member, object value)
		{
			if (member is PropertyInfo p)
			{
				p.SetValue(target, value);
			}
			else
			{
				((FieldInfo)member).SetValue(target, value);
			}
		}

		static object Lerp(object from, object to, float t)
		{
			if (from is float f)
			{
				return f + (Convert.ToSingle(to) - f) * t;
			}
			if (from is Vector2 v2)
			{
				return v2 + ((Vector2)to - v2) * t;
			}
			if (from is Vector3 v3)
			{
				return v3 + ((Vector3)to - v3) * t;
			}
			if (from is Color c)
			{
				Color d = (Color)to;
				return new Color(c.r + (d.r - c.r) * t, c.g + (d.g - c.g) * t, c.b + (d.b - c.b) * t, c.a + (d.a - c.a) * t);
			}
			if (from is Quaternion q)
			{
				// Normalised lerp along the shorter way round.
				Quaternion r = (Quaternion)to;
				float sign = q.x * r.x + q.y * r.y + q.z * r.z + q.w * r.w < 0 ? -1 : 1;
				float x = q.x + (sign * r.x - q.x) * t, y = q.y + (sign * r.y - q.y) * t;
				float z = q.z + (sign * r.z - q.z) * t, w = q.w + (sign * r.w - q.w) * t;
				float length = (float)Math.Sqrt(x * x + y * y + z * z + w * w);
				return new Quaternion(x / length, y / length, z / length, w / length);
			}
			// This stub can tween only float, Vector2, Vector3, Color and Quaternion values, and
			// throws for anything else; HOTween also tweens other types, such as int, Vector4,
			// Rect and string.
			throw new NotSupportedException("HOTween: cannot tween a " + from.GetType().Name);
		}

		static float Eased(EaseType ease, float t)
		{
			switch (ease)
			{
			case EaseType.EaseInCubic:
				return t * t * t;
			case EaseType.EaseOutCubic:
				return (t - 1) * (t - 1) * (t - 1) + 1;
			case EaseType.EaseInOutCubic:
				return t < 0.5f ? 4 * t * t * t : 4 * (t - 1) * (t - 1) * (t - 1) + 1;
			case EaseType.EaseInQuint:
				return t * t * t * t * t;
			case EaseType.EaseInOutQuint:
				return t < 0.5f ? 16 * t * t * t * t * t : 16 * (t - 1) * (t - 1) * (t - 1) * (t - 1) * (t - 1) + 1;
			case EaseType.EaseOutQuad:
				return t * (2 - t);
			default:
				return t;
			}
		}
	}

	public class SequenceParms
	{
		internal TweenDelegate.TweenCallback onComplete;

		public SequenceParms OnComplete(TweenDelegate.TweenCallback p_function)
		{
			onComplete = p_function;
			return this;
		}
	}

	/// <summary>
	/// Plays its tweens one after another once Play is called; an appended tween stops running on its own.
	/// </summary>
	public class Sequence : ABSTweenComponent
	{
		readonly List<Tweener> items = new List<Tweener>();
		readonly SequenceParms parms;
		int current;
		bool playing;

		public Sequence(SequenceParms p_parms)
		{
			parms = p_parms;
		}

		public void Append(Tweener p_twMember)
		{
			HOTween.Remove(p_twMember);
			items.Add(p_twMember);
		}

		public void Play()
		{
			if (!playing)
			{
				playing = true;
				HOTween.Add(this);
			}
		}

		internal override bool Advance(float dt)
		{
			while (current < items.Count)
			{
				if (!items[current].Advance(dt))
				{
					return false;
				}
				current++;
				dt = 0;
			}
			if (parms != null && parms.onComplete != null)
			{
				parms.onComplete();
			}
			return true;
		}
	}
}
