using UnityEngine;

namespace Play
{
	/// <summary>
	/// The scenes the code loads by name, one builder each (Scenes/&lt;scene&gt;.cs). A builder makes only
	/// the objects the code looks up by name or type, with the components that drive them; the engine
	/// fills every other field with a blank placeholder after the builder returns.
	/// </summary>
	public static partial class Scenes
	{
		public const string first = "Splash";

		public static void Register()
		{
			EngineHost.RegisterScene(first, Splash);
			EngineHost.RegisterScene("Start", Start);
			EngineHost.RegisterScene("main2", Main2);
			EngineHost.RegisterScene("tabstartscreen", TabStartScreen);
			EngineHost.RegisterScene("tutorial", Tutorial);
			EngineHost.RegisterScene("tabsettings", SettingsTab);
			EngineHost.RegisterScene("tabcredits", CreditsTab);
			EngineHost.RegisterScene("tabfacebook", FacebookTab);
			EngineHost.RegisterScene("tabdebug", DebugTab);
			EngineHost.RegisterScene("tabvisualise", VisualiseTab);
			EngineHost.RegisterScene("tabexportart", ExportArtTab);
			DebugSettingsPrefabs();
			EngineHost.RegisterScene("tabmap", TabMap);
			EngineHost.RegisterScene("tabsquadselection", TabSquadSelection);
			EngineHost.RegisterScene("tabdlg_pickwrestler", TabPickWrestler);
			EngineHost.RegisterScene("tabinfocard", TabInfoCard);
			EngineHost.RegisterScene("infocard", InfoCardScreen);
			EngineHost.RegisterScene("tabalignmentselection", AlignmentSelectionTab);
			EngineHost.RegisterScene("tabpromotionstinger", PromotionStingerScreen);
			EngineHost.RegisterScene("tabbelts", BeltsTab);
			EngineHost.RegisterScene("tabstore_consumables", StoreConsumablesTab);
			EngineHost.RegisterScene("tabstore_buyconsumables", StoreBuyConsumablesTab);
			Prefabs();
			ArenaScene.Register();
			EngineHost.RegisterScene("tabeor", TabEor);
			EngineHost.RegisterScene("tabgacha", TabGacha);
			EngineHost.RegisterScene("tabgacha_reveal", TabGachaReveal);
			EngineHost.RegisterScene("tabdailyreward", DailyRewardTab);
			EngineHost.RegisterScene("tabwrestler_reveal", TabWrestlerReveal);
			EngineHost.RegisterScene("tabrewardinbox", TabRewardInbox);
			EngineHost.RegisterScene("tabsimulation", SimulationTab);
			SimulationScenarios();
		}

		static GameObject Child(GameObject parent, string name, bool active = true)
		{
			var go = new GameObject(name);
			go.transform.SetParent(parent.transform, false);
			go.SetActive(active);
			return go;
		}

		/// <summary>Adds a component by its type name, as a scene file names its scripts (some are internal to the game).</summary>
		static Component Add(GameObject go, string type)
		{
			return go.AddComponent(typeof(MetaGame).Assembly.GetType(type, true));
		}
	}
}
