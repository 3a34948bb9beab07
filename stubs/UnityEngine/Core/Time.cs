// Part of the stand-in of the Unity engine: Time, the frame loop's own clock.
namespace UnityEngine
{
	public static class Time
	{
		internal static float timeValue, deltaTimeValue, unscaledTimeValue;

		/// <summary>Inside FixedUpdate: the fixed clock and step, as in Unity.</summary>
		public static float time { get { return Engine.inFixed ? fixedTime : timeValue; } }
		public static float deltaTime { get { return Engine.inFixed ? fixedDeltaTime : deltaTimeValue; } }
		public static float unscaledTime { get { return unscaledTimeValue; } }
		public static float realtimeSinceStartup { get { return unscaledTimeValue; } }
		public static float fixedTime { get; internal set; }
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float timeScale { get; set; } = 1f;
		internal static int frameCount;

		internal static void Reset()
		{
			timeValue = deltaTimeValue = unscaledTimeValue = fixedTime = 0;
			fixedDeltaTime = 0.02f;
			timeScale = 1f;
			frameCount = 0;
		}
	}
}
