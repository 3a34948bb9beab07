using System.Linq;
using UnityEngine;

namespace Play
{
	public static partial class Scenes
	{
		/// <summary>
		/// The prefabs the code loads from Resources: the screen fader, and one prefab per ability script,
		/// named after it (AbilityDef loads its ability by id; a wrestler's abilities must have one).
		/// </summary>
		static void Prefabs()
		{
			var fader = EngineHost.CreatePrefab("ScreenFader");
			fader.AddComponent<RectTransform>();
			fader.AddComponent<ScreenFader>();
			EngineHost.RegisterResource("ScreenFader", fader);

			foreach (var t in typeof(Ability).Assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(Ability)) && !t.IsAbstract))
			{
				var ability = EngineHost.CreatePrefab(t.Name);
				var countdown = ability.AddComponent(t) as CountdownAbility;
				// a countdown ability flings with its own bump attack
				if (countdown != null)
				{
					countdown.bumpAttack = ability.AddComponent<StandardBumpAttack>();
					countdown.bumpAttack.attackId = t.Name;
				}
				EngineHost.RegisterResource(t.Name, ability);
			}
			ArenaContent.Register();
		}
	}
}
