/*
 * Store tab that lists the consumable store items whose key equals the static skuKey and sells
 * them for gold or cash. The buttons are rebuilt each time the tab is enabled. A tap runs
 * SelectedPurchase, which checks funds and stores the item in selectedItem before opening a
 * confirmation. Its callback, ConfirmPurchase, sends the purchase and reports the result in a
 * popup.
 */
using UnityEngine;
using System.Collections;

using WrestlerDie;

class TabStoreBuyConsumables : MonoBehaviour
{
    /// <summary>
    /// Key of the consumable to list. It must be set before the tab is enabled, since only store
    /// items with this key get buttons.
    /// </summary>
    public static string skuKey = string.Empty;

    public GameObject list;
    public GameObject consumableBtnTemplate;
    public ConfirmPurchase confirmPurchase;
    public InsufficientFunds insufficientFunds;
    public PopupDialog errorDialog;
    public Sprite gold;
    public Sprite cash;

    /// <summary>
    /// True while a purchase is pending; Back does nothing until the reply arrives.
    /// </summary>
    private bool makingPurchase = false;

    private StoreItemDef selectedItem;

    void Start()
    {
        MetaGame.Create();
    }

    void OnEnable()
    {
        StartCoroutine(CreateButtons());
    }

    /// <summary>
    /// Contains no yield before yield break, so the whole body runs within the StartCoroutine call.
    /// </summary>
    private IEnumerator CreateButtons()
    {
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

        var defs = new System.Collections.Generic.List<StoreItemDef>();

        foreach (var it in MetaGame.meta.storeItems)
        {
            // Keeps only items whose SKU has the consumable prefix and whose key equals skuKey;
            // List.Contains skips repeated entries.
            if (!it.sku.StartsWith("se.brameren.tmh.consumable"))
                continue;

            if (it.key != skuKey)
                continue;

            if (!defs.Contains(it))
                defs.Add(it);
        }

        foreach (StoreItemDef def in defs)
        {
            GameObject btn = GameObject.Instantiate(consumableBtnTemplate);
            btn.transform.SetParent(list.transform, false);
            btn.GetComponent<BtnBuyConsumable>().Setup(def, SelectedPurchase);
        }

        yield break;
    }

    public void SelectedPurchase(StoreItemDef def)
    {
        // isGold is true for "cash" items. The dialogs receive that flag, while
        // HasSufficientCurrency receives its negation.
        bool isGold = def.currency == "cash";
        if (MetaGame.player.HasSufficientCurrency(def.cost, !isGold)) {
            selectedItem = def;
            // A paid item shows its amount and name in the prompt; a free item, with cost 0, shows
            // an amount of 1.
            if (def.cost > 0) {
                confirmPurchase.Show(isGold, def.cost, "PURCHASE BOOSTS", string.Format("Do you want to purchase\n<color=#0000FF>{0} {1}?</color>", def.amount, def.name), ConfirmPurchase);
            }
            else {
                //free
                confirmPurchase.Show(isGold, def.cost, "PURCHASE BOOSTS", string.Format("Do you want to purchase\n<color=#0000FF>1 {0}</color>?", def.name, def.amount), ConfirmPurchase);
            }
        }
        else {
            insufficientFunds.Show(def.currency == "cash");
        }
    }

    public void ConfirmPurchase()
    {
        makingPurchase = true;
        MetaGame.screens.ShowDialog("InProgress");

        // The callback hides the progress dialog and clears makingPurchase. It then shows a popup
        // for both outcomes, but plays the purchase sound only on success.
        MetaGame.meta.BuyConsumable(selectedItem.sku, (bool ok) =>
        {
            MetaGame.screens.HideDialog("InProgress");
            makingPurchase = false;

            if (!ok) {
                errorDialog.Show("Error", "Error making purchase.", () =>
                {
                    errorDialog.Hide();
                });

                return;
            }

            UIAudio.instance.boostPurchased.Play();

            Debug.Log(string.Format("Purchased: {0}", selectedItem.name));
            errorDialog.Show("Success!", string.Format("Purchase: {0}\nComplete!", selectedItem.name), () =>
            {
                errorDialog.Hide();
            });
        });
    }

    public void Back()
    {
        if (makingPurchase) {
            return;
        }

        ScreenManager.instance.LoadPreviousTab();
    }
}
