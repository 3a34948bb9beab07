using UnityEngine;
using UnityEngine.UI;

namespace Play
{
	public static partial class Scenes
	{
		/// <summary>tabexportart: the card art export with its first and last wrestler id.</summary>
		static void ExportArtTab()
		{
			var go = new GameObject("Canvas(tabexportart)");
			go.AddComponent<Canvas>();
			go.AddComponent<ScreenHelper>();
			var export = go.AddComponent<ExportArtScreen>();
			export.idFrom = Child(go, "idFrom").AddComponent<Text>();
			export.idTo = Child(go, "idTo").AddComponent<Text>();
		}

		/// <summary>
		/// The puck prefab the infocard screen shows in visualise mode (the art export photographs it): a UI
		/// puck with its health bar and death animation. Its wrestler, health and shaker are empty
		/// references in a scene.
		/// </summary>
		static Puck VisualisePuck(GameObject screen)
		{
			var go = EngineHost.CreatePrefab("puck");
			go.AddComponent<RectTransform>();
			var puck = go.AddComponent<Puck>();
			var death = puck.wrestlerDeath = go.AddComponent<WrestlerDeath>();
			var bar = Child(go, "healthBar");
			bar.AddComponent<RectTransform>();
			puck.healthBar = bar.AddComponent<HealthBar>();
			EngineHost.LeaveEmpty(puck, "wrestler", "health", "puckShaker");
			EngineHost.LeaveEmpty(death, "wrestler");
			return puck;
		}

		/// <summary>
		/// The infocard screen's scale debugger: it compares the card's full-body wrestler with a benchmark
		/// card (its buttons show only in the editor).
		/// </summary>
		static void ScaleDebugger(GameObject screen, FullBodyWrestler wrestler)
		{
			var debugger = Child(screen, "scaleDebugger").AddComponent<InfoCardScaleDebugger>();
			debugger.wrestlerCard = wrestler;
			debugger.benchmarkCard = Child(debugger.gameObject, "benchmarkCard", false);
			debugger.selectWrestlerButton = Child(debugger.gameObject, "selectWrestlerButton").AddComponent<Button>();
		}
	}
}
