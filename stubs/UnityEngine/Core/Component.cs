// Part of the stand-in of the Unity engine: Component and Behaviour.

namespace UnityEngine
{
	public class Component : Object
	{
		internal bool awoken;          // Awake called (MonoBehaviour), or first enabled
		internal bool deferred;        // added by a scene builder: life cycle waits until the builder returns
		internal bool engineEnabled;   // enabled and on an active object: OnEnable/OnEngineEnable done
		internal int fillDepth;        // placeholder nesting, for the scene "deserialisation"
		internal System.Collections.Generic.HashSet<string> emptyFields; // left empty in the scene: not filled

		public GameObject gameObject { get; internal set; }
		public Transform transform { get { return gameObject.transform; } }

		internal override string GetName() { return gameObject.name; }
		internal override void SetName(string value) { gameObject.name = value; }

		public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
		public T[] GetComponents<T>() { return gameObject.GetComponents<T>(); }
		public T GetComponentInChildren<T>(bool includeInactive = false) { return gameObject.GetComponentInChildren<T>(includeInactive); }
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return gameObject.GetComponentsInChildren<T>(includeInactive); }
		public void SendMessage(string methodName) { gameObject.SendMessage(methodName); }

		// Hooks for the engine's own components (physics registers bodies here).
		internal virtual void OnEngineEnable() { }
		internal virtual void OnEngineDisable() { }
		internal virtual void OnEngineDestroy() { }
	}

	public class Behaviour : Component
	{
		internal bool enabledFlag = true;

		public bool enabled
		{
			get { return enabledFlag; }
			set
			{
				if (enabledFlag == value) return;
				enabledFlag = value;
				Engine.Refresh(this);
			}
		}

		public bool isActiveAndEnabled { get { return enabledFlag && gameObject.activeInHierarchy; } }
	}
}
