// Part of the stand-in of the Unity engine: Input; the host presses a key for one frame.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum KeyCode { None = 0, Tab = 9, Escape = 27, Space = 32, RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306 }

	public static class Input
	{
		static HashSet<KeyCode> pressed = new HashSet<KeyCode>(), down = new HashSet<KeyCode>();

		public static bool multiTouchEnabled { get; set; } = true;

		/// <summary>A key pressed by the host goes down and up within the next frame.</summary>
		public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return down.Contains(key); }
		public static bool GetKey(KeyCode key) { return down.Contains(key); }

		internal static void Press(KeyCode key) { pressed.Add(key); }

		internal static void BeginFrame()
		{
			down = pressed;
			pressed = new HashSet<KeyCode>();
		}

		internal static void EndFrame() { down.Clear(); }
		internal static void Clear() { down.Clear(); pressed.Clear(); }
	}
}
