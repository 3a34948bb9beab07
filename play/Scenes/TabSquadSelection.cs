/*
 * Builds the squad selection canvas: a SquadSelection component whose start button and three slots
 * sit under an animated root, one shared currency store, four page-level popups and, last, its
 * tutorial helpers. Each slot links back to the page and gets its own recover controls and
 * purchase dialogs.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Play
{
	public static partial class Scenes
	{
		/// <summary>
		/// tabsquadselection: the squad page (opened and closed by its clips), its three slots, each with
		/// its boost button and its recover popups, and the page's four dialogs; popups start hidden.
		/// </summary>
		static void TabSquadSelection()
		{
			var go = new GameObject("Canvas(tabsquadselection)");
			go.AddComponent<Canvas>();
			var helper = Helper(go, ScreenHelper.Action.Custom);
			var squad = go.AddComponent<SquadSelection>();
			squad.screenHelper = helper;
			squad.animationRoot = Child(go, "animationRoot");
			squad.animationHandler = Animated(squad.animationRoot);
			// Taken from the handler that Animated returns, so it must follow the handler's
			// assignment.
			squad.animator = squad.animationHandler.animator;
			squad.start = Child(squad.animationRoot, "start").AddComponent<Button>();
			squad.currencyStore = Hidden<CurrencyStore>(go, "currencyStore");

			squad.slots = new SquadSlot[3];
			for (int i = 0; i < 3; i++)
			{
				// Slots slot1 to slot3 are children of the animation root, beside the start
				// button.
				var slot = squad.slots[i] = Child(squad.animationRoot, "slot" + (i + 1)).AddComponent<SquadSlot>();
				slot.squadSelection = squad;
				slot.alignmentIcons = Sprites(3);
				slot.recoverButton = Child(slot.gameObject, "recoverButton");
				slot.recoverCost = Label(slot.recoverButton, "recoverCost");
				slot.recoverCurrency = Child(slot.recoverButton, "recoverCurrency").AddComponent<Image>();
				slot.freeIcon = Child(slot.recoverButton, "free").AddComponent<Image>();
				slot.confirmPurchase = Hidden<ConfirmPurchase>(slot.gameObject, "confirmPurchase");
				slot.error = Popup(slot.gameObject, "error");
				// Every slot's funds dialog points at the one currency store of the page.
				slot.insufficientFunds = Funds(slot.gameObject, squad.currencyStore);
			}

			squad.dialogTooManyWrestlers = Popup(go, "dialogTooManyWrestlers");
			squad.dialogSingleButton = Popup(go, "dialogSingleButton");
			squad.dialogPowerRequirementWarning = Popup(go, "dialogPowerRequirementWarning");
			squad.dialogDoubleButtons = Popup(go, "dialogDoubleButtons");
			// Last, since the tutorial's START steps tap squad.start and need it assigned.
			SquadTutorial(squad);
		}
	}
}
