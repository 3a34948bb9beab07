// Part of the stand-in of the Unity engine: what a saved scene would hold (blank placeholders) and Instantiate's copy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	internal static partial class Engine
	{
		internal static List<Component> pendingFill = new List<Component>();
		const int maxPlaceholderDepth = 1, maxNesting = 7;

		static Dictionary<Type, FieldInfo[]> serializedFields = new Dictionary<Type, FieldInfo[]>();

		static bool IsEngineType(Type t) { return t.Assembly == typeof(Object).Assembly; }

		/// <summary>The fields Unity would save: public, not [NonSerialized], not readonly, below the engine's base classes.</summary>
		static FieldInfo[] SerializedFields(Type type)
		{
			FieldInfo[] fields;
			if (serializedFields.TryGetValue(type, out fields)) return fields;
			List<FieldInfo> list = new List<FieldInfo>();
			// Fields of the game's own types are taken only when public, so a private field marked
			// [SerializeField], which Unity saves and copies on Instantiate, is neither blanked
			// nor copied here; on engine types every instance field is taken, private ones too.
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component)
				&& t != typeof(ScriptableObject) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (!f.IsDefined(typeof(NonSerializedAttribute), false) && (IsEngineType(t) || (f.IsPublic && !f.IsInitOnly && IsSerializable(f.FieldType))))
						list.Add(f);
			fields = list.ToArray();
			serializedFields[type] = fields;
			return fields;
		}

		static bool IsSerializableClass(Type t)
		{
			return t.IsClass && !t.IsAbstract && t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(t)
				&& !typeof(Object).IsAssignableFrom(t) && !(t.Namespace ?? "").StartsWith("System");
		}

		static bool IsSerializable(Type t)
		{
			if (t.IsArray) return t.GetArrayRank() == 1 && !t.GetElementType().IsArray && IsSerializable(t.GetElementType());
			if (IsList(t)) return IsSerializable(t.GetGenericArguments()[0]);
			return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || IsSerializableClass(t)
				|| (t.IsValueType && (IsEngineType(t) || t.IsDefined(typeof(SerializableAttribute), false)));
		}

		static bool IsList(Type t) { return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>); }

		static object New(Type t)
		{
			return t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
				? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
		}

		// ---------------------------------------------------------------- blanks

		internal static void FillPending(bool assetsOnly = false)
		{
			for (bool any = true; any; ) {
				any = false;
				foreach (Component c in pendingFill.ToArray()) {
					if (assetsOnly && !c.gameObject.asset) continue;
					pendingFill.Remove(c);
					any = true;
					if (!c.destroyed && !IsEngineType(c.GetType())) Fill(c, c, 0);
				}
			}
		}

		static void Fill(object target, Component owner, int nesting)
		{
			foreach (FieldInfo f in SerializedFields(target.GetType())) {
				if (f.GetValue(target) != null || IsEngineType(f.DeclaringType) || target == owner && owner.emptyFields != null && owner.emptyFields.Contains(f.Name)) continue;
				object blank = Blank(f.FieldType, f.Name, owner, nesting);
				if (blank != null) f.SetValue(target, blank);
			}
		}

		/// <summary>What a saved scene holds in an empty field: "", empty lists, new serializable objects, placeholder objects.</summary>
		static object Blank(Type type, string name, Component owner, int nesting)
		{
			if (type == typeof(string)) return "";
			if (type.IsArray) return Array.CreateInstance(type.GetElementType(), 0);
			if (IsList(type)) return Activator.CreateInstance(type);
			// An empty field of an engine object type gets a made-up object here (a new
			// ScriptableObject or asset, or a new child object carrying the wanted component),
			// while in a Unity scene such a field stays null until something is assigned to it.
			if (typeof(Object).IsAssignableFrom(type)) {
				if (owner.fillDepth > maxPlaceholderDepth || type.IsAbstract || type == typeof(Object) || type == typeof(Component)
					|| type == typeof(Behaviour) || type == typeof(MonoBehaviour)) return null;
				if (typeof(ScriptableObject).IsAssignableFrom(type)) {
					ScriptableObject so = ScriptableObject.CreateInstance(type);
					so.name = name;
					return so;
				}
				if (type != typeof(GameObject) && !typeof(Component).IsAssignableFrom(type)) {
					Object a = (Object)New(type);
					a.name = name;
					return a;
				}
				GameObject go = new GameObject(name, owner.gameObject.asset);
				if (owner.transform is RectTransform) go.AddComponent(typeof(RectTransform));
				go.transform.SetParent(owner.transform, false);
				if (type == typeof(GameObject)) return go;
				if (typeof(Transform).IsAssignableFrom(type)) return type == typeof(RectTransform) ? go.AddComponent(type) : go.transform;
				Component c = go.AddComponent(type);
				c.fillDepth = owner.fillDepth + 1;
				return c;
			}
			if (IsSerializableClass(type) && nesting < maxNesting) {
				object o = New(type);
				Fill(o, owner, nesting + 1);
				return o;
			}
			return null;
		}

		// ---------------------------------------------------------------- Instantiate

		internal static Object Instantiate(Object original)
		{
			FillPending(true);
			GameObject source = original as GameObject ?? (original as Component)?.gameObject;
			if (source == null) {
				Object asset = (Object)New(original.GetType());
				CopyFields(original, asset, new Dictionary<Object, Object>());
				asset.name = original.name + "(Clone)";
				return asset;
			}
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			List<(Component from, Component to)> added = new List<(Component, Component)>();
			GameObject copy = CopyTree(source, null, map, added);
			copy.name = source.name + "(Clone)";
			foreach (var pair in added) CopyFields(pair.from, pair.to, map);
			foreach (var pair in added) {
				if (building > 0) { pair.to.deferred = true; deferred.Add(pair.to); }
				else Refresh(pair.to);
			}
			return map[original];
		}

		static GameObject CopyTree(GameObject source, Transform parent, Dictionary<Object, Object> map, List<(Component, Component)> added)
		{
			GameObject go = new GameObject(source.name, false);
			map[source] = go;
			go.active = source.active;
			go.layer = source.layer;
			if (source.transformComponent is RectTransform) RectTransform.Replace(go.transformComponent);
			go.transformComponent.CopyFrom(source.transformComponent);
			map[source.transformComponent] = go.transformComponent;
			if (parent != null) {
				go.transformComponent.parentTransform = parent;
				parent.children.Add(go.transformComponent);
			}
			foreach (Component c in source.components) {
				if (c is Transform || c.destroyed) continue;
				Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
				if (c is Behaviour b) ((Behaviour)copy).enabledFlag = b.enabledFlag;
				go.Attach(copy);
				map[c] = copy;
				added.Add((c, copy));
			}
			foreach (Transform child in source.transformComponent.children)
				CopyTree(child.gameObject, go.transformComponent, map, added);
			return go;
		}

		static void CopyFields(object from, object to, Dictionary<Object, Object> map)
		{
			foreach (FieldInfo f in SerializedFields(from.GetType()))
				f.SetValue(to, CopyValue(f.GetValue(from), map, 0));
		}

		/// <summary>A field's value in the copy: references into the copied hierarchy point into the copy; lists and serializable objects are new.</summary>
		static object CopyValue(object value, Dictionary<Object, Object> map, int nesting)
		{
			if (value == null || value is string || value.GetType().IsValueType) return value;
			if (value is Object o) {
				Object mapped;
				return map.TryGetValue(o, out mapped) ? mapped : o;
			}
			if (value is Array a) {
				Array copy = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) copy.SetValue(CopyValue(a.GetValue(i), map, nesting), i);
				return copy;
			}
			Type t = value.GetType();
			if (IsList(t)) {
				IList copy = (IList)Activator.CreateInstance(t);
				foreach (object item in (IList)value) copy.Add(CopyValue(item, map, nesting));
				return copy;
			}
			if (value is IDictionary d && t.IsGenericType) {
				IDictionary copy = (IDictionary)Activator.CreateInstance(t);
				foreach (DictionaryEntry e in d) copy[e.Key] = CopyValue(e.Value, map, nesting);
				return copy;
			}
			if (IsSerializableClass(t) && nesting < maxNesting) {
				object copy = New(t);
				foreach (FieldInfo f in SerializedFields(t))
					f.SetValue(copy, CopyValue(f.GetValue(value), map, nesting + 1));
				return copy;
			}
			return value;
		}
	}
}
