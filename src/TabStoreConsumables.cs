/*
 * Boost selection tab that lists the consumables offered in the store or held in the player's
 * inventory, sorted by English name, and assigns one to the static wrestler. Buttons are built
 * when the tab is loaded. A tap runs AssignBoost, which checks the inventory and then confirms
 * through a dialog or, for the tutorial boost, assigns at once through ConfirmAssignment. After
 * the server consumes the boost, the wrestler gets it, the squad is saved, the static
 * consumableSelected callback is told, and the previous tab is loaded. Until a tutorial gate is
 * cleared, one unit of the tutorial boost is left out of the count shown.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;


using WrestlerDie;

class TabStoreConsumables : MonoBehaviour
{
    public GameObject           list;
    public ConsumableBtn        consumableBtnTemplate;
    public ConfirmConsumableDialog confirmationDialog;
    public ScreenHelper         screenHelper;
    public GameObject           errorCantConnectDialog;
    public GameObject           errorServer;
    public GameObject           inProgressDialog;
    public GameObject           haveNone;
    public TutorialHelper selectBoostTutorial;

    public UnityEngine.UI.ScrollRect scrollRect;

    /// <summary>
    /// Static callback given the wrestler and boost after a successful assignment; when it is null,
    /// nothing is notified.
    /// </summary>
    public static ConsumableSelectedCallback consumableSelected;
    public delegate void ConsumableSelectedCallback(WrestlerCard w, ConsumableDef cDef);

    /// <summary>
    /// SKU of the tutorial boost, compared with ConsumableDef.skuName.
    /// </summary>
    public string tutorialSku = "se.brameren.tmh.consumable.health1";

    /// <summary>
    /// Gate that must be cleared before the tutorial boost is counted and shown like any other.
    /// </summary>
    public TutorialGate hideConsumableUntilTutorialGate = TutorialGate.None;

    private bool assigningBoost = false;

    /// <summary>
    /// Wrestler that receives the boost. AssignBoost does nothing while this is null.
    /// </summary>
    static public WrestlerCard wrestler = null;

    private ConsumableDef selectedBoost;

    void Start()
    {
        MetaGame.Create();
    }

    void OnEnable()
    {
        // Closes every dialog so none is still open from an earlier visit.
        confirmationDialog.Hide();
        errorCantConnectDialog.SetActive(false);
        errorServer.SetActive(false);
        inProgressDialog.SetActive(false);
    }

    void OnTabLoaded()
    {
        // The buttons are built when the tab loads, not when it is enabled.
        StartCoroutine(CreateButtons());
        MetaGame.tutorial.OnTutorialEvent(TutorialEvent.BOOSTSELECTION_LOADED);
    }

    private IEnumerator CreateButtons()
    {
        selectBoostTutorial.gameObject.SetActive(false);
        for (int i = 0; i < list.transform.childCount; ++i)
        {
            GameObject child = list.transform.GetChild(i).gameObject;
            child.SetActive(false);
            GameObject.DestroyObject(child);
        }

        // appears to remove objects from hierarchy, not really, they will be DestroyObject'ed,
        // the above code is just to make the code more predictable, i.e.:
        //      list.transform.GetChild(0) will get the first babys of list, after we otherwise we started at
        //      index number 1...
        list.transform.DetachChildren();

        // Keyed by English name, so the buttons come out in name order and defs sharing a name
        // appear once.
        SortedList<string, ConsumableDef> defs = new SortedList<string, ConsumableDef>();

        foreach (var it in MetaGame.meta.storeItems)
        {
            if (!it.sku.StartsWith("se.brameren.tmh.consumable"))
                continue;

            ConsumableDef cDef = MetaGame.meta.consumables[it.key];
            if (!defs.Keys.Contains(cDef.nameEN))
                defs.Add(cDef.nameEN, cDef);
        }

        // Adds held consumables that the store does not offer. IDs missing from meta are logged
        // and skipped, and counts of zero or less are ignored.
        foreach (var kvPair in MetaGame.player.consumablesInventory)
        {
            ConsumableDef cDef = null;
			if (!MetaGame.meta.consumables.TryGetValue(kvPair.Key, out cDef)) {
                Debug.LogWarningf("found invalid consumable '{0}'' in player's inventory", kvPair.Key);
                continue;
            }

            if (kvPair.Value <= 0)
                continue;

            if (defs.Keys.Contains(cDef.nameEN))
                continue;

            defs.Add(cDef.nameEN, cDef);
        }

        foreach (var def in defs)
        {
            // Until the gate is cleared, one unit of the tutorial boost is held back from the
            // count, e.g. holding 3 shows 2.
            bool hasTutorialBoost = !MetaGame.tutorial.IsGateCleared(hideConsumableUntilTutorialGate);
            int haveAmount = 0;
            MetaGame.player.consumablesInventory.TryGetValue(def.Value.id, out haveAmount);

            // adjust haveAmount while the tutorial gate is not cleared
            if (hasTutorialBoost && haveAmount > 0 && def.Value.skuName == tutorialSku)
                --haveAmount;

            // Marked as the tutorial boost only when the boostselection flag is set, the SKU
            // matches and the gate is not cleared; in that case the list scrolls to the top.
            bool isTutorialBoost = (TutorialScreen.instance.IsFlagSet("boostselection") && def.Value.skuName == tutorialSku && !MetaGame.tutorial.IsGateCleared(hideConsumableUntilTutorialGate));

            var btn = Instantiate(consumableBtnTemplate);
            btn.gameObject.SetActive(false);
            btn.transform.SetParent(list.transform, false);
            btn.Setup(def.Value, haveAmount, MetaGame.meta.CanSellConsumable(def.Value), isTutorialBoost, AssignBoost);
            btn.gameObject.SetActive(true);

            if (def.Value.skuName == tutorialSku) {
                // The tutorial helper points at this button's use button whenever the SKU matches,
                // even when it is not marked as the tutorial boost.
                selectBoostTutorial.tapButton = btn.useButton;

                if (isTutorialBoost)
                    scrollRect.verticalNormalizedPosition = 1f;
            }
        }
        // The tutorial helper stays visible until the gate is cleared.
        selectBoostTutorial.gameObject.SetActive(!MetaGame.tutorial.IsGateCleared(hideConsumableUntilTutorialGate));

        yield break;
    }

    /// <summary>
    /// Shows haveNone when the player holds none of this boost. Otherwise it stores the boost in
    /// selectedBoost for ConfirmAssignment.
    /// </summary>
    public void AssignBoost(ConsumableDef def, bool isTutorial)
    {
        if (wrestler != null) {
            int haveAmount = 0;
            MetaGame.player.consumablesInventory.TryGetValue(def.id, out haveAmount);
            if (haveAmount <= 0) {
                haveNone.gameObject.SetActive(true);
                 // no boosts
            }
            else {
                selectedBoost = def;

                // Tutorial taps skip the confirmation dialog.
                if (isTutorial) {
                    ConfirmAssignment();
                }
                else {
                    confirmationDialog.SetupConfirmation(def, wrestler, ConfirmAssignment, null);
                    confirmationDialog.Show();
                }
            }
        }
    }

    /// <summary>
    /// Sends the consume request. On failure it shows the server error dialog and stays on the tab.
    /// </summary>
    public void ConfirmAssignment()
    {
        assigningBoost = true;
        inProgressDialog.SetActive(true);
        MetaGame.meta.Consume(selectedBoost.id, delegate(bool ok)
        {
            assigningBoost = false;
            inProgressDialog.SetActive(false);

            if (!ok) {
                errorServer.SetActive(true); // disconnected
                return;
            }
            Debug.Log("successful assignment");

            // The wrestler is changed only after the server accepts the consume, and the squad is
            // saved right after.
            wrestler.consumable = selectedBoost;
            MetaGame.player.SaveSquad();

            OnConsumableSelected(wrestler, selectedBoost);

            ScreenManager.instance.LoadPreviousTab();
        });
    }

    private void OnConsumableSelected(WrestlerCard w, ConsumableDef cDef)
    {
        if (consumableSelected != null) {
            consumableSelected(w, cDef);
        }
    }

    public void Back()
    {
        // Back first closes an open confirmation dialog. After that, navigation is blocked while
        // an assignment is pending.
        if (confirmationDialog.gameObject.activeSelf) {
            confirmationDialog.Hide();
            return;
        }

        if (assigningBoost) {
            return;
        }
        ScreenManager.instance.LoadPreviousTab();
    }

    public void OnApplicationFocus(bool focus)
    {
    }
}
