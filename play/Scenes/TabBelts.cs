using UnityEngine;

namespace Play
{
	public static partial class Scenes
	{
		/// <summary>tabbelts: the player's belts, one item (a hidden template in list) a belt, and the equip confirmation.</summary>
		static void BeltsTab()
		{
			var go = new GameObject("Canvas(tabbelts)");
			go.AddComponent<Canvas>();
			var helper = Helper(go, ScreenHelper.Action.Custom);
			var belts = go.AddComponent<BeltsOverview>();
			belts.screenHelper = helper;
			belts.list = Child(go, "list").transform;
			belts.beltTemplate = Hidden<BeltItem>(belts.list.gameObject, "belt");
			belts.beltTemplate.beltsOverview = belts;
			belts.beltTemplate.beltIcons = Sprites(3);
			belts.popup = Popup(go, "popup");
		}
	}
}
