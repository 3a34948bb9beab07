using UnityEngine;

namespace Play
{
	public static partial class Scenes
	{
		/// <summary>tabstore_buyconsumables: the packs of one boost to buy (a prefab button each) and the purchase popups.</summary>
		static void StoreBuyConsumablesTab()
		{
			var go = new GameObject("Canvas(tabstore_buyconsumables)");
			go.AddComponent<Canvas>();
			go.AddComponent<ScreenHelper>();
			var store = Add(go, "TabStoreBuyConsumables");
			var pack = EngineHost.CreatePrefab("pack");
			Add(pack, "BtnBuyConsumable");
			Wire(store, "list", Child(go, "list"));
			Wire(store, "consumableBtnTemplate", pack);
			Wire(store, "confirmPurchase", Hidden<ConfirmPurchase>(go, "confirmPurchase"));
			Wire(store, "insufficientFunds", Funds(go, Hidden<CurrencyStore>(go, "currencyStore")));
			Wire(store, "errorDialog", Popup(go, "errorDialog"));
		}
	}
}
