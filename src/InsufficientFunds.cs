/*
 * Popup telling the player they lack cash or gold and offering to open the matching store. Show
 * stores the currency choice and the optional callbacks, then activates the popup. Accepting opens
 * the store and then runs the accept callback. Cancelling or pressing Escape runs only the cancel
 * callback. While enabled, the popup raises the shared back-disable counter, and it lowers it
 * again when disabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class InsufficientFunds : MonoBehaviour {
    public Text             message;
    public CurrencyStore    currencyStore;
    public GameObject       optionalCanvas;

    bool                isCash;
    Callback            acceptCallback;
    Callback            cancelCallback;

    void OnEnable() {
        ++ScreenHelper.disableBackCount;
    }

    void OnDisable() {
        --ScreenHelper.disableBackCount;
    }

    void Update() {
        if (Input.GetKeyUp(KeyCode.Escape)) {
            gameObject.SetActive(false);
            OnCancel();
        }
    }

    public void Show(bool cash, Callback accept = null, Callback cancel = null) {
        if (optionalCanvas != null && !optionalCanvas.activeSelf) {
            optionalCanvas.SetActive(true);
        }

        // The flag chosen here picks both the word in the message and which store OnAccept opens.
        isCash          = cash;
        acceptCallback  = accept;
        cancelCallback  = cancel;

        TextDef.Apply(message,  string.Format("You do not have enough {0}. Would you like to get some more?", isCash ? "cash" : "gold"));

        gameObject.SetActive(true);
    }

    public void OnAccept() {
        gameObject.SetActive(false);

        if (isCash) {
            // The store is opened before the accept callback runs, and both store callbacks are
            // passed as null.
            currencyStore.SetUpCashStore(null, null);
        }
        else {
            currencyStore.SetUpGoldStore(null, null);
        }

        if (acceptCallback != null) {
            acceptCallback();
        }
    }

    public void OnCancel() {
        gameObject.SetActive(false);

        if (cancelCallback != null) {
            cancelCallback();
        }
    }

    public delegate void Callback();
}
