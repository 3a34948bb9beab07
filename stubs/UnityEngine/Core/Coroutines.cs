// Part of the stand-in of the Unity engine: coroutines and what they can wait for.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal string methodName;
		internal Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal object wait;
		internal int waitFrame, waitTick;
		internal float waitUntil;
		internal bool done;
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	/// <summary>
	/// This stub has no rendering, so a WaitForEndOfFrame wait resumes right after LateUpdate,
	/// unlike Unity, where it resumes after the frame has been rendered.
	/// </summary>
	public sealed class WaitForEndOfFrame : YieldInstruction { }
	public sealed class WaitForFixedUpdate : YieldInstruction { }

	/// <summary>
	/// isDone is an internal field in this stub, unlike Unity, where AsyncOperation exposes public
	/// isDone and progress properties.
	/// </summary>
	public class AsyncOperation : YieldInstruction
	{
		internal bool isDone;
	}

	internal static partial class Engine
	{
		internal enum Phase { AfterUpdate, Fixed, EndOfFrame }

		internal static List<Coroutine> coroutines = new List<Coroutine>();
		static int tick;

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			if (routine == null) return null;
			if (!owner.gameObject.activeInHierarchy) {
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			Coroutine co = new Coroutine { owner = owner, methodName = methodName };
			co.stack.Push(routine);
			coroutines.Add(co);
			Step(co);
			return co;
		}

		internal static void StopCoroutines(MonoBehaviour owner, string methodName)
		{
			foreach (Coroutine co in coroutines)
				if (co.owner == (object)owner && (methodName == null || co.methodName == methodName)) co.done = true;
		}

		/// <summary>Runs the coroutine to its next yield; a yielded IEnumerator runs nested.</summary>
		static void Step(Coroutine co)
		{
			while (!co.done) {
				IEnumerator top = co.stack.Peek();
				bool more;
				try {
					more = top.MoveNext();
				} catch (Exception e) {
					Debug.LogException(e);
					co.done = true;
					return;
				}
				if (co.done) return;
				if (!more) {
					co.stack.Pop();
					if (co.stack.Count == 0) co.done = true;
					continue;
				}
				object y = top.Current;
				if (y is IEnumerator nested) {
					co.stack.Push(nested);
					continue;
				}
				co.wait = y;
				co.waitFrame = Time.frameCount;
				co.waitTick = tick;
				if (y is WaitForSeconds w) co.waitUntil = Time.time + w.seconds;
				return;
			}
		}

		static bool Ready(Coroutine co, Phase phase, int phaseTick)
		{
			object w = co.wait;
			switch (phase) {
			case Phase.Fixed: return w is WaitForFixedUpdate && co.waitTick < phaseTick;
			case Phase.EndOfFrame: return w is WaitForEndOfFrame && co.waitTick < phaseTick;
			}
			if (w is WaitForFixedUpdate || w is WaitForEndOfFrame) return false;
			if (w is Coroutine c) return c.done;
			if (w is AsyncOperation op) return op.isDone;
			if (w is WWW www) return www.isDone;
			if (co.waitFrame >= Time.frameCount) return false;
			if (w is WaitForSeconds) return Time.time >= co.waitUntil;
			return true;
		}

		static void ResumeCoroutines(Phase phase)
		{
			int phaseTick = ++tick;
			foreach (Coroutine co in coroutines.ToArray())
				if (!co.done && Ready(co, phase, phaseTick)) Step(co);
			coroutines.RemoveAll(co => co.done);
		}
	}
}
