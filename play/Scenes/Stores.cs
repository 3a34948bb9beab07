using UnityEngine;
using UnityEngine.UI;

namespace Play
{
	public static partial class Scenes
	{
		/// <summary>
		/// A page's store popups, side by side under parent (each is shown after the store hides itself): the
		/// currency store (gold from the phone's store, cash for gold) with its button prefabs, the
		/// insufficient-funds popup that opens it, the price confirmation and a one-button popup.
		/// </summary>
		internal static CurrencyStore StorePopups(GameObject parent)
		{
			var store = Hidden<CurrencyStore>(parent, "currencyStore");
			store.goldStore = Child(store.gameObject, "goldStore");
			store.goldStoreList = Child(store.goldStore, "goldStoreList");
			store.goldBtnTemplate = EngineHost.CreatePrefab("BuyGoldButton").AddComponent<BuyGoldButton>();
			store.cashStore = Child(store.gameObject, "cashStore");
			store.cashStoreList = Child(store.cashStore, "cashStoreList");
			store.cashBtnTemplate = EngineHost.CreatePrefab("BuyCashButton").AddComponent<BuyCashButton>();
			store.confirmPurchase = Hidden<ConfirmPurchase>(parent, "confirmPurchase");
			store.insufficientFunds = Hidden<InsufficientFunds>(parent, "insufficientFunds");
			store.insufficientFunds.currencyStore = store;
			store.errorDialog = Popup(parent, "storePopup");
			return store;
		}

		/// <summary>
		/// main2's store canvas (the header's currency store; the pack offer's result popup) and the header's
		/// cash and gold that open it.
		/// </summary>
		static CurrencyStore GlobalStore(ScreenManager screens)
		{
			var canvas = Child(screens.gameObject, "GlobalStoreCanvas");
			canvas.AddComponent<Canvas>();
			var store = StorePopups(canvas);
			var header = screens.topHeader.AddComponent<PlayerProfileHeader>();
			header.money = Child(screens.topHeader, "cash").AddComponent<Text>();
			header.gold = Child(screens.topHeader, "gold").AddComponent<Text>();
			header.rank = Child(screens.topHeader, "rank").AddComponent<Text>();
			header.currencyStore = store;
			return store;
		}

		/// <summary>The map's button for the active promotion pack (shown while one is on offer) with its time left.</summary>
		static void PromotionWidget(GameObject map)
		{
			var widget = Child(map, "promotionPack").AddComponent<PromotionPackWidget>();
			widget.background = Child(widget.gameObject, "background");
			widget.timeLeft = Child(widget.background, "timeLeft").AddComponent<Text>();
		}

		/// <summary>The promotion pack offer; its purchase result shows on the global store canvas.</summary>
		static GameObject PackOffer(GameObject dialogs, CurrencyStore store)
		{
			var pack = Hidden<PackDialog>(dialogs, "PackDialog");
			pack.globalStoreCanvas = store.transform.parent.gameObject;
			pack.errorDialog = store.errorDialog;
			return pack.gameObject;
		}
	}
}
