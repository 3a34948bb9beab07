using UnityEngine;
using UnityEngine.UI;

namespace Play
{
	public static partial class Scenes
	{
		/// <summary>tabvisualise: the art check: a button (from a prefab) per in-game character, and the id/name lookup.</summary>
		static void VisualiseTab()
		{
			var go = new GameObject("Canvas(tabvisualise)");
			go.AddComponent<Canvas>();
			go.AddComponent<ScreenHelper>();
			var menu = go.AddComponent<VisualiseMenu>();
			menu.inGamePanel = Child(go, "inGamePanel").AddComponent<RectTransform>();
			menu.buttonTemplate = EngineHost.CreatePrefab("VisualiseButton");
			menu.buttonTemplate.AddComponent<Button>();
			Child(menu.buttonTemplate, "Text").AddComponent<Text>();
		}
	}
}
