using UnityEngine;
using UnityEngine.UI;

namespace Play
{
	public static partial class Scenes
	{
		/// <summary>
		/// tabsimulation: the balancing simulation's menu: three wrestler slots with level sliders, the id
		/// field, trials and continues sliders, the abilities toggle, start/end bout and scenario labels,
		/// the preset name (the text of its input field) and the simulate button.
		/// </summary>
		static void SimulationTab()
		{
			var go = new GameObject("Canvas(tabsimulation)");
			go.AddComponent<Canvas>();
			go.AddComponent<ScreenHelper>();
			var menu = go.AddComponent<SimulationMenu>();
			menu.wrestlerComponents = new SimulationMenu.WrestlerComponents[3];
			for (int i = 0; i < 3; i++)
			{
				var slot = Child(go, "wrestler" + (i + 1));
				var c = menu.wrestlerComponents[i] = new SimulationMenu.WrestlerComponents();
				c.wrestler = Child(slot, "Wrestler").AddComponent<WrestlerContainer>();
				c.levelSlider = SimSlider(slot, "levelSlider", 1, 50);
			}
			menu.numTrialsSlider = SimSlider(go, "numTrialsSlider", 1, 100);
			menu.maxContinuesSlider = SimSlider(go, "maxContinuesSlider", 0, 10);
			var preset = Child(go, "presetNameInput");
			menu.presetNameInput = preset.AddComponent<InputField>();
			menu.presetText = Child(preset, "presetText").AddComponent<Text>();
			menu.simulateButton = Child(go, "simulateButton").AddComponent<Button>();
			menu.simulateButton.onClick.AddListener(menu.OnSimulateButton);
		}

		static Slider SimSlider(GameObject parent, string name, float min, float max)
		{
			var slider = Child(parent, name).AddComponent<Slider>();
			slider.wholeNumbers = true;
			slider.maxValue = max;
			slider.minValue = min;
			return slider;
		}

		/// <summary>The scenario assets (Resources/SimulationScenarios): one of each kind, named after its class, with its defaults.</summary>
		static void SimulationScenarios()
		{
			SimulationScenario<LinearScenario>();
			SimulationScenario<UnlockNextMatchScenario>();
			SimulationScenario<FindWinnableBoutPowerScenario>();
			SimulationScenario<BoutDifficultyScenario>();
			SimulationScenario<PlayBouts>();
		}

		static void SimulationScenario<T>() where T : SimulationScenarioBase
		{
			var scenario = ScriptableObject.CreateInstance<T>();
			scenario.name = typeof(T).Name;
			EngineHost.RegisterResource("SimulationScenarios/" + scenario.name, scenario);
		}
	}
}
