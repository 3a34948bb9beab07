using UnityEngine;

namespace Play
{
	public static partial class Scenes
	{
		/// <summary>
		/// tabstore_consumables: the boosts to give a squad wrestler, one button (a hidden template) each,
		/// the boost confirmation and the page's panels, hidden until shown.
		/// </summary>
		static void StoreConsumablesTab()
		{
			var go = new GameObject("Canvas(tabstore_consumables)");
			go.AddComponent<Canvas>();
			var helper = go.AddComponent<ScreenHelper>();
			var store = Add(go, "TabStoreConsumables");
			Wire(store, "screenHelper", helper);
			Wire(store, "list", Child(go, "list"));
			Wire(store, "consumableBtnTemplate", Add(Child(go, "boost", false), "ConsumableBtn"));
			Wire(store, "confirmationDialog", Hidden<ConfirmConsumableDialog>(go, "confirmationDialog"));
			Wire(store, "errorCantConnectDialog", Child(go, "errorCantConnectDialog", false));
			Wire(store, "errorServer", Child(go, "errorServer", false));
			Wire(store, "inProgressDialog", Child(go, "inProgressDialog", false));
			Wire(store, "haveNone", Child(go, "haveNone", false));
			StoreConsumablesTutorial(store);
		}
	}
}
