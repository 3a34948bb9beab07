using UnityEngine;
using UnityEngine.UI;

namespace Play
{
	public static partial class Scenes
	{
		/// <summary>
		/// tabdailyreward (the map's sponsor button opens tab "dailyreward": the scene is the class's name in lower
		/// case, as TabFacebook's tab "facebook" is tabfacebook): the board of 42 gifts (each a "gift" prefab under
		/// list), the gifts left by kind and the board's wrestler, the free gifts left or the time to the next,
		/// the price of another gift and of a new board, and the store popups for paying.
		/// </summary>
		static void DailyRewardTab()
		{
			var go = new GameObject("Canvas(tabdailyreward)");
			go.AddComponent<Canvas>();
			var tab = Add(go, "TabDailyReward");
			var helper = Helper(go, ScreenHelper.Action.Back);
			helper.screenTitle = "SPONSOR GIFTS";
			Wire(tab, "screenHelper", helper);

			Wire(tab, "freeLeft", Child(go, "freeLeft").AddComponent<Text>());
			var next = Child(go, "nextFreeContainer");
			Wire(tab, "nextFreeContainer", next);
			Wire(tab, "nextFree", Child(next, "nextFree").AddComponent<Text>());
			var paid = Child(go, "paidTicket");
			Wire(tab, "paidTickets", paid);
			Wire(tab, "paidTicketCurrency", paid.AddComponent<Image>());
			Wire(tab, "paidTicketCost", Child(paid, "cost").AddComponent<Text>());

			var left = Child(go, "giftsLeft");
			Wire(tab, "cashAmount", Child(left, "cash").AddComponent<Text>());
			Wire(tab, "goldAmount", Child(left, "gold").AddComponent<Text>());
			Wire(tab, "consumableAmount", Child(left, "boosts").AddComponent<Text>());
			Wire(tab, "wrestlerContainer", GiftWrestler(Child(left, "wrestler")));

			Wire(tab, "list", Child(go, "list"));
			Wire(tab, "dailyRewardTemplate", Gift());

			var reset = Child(go, "reset").AddComponent<Button>();
			Wire(tab, "resetButton", reset);
			Wire(tab, "resetCurrency", reset.gameObject.AddComponent<Image>());
			var text = Child(reset.gameObject, "text").AddComponent<Text>();
			text.text = "NEW BOARD";
			Wire(tab, "resetText", text);
			Wire(tab, "resetCost", Child(reset.gameObject, "cost").AddComponent<Text>());

			Wire(tab, "blockingOverlay", Child(go, "blockingOverlay", false));
			var store = StorePopups(go);
			Wire(tab, "confirmPurchase", store.confirmPurchase);
			Wire(tab, "insufficientFunds", store.insufficientFunds);
			Wire(tab, "errorDialog", store.errorDialog);
			DailyRewardTutorial(go);
		}

		/// <summary>A gift on the board: its button while closed, else what it held (each with its reveal effect) and the amount.</summary>
		static GameObject Gift()
		{
			var go = EngineHost.CreatePrefab("gift");
			var gift = Add(go, "DailyReward");
			var button = Child(go, "button");
			Wire(gift, "button", button);
			Wire(gift, "buttonImage", button.AddComponent<Image>());
			Wire(gift, "alreadyOpened", Child(go, "alreadyOpened", false));
			Wire(gift, "cashRevealEffect", Child(GiftReward(gift, "cash"), "revealEffect", false));
			Wire(gift, "goldRevealEffect", Child(GiftReward(gift, "gold"), "revealEffect", false));
			var boost = GiftReward(gift, "consumable");
			Wire(gift, "consumableIcon", boost.AddComponent<Image>());
			Wire(gift, "consumableRevealEffect", Child(boost, "revealEffect", false));
			var wrestler = GiftReward(gift, "wrestler");
			Wire(gift, "wrestlerContainer", GiftWrestler(wrestler));
			Wire(gift, "wrestlerRevealEffect", Child(wrestler, "revealEffect", false));
			Wire(gift, "amountText", Child(go, "amount", false).AddComponent<Text>());
			return go;
		}

		/// <summary>What a gift held (kind cash, gold, consumable or wrestler), hidden until revealed.</summary>
		static GameObject GiftReward(Component gift, string kind)
		{
			var reward = Child(gift.gameObject, kind, false);
			Wire(gift, kind + "Reward", reward);
			return reward;
		}

		/// <summary>A wrestler's puck; its knock-out countdown hidden.</summary>
		static WrestlerContainer GiftWrestler(GameObject go)
		{
			var wrestler = go.AddComponent<WrestlerContainer>();
			wrestler.knockedOutContainer = Child(go, "knockedOut", false).AddComponent<RectTransform>();
			wrestler.knockedOutTimer = Child(wrestler.knockedOutContainer.gameObject, "timer").AddComponent<Text>();
			return wrestler;
		}

		/// <summary>A field of a component whose class the game keeps internal, set by name as its scene sets it.</summary>
		static void Wire(Component component, string field, object value)
		{
			component.GetType().GetField(field).SetValue(component, value);
		}
	}
}
