using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Play
{
	/// <summary>
	/// The typed commands: what a player's taps, drags and back key would do, and what the screen shows.
	/// Words are split at spaces; "double quotes" keep a name with spaces in one word.
	/// </summary>
	public class Commands
	{
		static readonly CultureInfo inv = CultureInfo.InvariantCulture;

		/// <summary>Runs one line; false on quit.</summary>
		public bool Execute(string line)
		{
			var w = Split(line);
			if (w.Count == 0 || w[0].StartsWith("#"))
				return true;
			Console.WriteLine("> " + line.Trim());
			try
			{
				switch (w[0])
				{
					case "wait": Game.Run(float.Parse(w[1], inv)); break;
					case "frames": Game.Frames(int.Parse(w[1], inv)); break;
					case "call": Call(w[1], w[2], w[3], w.Skip(4).ToList()); break;
					case "click": Click(w[1]); break;
					case "key":
						if (w[1] != "escape" && w[1] != "tab" && w[1] != "ctrl+space")
							throw new ArgumentException("only key escape, tab or ctrl+space");
						if (w[1] == "ctrl+space")
							EngineHost.PressKey(KeyCode.LeftControl);
						EngineHost.PressKey(w[1] == "tab" ? KeyCode.Tab : w[1] == "escape" ? KeyCode.Escape : KeyCode.Space);
						Game.Frames(1);
						break;
					// a switch of the debug settings (DebugSettings.instance), as its settings.gd holds it: debug recordAllMoves true
					case "debug": typeof(DebugSettings).GetField(w[1]).SetValue(DebugSettings.instance, Convert(w[2], typeof(DebugSettings).GetField(w[1]).FieldType)); break;
					case "drag": PointerInput.Drag(new Vector2(F(w[1]), F(w[2])), new Vector2(F(w[3]), F(w[4]))); break;
					case "show": Show(); break;
					case "server": Server(w[1], w.Skip(2).ToList()); break;
					case "quit": return false;
					default: Console.WriteLine("unknown command: " + w[0]); break;
				}
			}
			catch (TargetInvocationException e)
			{
				Console.WriteLine("Exception: " + e.InnerException);
			}
			catch (Exception e)
			{
				Console.WriteLine("error: " + e.Message);
			}
			return true;
		}

		static float F(string s)
		{
			return float.Parse(s, inv);
		}

		static List<string> Split(string line)
		{
			var words = new List<string>();
			var word = new StringBuilder();
			bool quoted = false, any = false;
			foreach (char c in line + " ")
			{
				if (c == '"')
				{
					quoted = !quoted;
					any = true;
				}
				else if (char.IsWhiteSpace(c) && !quoted)
				{
					if (any)
						words.Add(word.ToString());
					word.Clear();
					any = false;
				}
				else
				{
					word.Append(c);
					any = true;
				}
			}
			return words;
		}

		/// <summary>
		/// A command to the game server as the debug menu sends them (server "debug add wrestler" id=4):
		/// ARGS are NAME=VALUE, a VALUE that is not a JSON number, array or object goes as a string.
		/// </summary>
		static void Server(string command, List<string> args)
		{
			MetaGame.meta.userData.Execute(command, json =>
			{
				foreach (string arg in args)
				{
					string name = arg.Substring(0, arg.IndexOf('=')), value = arg.Substring(name.Length + 1);
					if (value.Length > 0 && ("[{-".Contains(value[0]) || char.IsDigit(value[0])))
						json.Name(name).Verbatim(value);
					else
						json.Name(name).Value(value);
				}
			}, (err, result, changes) => Console.WriteLine(command + ": " + (err ?? "ok")));
		}

		/// <summary>A tap on OBJECT's Button, if it is shown: everything the scene wired to its onClick runs.</summary>
		static void Click(string obj)
		{
			var go = Find(obj);
			var button = go != null ? go.GetComponent<Button>() : null;
			if (button == null)
				throw new ArgumentException("no button " + obj);
			if (!go.activeInHierarchy)
			{
				Console.WriteLine(obj + " is hidden: the tap does nothing");
				return;
			}
			if (!button.interactable)
			{
				Console.WriteLine(obj + " is not interactable: the tap does nothing");
				return;
			}
			try
			{
				button.onClick.Invoke();
			}
			catch (Exception e)
			{
				Console.WriteLine("Exception: " + e);
			}
		}

		/// <summary>The handler a button wired to OBJECT's COMPONENT.METHOD would call, private ones too.</summary>
		static void Call(string obj, string component, string method, List<string> args)
		{
			var go = Find(obj);
			if (go == null)
				throw new ArgumentException("no object " + obj);
			var c = go.GetComponents<Component>().FirstOrDefault(x => x.GetType().Name == component || x.GetType().FullName == component);
			if (c == null)
				throw new ArgumentException(obj + " has no " + component);
			MethodInfo m = null;
			for (var t = c.GetType(); t != null && m == null; t = t.BaseType)
				m = t.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.FirstOrDefault(x => x.Name == method && x.GetParameters().Length >= args.Count && x.GetParameters().Skip(args.Count).All(p => p.IsOptional));
			if (m == null)
				throw new ArgumentException(component + " has no " + method + " taking " + args.Count + " arguments");
			var ps = m.GetParameters();
			var values = ps.Select((p, i) => i < args.Count ? Convert(args[i], p.ParameterType) : p.DefaultValue).ToArray();
			object result = m.Invoke(m.IsStatic ? null : c, values);
			if (m.ReturnType != typeof(void))
				Console.WriteLine("= " + result);
		}

		static object Convert(string s, Type t)
		{
			if (s == "null" && !t.IsValueType)
				return null;
			if (t == typeof(string))
				return s;
			if (t.IsEnum)
				return Enum.Parse(t, s, true);
			if (t == typeof(GameObject))
				return Find(s);
			if (typeof(Component).IsAssignableFrom(t))
				return Find(s).GetComponents<Component>().First(t.IsInstanceOfType);
			// what the squad selection would hand on: a bout as MATCH/BOUT (1-based, as the debug menu
			// takes them), the player's selected squad
			if (t == typeof(BoutDef))
				return BoutDef.Find(int.Parse(s.Split('/')[0]) - 1, int.Parse(s.Split('/')[1]) - 1);
			if (t == typeof(TagTeamCard) && s == "selected")
				return MetaGame.player.selectedTagTeam;
			// a point in the ring as X,Y
			if (t == typeof(Vector2) || t == typeof(Vector3))
			{
				var point = new Vector2(F(s.Split(',')[0]), F(s.Split(',')[1]));
				return t == typeof(Vector2) ? (object)point : (Vector3)point;
			}
			// a consumable by its id (data/consumables.csv), as a boost button hands it on
			if (t == typeof(ConsumableDef))
				return MetaGame.meta.consumables[s];
			return System.Convert.ChangeType(s, t, inv);
		}

		/// <summary>
		/// A GameObject by name or path ("Screen Manager/Dialogs/Maintenance"): an active one as
		/// GameObject.Find sees it, else the first by that name or path under an active root, searched
		/// depth first through inactive children too.
		/// </summary>
		public static GameObject Find(string name)
		{
			var go = GameObject.Find(name);
			if (go != null)
				return go;
			var path = name.Trim('/').Split('/');
			foreach (var root in Roots())
			{
				var t = path.Length > 1 ? (root.name == path[0] ? Path(root, path, 1) : null) : Deep(root, name);
				if (t != null)
					return t.gameObject;
			}
			return null;
		}

		static Transform Path(Transform t, string[] path, int i)
		{
			for (; t != null && i < path.Length; i++)
				t = Children(t).FirstOrDefault(c => c.name == path[i]);
			return t;
		}

		static Transform Deep(Transform t, string name)
		{
			if (t.name == name)
				return t;
			return Children(t).Select(c => Deep(c, name)).FirstOrDefault(c => c != null);
		}

		static IEnumerable<Transform> Children(Transform t)
		{
			for (int i = 0; i < t.childCount; i++)
				yield return t.GetChild(i);
		}

		static IEnumerable<Transform> Roots()
		{
			return UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.parent == null);
		}

		/// <summary>
		/// The active scene tree: an object a line with the text of its Text when it has an active one;
		/// children without either, children or text, are listed in [brackets] after their parent.
		/// </summary>
		public static void Show()
		{
			foreach (var root in Roots())
				Show(root, 0);
		}

		static void Show(Transform t, int depth)
		{
			var shown = Children(t).Where(c => c.gameObject.activeInHierarchy).ToList();
			var leaves = shown.Where(c => Text(c) == null && !Children(c).Any(x => x.gameObject.activeInHierarchy)).ToList();
			string text = Text(t);
			Console.WriteLine(new string(' ', 2 * depth) + t.name + (text != null ? " \"" + text.Replace("\n", "\\n") + "\"" : "")
				+ (leaves.Count > 0 ? " [" + string.Join(", ", leaves.Select(c => c.name)) + "]" : ""));
			foreach (var c in shown.Except(leaves))
				Show(c, depth + 1);
		}

		static string Text(Transform t)
		{
			var text = t.GetComponent<Text>();
			return text != null && text.enabled ? text.text : null;
		}
	}
}
