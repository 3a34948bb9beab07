using UnityEngine;

namespace Play
{
	public static partial class Scenes
	{
		/// <summary>The first scene: the splash that loads Start.</summary>
		static void Splash()
		{
			new GameObject("SplashScreen").AddComponent<SplashScreen>().nextScene = "Start";
		}
	}
}
