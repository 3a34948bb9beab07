using UnityEngine;
using UnityEngine.UI;

namespace Play
{
	public static partial class Scenes
	{
		/// <summary>
		/// tabgacha: the draft page, a row per pack (the pack's prefab, GachaBasic or GachaSuper, from
		/// Resources) under list beside the hidden row template, and the store popups for paying.
		/// </summary>
		static void TabGacha()
		{
			GachaPrefab("GachaBasic");
			GachaPrefab("GachaSuper");

			var go = new GameObject("Canvas(tabgacha)");
			go.AddComponent<Canvas>();
			go.AddComponent<ScreenHelper>().screenTitle = "DRAFT";
			var gacha = go.AddComponent<GachaList>();
			gacha.list = Child(go, "list").transform;
			gacha.item = Child(gacha.list.gameObject, "item", false).AddComponent<GachaItem>();
			var store = StorePopups(go);
			gacha.confirmPurchase = store.confirmPurchase;
			gacha.insufficientFunds = store.insufficientFunds;
			gacha.oneButtonDialog = store.errorDialog;
			GachaTutorial(go);
		}

		/// <summary>A pack's row: name, description, category header, and the single and multi draft buttons with their price.</summary>
		static void GachaPrefab(string name)
		{
			var item = EngineHost.CreatePrefab(name).AddComponent<GachaItem>();
			item.gameObject.AddComponent<RectTransform>();
			item.layoutElement = item.gameObject.AddComponent<LayoutElement>();
			item.header = Child(item.gameObject, "header").AddComponent<RectTransform>();
			item.headerText = item.header.gameObject.AddComponent<Text>();
			item.singleGacha = Child(item.gameObject, "singleGacha").AddComponent<Button>();
			item.singleGachaValue = Child(item.singleGacha.gameObject, "price").AddComponent<Text>();
			item.multiGacha = Child(item.gameObject, "multiGacha").AddComponent<Button>();
			item.multiGachaText = Child(item.multiGacha.gameObject, "label").AddComponent<Text>();
			item.multiGachaValue = Child(item.multiGacha.gameObject, "price").AddComponent<Text>();
			EngineHost.RegisterResource(name, item.gameObject);
		}
	}
}
