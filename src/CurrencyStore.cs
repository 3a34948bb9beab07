/*
 * Two store views on one object: the gold view lists platform store SKUs, and the cash view lists
 * store items priced in gold. Each SetUp method checks the connection, stores the close and
 * purchase callbacks, rebuilds its list from a template and shows only its own panel. A button
 * press hides the store and shows progress while the meta purchase call runs. It then reports the
 * outcome in the error dialog, whose dismissal calls OnClose on failure or OnPurchase on success.
 * While active, the object holds the shared back-disable counter.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class CurrencyStore : MonoBehaviour
{
	public delegate void OnCloseCallback( );
	public delegate void OnPurchaseCallback( );
	public GameObject goldStore;
	public BuyGoldButton goldBtnTemplate;
	public GameObject goldStoreList;
	public GameObject cashStore;
	public BuyCashButton cashBtnTemplate;
	public GameObject cashStoreList;
	public InsufficientFunds insufficientFunds;
	public ConfirmPurchase confirmPurchase;
	public PopupDialog errorDialog;
	public GameObject optionalInProgress;
	public GameObject optionalCanvas;

	private OnCloseCallback onClose;
	private OnPurchaseCallback onPurchase;

	private void OnEnable() {
		ScreenHelper.disableBackCount++;
	}

	private void OnDisable() {
		ScreenHelper.disableBackCount--;
	}

	/// <summary>
	/// Escape closes both panels and the store, then runs the close callback; unlike
	/// ConfirmPurchase, there is no tutorial check here.
	/// </summary>
	private void Update() {
		if( Input.GetKeyUp( KeyCode.Escape ) ) {
			gameObject.SetActive(false);
			goldStore.SetActive(false);
			cashStore.SetActive( false );
			OnClose();
		}
	}

	public void SetUpGoldStore(OnCloseCallback closeCallback = null, OnPurchaseCallback purchaseCallback = null)
	{
		// Without a connection the store is never opened and the close callback is not stored; the
		// callback runs at once, before the error popup is dismissed.
		if (!MetaGame.meta.messenger.connected)
		{
			errorDialog.Show("NO CONNECTION", "PLEASE MAKE SURE YOUR DEVICE IS CONNECTED TO THE INTERNET.", delegate {
				errorDialog.Hide();
			});
			if (closeCallback != null)
			{
				closeCallback();
			}
			return;
		}
		gameObject.SetActive(true);
		if (optionalCanvas != null && !optionalCanvas.activeSelf) {
			optionalCanvas.SetActive(true);
		}

		onClose = closeCallback;
		onPurchase = purchaseCallback;
		goldStore.SetActive(true);
		cashStore.SetActive(false);
		
		// Destroy is deferred to the end of the frame, so childCount stays the same during this
		// loop and every old button is reached. DetachChildren then removes them from the list at
		// once, so the new buttons are not laid out after them.
		for (int i = 0; i < goldStoreList.transform.childCount; ++i)
		{
			GameObject child = goldStoreList.transform.GetChild(i).gameObject;
			child.SetActive(false);
			DestroyObject(child);
		}
		goldStoreList.transform.DetachChildren();
		
		List<Brameren.IAP.SKU> skus = new List<Brameren.IAP.SKU>();
		foreach(Brameren.IAP.SKU sku in MetaGame.store.allSKUs)
		{
			// Only SKUs with the gold prefix and a known price are listed.
			if (!sku.sku.StartsWith("se.brameren.tmh.gold"))
			{
				continue;
			}
			if (sku.price == null)
			{
				continue;
			}
			skus.Add(sku);
		}

		// Buttons are added in reverse order with a 1-based rank; with three SKUs, the last one is
		// added first with rank 1 and the first one is added last with rank 3.
		for (int i = skus.Count-1; i >= 0; i--) {
			BuyGoldButton btn = Instantiate(goldBtnTemplate);
			btn.gameObject.transform.SetParent(goldStoreList.transform, false);
			btn.Setup(skus[i], skus.Count-i, OnBuyGold);
		}
	}

	public void SetUpCashStore(OnCloseCallback closeCallback = null, OnPurchaseCallback purchaseCallback = null)
	{
		if( !MetaGame.meta.messenger.connected) {
			errorDialog.Show( "NO CONNECTION", "PLEASE MAKE SURE YOUR DEVICE IS CONNECTED TO THE INTERNET.", delegate {
				errorDialog.Hide( );
			});
			if(closeCallback!=null) {
				closeCallback( );
			}
			return;
		}
		gameObject.SetActive(true);
		if (optionalCanvas != null && !optionalCanvas.activeSelf) {
			optionalCanvas.SetActive(true);
		}

		onClose = closeCallback;
		onPurchase = purchaseCallback;
		goldStore.SetActive(false);
		cashStore.SetActive(true);
		
		for (int i = 0; i < cashStoreList.transform.childCount; ++i)
		{
			GameObject child = cashStoreList.transform.GetChild(i).gameObject;
			child.SetActive(false);
			DestroyObject(child);
		}
		cashStoreList.transform.DetachChildren();
		
		List<StoreItemDef> skus = new List<StoreItemDef>();
		foreach(StoreItemDef sku in MetaGame.meta.storeItems)
		{
			// Cash items are filtered by prefix only; unlike the gold list, there is no price
			// check.
			if (!sku.sku.StartsWith("se.brameren.tmh.cash"))
			{
				continue;
			}
			skus.Add(sku);
		}
		
		for (int i = skus.Count-1; i >= 0; i--) {
			BuyCashButton btn = Instantiate(cashBtnTemplate);
			btn.gameObject.transform.SetParent(cashStoreList.transform, false);
			btn.Setup(skus[i], skus.Count-i, OnBuyCash);
		}
	}

	public void OnBuyGold(Brameren.IAP.SKU sku) {
		gameObject.SetActive(false);

		// When assigned, the optional in-progress object replaces the global InProgress dialog and
		// is hidden the same way in the callback.
		if (optionalInProgress != null) {
			optionalInProgress.SetActive(true);
		} else {
			MetaGame.screens.ShowDialog("InProgress");
		}

		MetaGame.meta.Buy(sku.sku, delegate (bool ok) {
			if (optionalInProgress != null) {
				optionalInProgress.SetActive(false);
			} else {
				MetaGame.screens.HideDialog("InProgress");
			}
			if (!ok) {
				errorDialog.Show("Error", "Error making purchase.", delegate {
					errorDialog.Hide();
					OnClose();
				});
			} else {
				Debug.Log (string.Format("Purchased: {0}", sku.sku));
				errorDialog.Show("SUCCESS!", string.Format("Purchase: {0}\nComplete!", sku.title), delegate {
					errorDialog.Hide();
					OnPurchase();
				});
			}
		});
	}

	public void OnBuyCash(StoreItemDef def) {
		gameObject.SetActive(false);
		// Cash items cost gold, so the balance is checked locally before any purchase call.
		if( MetaGame.player.gold < def.cost ) {
			// The first callback replaces both stored callbacks with ones that reopen the cash
			// store, dropping the originals; the second reopens the cash store with the current
			// close callback and no purchase callback.
			insufficientFunds.Show (false, delegate {
				onClose = delegate {
					SetUpCashStore(null, null);
				};
				onPurchase = delegate {
					SetUpCashStore(null, null);
				};
			}, delegate {
				SetUpCashStore(onClose);
			});
		} else {
			string info = string.Format( "Purchase {0}?", def.description);
			// The confirmation shows the gold icon and cost, and accepting runs the purchase; no
			// cancel callback is passed.
			confirmPurchase.Show(false, def.cost, "Purchase Cash", info, delegate {
				OnConfirmBuyCash(def);
			});
		}
	}

	public void OnConfirmBuyCash(StoreItemDef def)
	{
		if (optionalInProgress != null) {
			optionalInProgress.SetActive(true);
		} else {
			MetaGame.screens.ShowDialog("InProgress");
		}
		
		MetaGame.meta.BuyCash(def.sku, delegate (bool ok) {
			if (optionalInProgress != null) {
				optionalInProgress.SetActive(false);
			} else {
				MetaGame.screens.HideDialog("InProgress");
			}
			if (!ok) {
				errorDialog.Show("ERROR", "Error making purchase.", delegate {
					errorDialog.Hide();
					OnClose();
				});
			} else {
				Debug.Log (string.Format("Purchased: {0}", def.name));
				errorDialog.Show("SUCCESS!", string.Format("Purchase: {0}\nComplete!", def.name), delegate {
					errorDialog.Hide();
					OnPurchase();
				});
			}
		});
	}


	/// <summary>
	/// Stored callbacks stay set after use, so each later close or purchase runs them again until a
	/// SetUp call replaces them.
	/// </summary>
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
