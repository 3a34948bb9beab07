// Part of the stand-in of the Unity engine: the engine's inside (life cycle, frame loop, destruction, scene loads).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static partial class Engine
	{
		internal static List<GameObject> objects = new List<GameObject>();          // scene objects, in creation order
		internal static List<MonoBehaviour> behaviours = new List<MonoBehaviour>(); // scene behaviours, in creation order
		static List<MonoBehaviour> pendingStart = new List<MonoBehaviour>();
		static List<Object> pendingDestroy = new List<Object>();
		static List<Component> deferred = new List<Component>();
		internal static int building;
		internal static bool inFrame, inFixed;

		// ---------------------------------------------------------------- messages

		static Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

		/// <summary>The instance method of that name (private ones and base classes' too), the one with the fewest parameters.</summary>
		internal static MethodInfo FindMethod(Type type, string name)
		{
			MethodInfo found;
			if (methods.TryGetValue((type, name), out found)) return found;
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (m.Name == name && m.GetParameters().Length <= 1 && !m.ContainsGenericParameters
						&& (found == null || m.GetParameters().Length < found.GetParameters().Length))
						found = m;
			methods[(type, name)] = found;
			return found;
		}

		static object Invoke(MethodInfo m, Component target, object arg)
		{
			try {
				return m.Invoke(target, m.GetParameters().Length == 0 ? null : new object[] { arg });
			} catch (TargetInvocationException e) {
				Debug.LogException(e.InnerException);
			} catch (ArgumentException e) {
				Debug.LogException(e);
			}
			return null;
		}

		/// <summary>Calls a message (Awake, Update, ...) if the behaviour has it.</summary>
		internal static object Call(MonoBehaviour target, string name)
		{
			MethodInfo m = FindMethod(target.GetType(), name);
			return m != null && m.GetParameters().Length == 0 ? Invoke(m, target, null) : null;
		}

		/// <summary>SendMessage on one object: every behaviour that has the method; false if none.</summary>
		internal static bool Send(GameObject go, string name, object arg)
		{
			bool received = false;
			foreach (Component c in go.components.ToArray()) {
				if (!(c is MonoBehaviour) || c.destroyed) continue;
				MethodInfo m = FindMethod(c.GetType(), name);
				if (m == null) continue;
				received = true;
				Invoke(m, c, arg);
			}
			return received;
		}

		// ---------------------------------------------------------------- life cycle

		internal static void Added(Component c)
		{
			if (c.gameObject.asset) {
				pendingFill.Add(c);
			} else if (building > 0) {
				c.deferred = true;
				deferred.Add(c);
				pendingFill.Add(c);
			} else {
				Refresh(c);
			}
		}

		/// <summary>Brings a component to its state: Awake once its object is active, then OnEnable/OnDisable as it turns on or off.</summary>
		internal static void Refresh(Component c)
		{
			GameObject go = c.gameObject;
			if (c.destroyed || c.deferred || go.asset || go.destroying) return;
			bool active = go.activeInHierarchy;
			if (active && !c.awoken) {
				c.awoken = true;
				if (c is MonoBehaviour m) {
					pendingStart.Add(m);
					Call(m, "Awake");
					if (c.destroyed || go.destroying) return;
					active = go.activeInHierarchy;
				}
			}
			bool on = active && (!(c is Behaviour b) || b.enabledFlag);
			if (on == c.engineEnabled) return;
			c.engineEnabled = on;
			if (on) {
				if (c is MonoBehaviour mb) Call(mb, "OnEnable");
				c.OnEngineEnable();
			} else {
				if (c is MonoBehaviour mb) Call(mb, "OnDisable");
				c.OnEngineDisable();
			}
		}

		/// <summary>An object became active or inactive in the hierarchy: its subtree follows; deactivation stops coroutines.</summary>
		internal static void ActiveChanged(GameObject go)
		{
			bool active = go.activeInHierarchy;
			foreach (Component c in go.components.ToArray()) {
				Refresh(c);
				if (!active && c is MonoBehaviour m) StopCoroutines(m, null);
			}
			foreach (Transform child in go.transformComponent.children.ToArray())
				if (child.gameObject.active) ActiveChanged(child.gameObject);
		}

		static void RunStarts()
		{
			bool any = true;
			while (any) {
				any = false;
				foreach (MonoBehaviour m in pendingStart.ToArray()) {
					if (m.destroyed || m.started) { pendingStart.Remove(m); continue; }
					if (!m.engineEnabled) continue;
					m.started = true;
					pendingStart.Remove(m);
					any = true;
					if (Call(m, "Start") is IEnumerator routine) m.StartCoroutine(routine);
				}
			}
		}

		static void CallAll(string name)
		{
			foreach (MonoBehaviour m in behaviours.ToArray()) {
				if (!m.started || !m.engineEnabled || m.destroyed) continue;
				MethodInfo method = FindMethod(m.GetType(), name);
				if (method != null && method.GetParameters().Length == 0) Invoke(method, m, null);
			}
		}

		// ---------------------------------------------------------------- the frame

		internal static void Frame(float dt)
		{
			inFrame = true;
			try {
				FillPending();
				Time.frameCount++;
				Time.unscaledTimeValue += dt;
				Time.deltaTimeValue = dt * Time.timeScale;
				Time.timeValue += Time.deltaTimeValue;
				Input.BeginFrame();
				RunStarts();
				// This stub runs as many fixed steps as any dt needs, unlike Unity, where
				// Time.maximumDeltaTime limits the fixed-step catch-up in one frame.
				while (Time.fixedTime + Time.fixedDeltaTime <= Time.timeValue + 1e-5f) {
					Time.fixedTime += Time.fixedDeltaTime;
					inFixed = true;
					try {
						CallAll("FixedUpdate");
						Physics2DWorld.Step(Time.fixedDeltaTime);
						ResumeCoroutines(Phase.Fixed);
					} finally {
						inFixed = false;
					}
				}
				RunStarts();
				// Only FixedUpdate, Update and LateUpdate are sent by this loop, and no camera
				// renders, unlike Unity, which also sends rendering and GUI messages each frame.
				CallAll("Update");
				ResumeCoroutines(Phase.AfterUpdate);
				Animator.UpdateAll(Time.deltaTime);
				CallAll("LateUpdate");
				ResumeCoroutines(Phase.EndOfFrame);
				ProcessDestroys();
			} finally {
				inFrame = false;
				Input.EndFrame();
			}
			ProcessLoads();
		}

		// ---------------------------------------------------------------- destruction

		internal static void Destroy(Object obj)
		{
			// A Transform is skipped silently in this stub, unlike Unity, which also refuses to
			// destroy it but logs an error.
			if (obj == null || obj is Transform) return;
			if (!pendingDestroy.Contains(obj)) pendingDestroy.Add(obj);
		}

		static void ProcessDestroys()
		{
			while (pendingDestroy.Count > 0) {
				Object[] list = pendingDestroy.ToArray();
				pendingDestroy.Clear();
				foreach (Object o in list) DestroyNow(o);
			}
			behaviours.RemoveAll(b => b.destroyed);
		}

		internal static void DestroyNow(Object o)
		{
			if (o.destroyed) return;
			if (o is GameObject go) {
				List<GameObject> tree = new List<GameObject>();
				Subtree(go, tree);
				foreach (GameObject g in tree) g.destroying = true;
				foreach (GameObject g in tree)
					foreach (Component c in g.components.ToArray()) Disable(c);
				foreach (GameObject g in tree)
					foreach (Component c in g.components.ToArray()) Finish(c);
				go.transformComponent.parentTransform?.children.Remove(go.transformComponent);
				foreach (GameObject g in tree) {
					g.destroyed = true;
					objects.Remove(g);
				}
			} else if (o is Component c) {
				Disable(c);
				Finish(c);
				c.gameObject.components.Remove(c);
			} else {
				o.destroyed = true;
			}
		}

		static void Subtree(GameObject go, List<GameObject> into)
		{
			into.Add(go);
			foreach (Transform child in go.transformComponent.children) Subtree(child.gameObject, into);
		}

		static void Disable(Component c)
		{
			if (c is MonoBehaviour m) StopCoroutines(m, null);
			if (!c.engineEnabled) return;
			c.engineEnabled = false;
			if (c is MonoBehaviour mb) Call(mb, "OnDisable");
			c.OnEngineDisable();
		}

		static void Finish(Component c)
		{
			if (c.destroyed) return;
			if (c is MonoBehaviour m && c.awoken) Call(m, "OnDestroy");
			c.OnEngineDestroy();
			c.destroyed = true;
		}

		/// <summary>An object put under a prefab becomes part of the asset.</summary>
		internal static void MakeAsset(GameObject go)
		{
			List<GameObject> tree = new List<GameObject>();
			Subtree(go, tree);
			foreach (GameObject g in tree) {
				foreach (Component c in g.components) Disable(c);
				g.asset = true;
				objects.Remove(g);
				foreach (Component c in g.components) if (c is MonoBehaviour m) behaviours.Remove(m);
			}
		}

		// ---------------------------------------------------------------- scenes

		internal static Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		static List<(string name, bool additive, AsyncOperation op)> loads = new List<(string, bool, AsyncOperation)>();
		static bool loading;

		internal static AsyncOperation RequestLoad(string name, bool additive, bool async)
		{
			AsyncOperation op = new AsyncOperation();
			if (!scenes.ContainsKey(name)) {
				Debug.LogError("Level '" + name + "' couldn't be loaded because it has not been added to the build settings.");
				return op;
			}
			loads.Add((name, additive, op));
			if (!inFrame && !async) ProcessLoads();
			return op;
		}

		static void ProcessLoads()
		{
			if (loading) return;
			loading = true;
			try {
				while (loads.Count > 0) {
					var load = loads[0];
					loads.RemoveAt(0);
					if (!load.additive) {
						foreach (GameObject go in objects.ToArray())
							if (!go.destroyed && go.transformComponent.parentTransform == null && !go.dontDestroyOnLoad) DestroyNow(go);
						behaviours.RemoveAll(b => b.destroyed);
						Application.loadedLevelName = load.name;
					}
					Build(scenes[load.name]);
					load.op.isDone = true;
				}
			} finally {
				loading = false;
			}
		}

		/// <summary>Runs a scene builder: Awake/OnEnable wait until it returns, then the blanks are filled and the objects wake in creation order.</summary>
		internal static void Build(Action builder)
		{
			building++;
			try {
				builder();
				if (building == 1) FillPending();
			} finally {
				building--;
			}
			if (building > 0) return;
			Component[] list = deferred.ToArray();
			deferred.Clear();
			foreach (Component c in list) c.deferred = false;
			foreach (Component c in list) Refresh(c);
		}

		internal static void Reset()
		{
			// OnDestroy may make new objects (singletons): they go too
			for (int i = 0; i < 10 && objects.Count > 0; i++)
				foreach (GameObject go in objects.ToArray())
					if (!go.destroyed && go.transformComponent.parentTransform == null) DestroyNow(go);
			objects.Clear();
			behaviours.Clear();
			pendingStart.Clear();
			pendingDestroy.Clear();
			deferred.Clear();
			pendingFill.Clear();
			coroutines.Clear();
			scenes.Clear();
			loads.Clear();
			building = 0;
			Resources.registered.Clear();
			Application.loadedLevelName = "";
			Time.Reset();
			Input.Clear();
			Physics2DWorld.Reset();
		}
	}
}
