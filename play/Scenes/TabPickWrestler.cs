/*
 * Builds the roster picker's canvas: a PickWrestler component, with its screen helper and sort
 * filter beside it on one GameObject, and its card, locker and expand-gym templates, sort dialog
 * and locker store wired in as fields. The sortOrders array drives both the filter and the dialog,
 * so the filter's entries and the dialog's buttons share indices. The steps run in this order
 * because later ones read fields set by earlier ones.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Play
{
	public static partial class Scenes
	{
		/// <summary>
		/// The 13 sort orders, shared by the dialog's buttons and the filter; reordering them here
		/// changes both alike.
		/// </summary>
		static readonly PickWrestlerFilter.Filter[] sortOrders = {
			PickWrestlerFilter.Filter.Power, PickWrestlerFilter.Filter.Level, PickWrestlerFilter.Filter.Tier,
			PickWrestlerFilter.Filter.Price, PickWrestlerFilter.Filter.Health, PickWrestlerFilter.Filter.Attack,
			PickWrestlerFilter.Filter.Range, PickWrestlerFilter.Filter.Charisma, PickWrestlerFilter.Filter.Weight,
			PickWrestlerFilter.Filter.Role, PickWrestlerFilter.Filter.Alignment, PickWrestlerFilter.Filter.Fans,
			PickWrestlerFilter.Filter.KnockedOut,
		};

		/// <summary>
		/// tabdlg_pickwrestler: the roster picker. The card, locker and expand-gym tiles are prefabs the
		/// list instantiates under root; the sort dialog has a button per sort order (Sort&lt;Order&gt;)
		/// and the inverted toggle; the locker store lists its buy buttons; popups start hidden.
		/// </summary>
		static void TabPickWrestler()
		{
			var go = new GameObject("Canvas(tabdlg_pickwrestler)");
			go.AddComponent<Canvas>();
			var helper = Helper(go, ScreenHelper.Action.Custom);
			var pick = go.AddComponent<PickWrestler>();
			pick.screenHelper = helper;
			pick.filter = SortFilter(go);
			pick.root = Child(go, "root").AddComponent<RectTransform>();
			pick.popupDialog = Popup(go, "popupDialog");
			pick.currencyStore = Hidden<CurrencyStore>(go, "currencyStore");

			pick.button = EngineHost.CreatePrefab("card").AddComponent<PickWrestlerAvatarButton>();
			pick.button.gameObject.AddComponent<ScrollItem>();
			pick.button.gestureHandler = pick.button.gameObject.AddComponent<GestureHandler>();
			pick.button.alignmentIcons = Sprites(3);
			pick.lockerButton = EngineHost.CreatePrefab("locker").AddComponent<BtnLocker>();
			pick.expandGymButton = EngineHost.CreatePrefab("expandGym").AddComponent<BtnExpandGym>();

			pick.filterDialogRoot = Child(go, "filterDialogRoot", false);
			var dialog = pick.filterDialogTemplate = Hidden<PickFilterDialog>(go, "sortDialog");
			dialog.animationRoot = Child(dialog.gameObject, "animationRoot");
			dialog.animationHandler = Animated(dialog.animationRoot);
			dialog.inverted = Child(dialog.animationRoot, "inverted").AddComponent<Toggle>();
			dialog.buttons = new Button[sortOrders.Length];
			for (int i = 0; i < sortOrders.Length; i++)
			{
				// Children are named from the enum, for example SortPower or SortKnockedOut, and
				// button i stands for sortOrders[i].
				dialog.buttons[i] = Child(dialog.animationRoot, "Sort" + sortOrders[i]).AddComponent<Button>();
				Child(dialog.buttons[i].gameObject, "label").AddComponent<Text>();
			}

			var store = pick.lockerStore = Hidden<LockerStore>(go, "lockerStore");
			store.lockerBtnTemplate = EngineHost.CreatePrefab("buyLocker").AddComponent<BtnBuyLocker>();
			store.storeList = Child(store.gameObject, "storeList");
			store.confirmPurchase = Hidden<ConfirmPurchase>(go, "confirmPurchase");
			// Passes the currency store assigned near the top of this method, so the picker and
			// its locker store refer to one store; that assignment must come first.
			store.insufficientFunds = Funds(go, pick.currencyStore);
			store.errorDialog = Popup(go, "errorDialog");
			// Runs last because the tutorial reads pick.button; called before the card is
			// assigned, it would find no card.
			PickWrestlerTutorial(pick);
		}

		/// <summary>The sort orders a roster can be sorted by, named as the sort dialog shows them.</summary>
		static PickWrestlerFilter SortFilter(GameObject go)
		{
			var filter = go.AddComponent<PickWrestlerFilter>();
			// The same array instance, not a copy, so the filter's entries line up with the
			// dialog's buttons.
			filter.order = sortOrders;
			// Every order shows its enum name except KnockedOut: Power stays "Power", but
			// KnockedOut becomes "Knocked out".
			filter.names = System.Array.ConvertAll(sortOrders, f => f == PickWrestlerFilter.Filter.KnockedOut ? "Knocked out" : f.ToString());
			return filter;
		}
	}
}
