using UnityEngine;

namespace Play
{
	public static partial class Scenes
	{
		/// <summary>tabalignmentselection: a Neutral wrestler's promotion, face or heel, each with its new ability.</summary>
		static void AlignmentSelectionTab()
		{
			var go = new GameObject("Canvas(tabalignmentselection)");
			go.AddComponent<Canvas>();
			go.AddComponent<ScreenHelper>();
			go.AddComponent<AlignmentSelection>();
		}
	}
}
