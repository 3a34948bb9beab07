/*
 * Lists locker items for sale and handles buying one. Setup activates the store, saves the close
 * and purchase callbacks, removes the old buttons and creates one button for each store item whose
 * SKU starts with a fixed prefix. Choosing an item hides the store and shows either the
 * insufficient-funds popup or a purchase confirmation; backing out of either one calls Setup again
 * with the saved callbacks. Confirming sends the expansion request behind an in-progress dialog,
 * then shows an error or success dialog that leads to the close or purchase callback.
 */
using System.Collections.Generic;
using UnityEngine;

public class LockerStore : MonoBehaviour {
    public delegate void OnCloseCallback();
    public delegate void OnPurchaseCallback();

    public BtnBuyLocker     lockerBtnTemplate;
    public GameObject       storeList;
    public InsufficientFunds insufficientFunds;
    public ConfirmPurchase  confirmPurchase;
    public PopupDialog      errorDialog;

    OnCloseCallback onClose;
    OnPurchaseCallback onPurchase;

    void OnEnable() {
        ++ScreenHelper.disableBackCount;
    }

    void OnDisable() {
        --ScreenHelper.disableBackCount;
    }

    void Update() {
        if (Input.GetKeyUp(KeyCode.Escape)) {
            gameObject.SetActive(false);
            OnClose();
		}
    }

    /// <summary>
    /// The callbacks are replaced on every call, so the re-entry paths pass onClose and onPurchase
    /// back in to keep them.
    /// </summary>
    public void Setup(OnCloseCallback closeCallback = null, OnPurchaseCallback purchaseCallback = null) {
        gameObject.SetActive(true);

        onClose = closeCallback;
        onPurchase = purchaseCallback;

        //remove what may be in the store from before
        for (int i = 0; i < storeList.transform.childCount; i++) {
            GameObject buttonItem = storeList.transform.GetChild(i).gameObject;
            buttonItem.SetActive(false);
            Destroy(buttonItem);
        }
        // Destroy only takes effect at the end of the frame, so detaching empties childCount right
        // away and leaves the new buttons as the only children.
        storeList.transform.DetachChildren();


        //setup the store
        List<StoreItemDef> locker = new List<StoreItemDef>();

        foreach (StoreItemDef def in MetaGame.meta.storeItems) {
            if (!def.sku.StartsWith("se.brameren.tmh.expandgym")) {
                continue;
            }

            locker.Add(def);
        }

        // Runs backwards, so buttons appear in reverse store order, with the last matching item
        // first.
        for (int id = locker.Count - 1; id >= 0; id--) {
            BtnBuyLocker newItem = Instantiate(lockerBtnTemplate) as BtnBuyLocker;
            newItem.gameObject.transform.SetParent(storeList.transform, false);
            newItem.Setup(locker[id], OnBuyLocker);
        }
    }

    public void OnBuyLocker(StoreItemDef def) {
        gameObject.SetActive(false);

        // isCash is true for gold items, and the popups below receive its negation as their
        // currency flag.
        bool isCash = def.currency == "gold";

        if (!MetaGame.player.HasSufficientCurrency(def.cost, isCash)) {
            insufficientFunds.Show(!isCash, () => {
                Setup(onClose, onPurchase);
            }, () => {
                Setup(onClose, onPurchase);
            });
            return;
        }
        else if (def.amount == -1 || def.amount > 1) {
            confirmPurchase.Show(!isCash, def.cost, "Purchase Lockers", string.Format("Do you want to purchase\n{0}?", def.name), () => {
                OnConfirmBuyLocker(def);
            }, () => {
                Setup(onClose, onPurchase);
            });
            return;
        }
        else {
            confirmPurchase.Show(!isCash, def.cost, "Purchase Locker", string.Format("Do you want to purchase\n{0}?", def.name), () => {
                OnConfirmBuyLocker(def);
            }, () => {
                Setup(onClose, onPurchase);
            });
            return;
        }
    }

    public void OnConfirmBuyLocker(StoreItemDef def) {
        MetaGame.screens.ShowDialog("InProgress");

        // The flag reports whether the expansion succeeded, and the in-progress dialog is hidden
        // before either outcome is shown.
        MetaGame.meta.ExpandGym(def.sku, (bool ok) => {
            MetaGame.screens.HideDialog("InProgress");

            if (!ok) { // purchase failed, tell the player
                errorDialog.Show("Error", "Error making purchase.", () => {
                    errorDialog.Hide();
                    OnClose();
                });
                return;
            }

            Debug.Log(string.Format("Purchased: {0}", def.name));
            errorDialog.Show("Success!", string.Format("Purchase: {0}\nComplete!", def.name), () => {
                errorDialog.Hide();
                OnPurchase();
			});
        });
    }

    /// <summary>
    /// Only plays a sound and hides the store; unlike Escape, it does not invoke onClose.
    /// </summary>
    public void OnCloseButton() {
        UIAudio.instance.buttonPress.Play(null, null);
        gameObject.SetActive(false);
    }

    public void OnClose() {
        if (onClose != null) {
            onClose();
        }
    }

    public void OnPurchase() {
        if (onPurchase != null) {
            onPurchase();   
        }
    }
}
