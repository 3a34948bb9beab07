/*
 * Runs Android in-app purchases through a native handler and records each one with the server
 * through the Dataset. Purchase asks the server to open a purchase ("brameren iap begin"), which
 * returns an evid. It then starts the native purchase with payload "userAssistId:evid". When the
 * native side reports a receipt to OnPurchaseComplete, DoServer sends "brameren iap finish".
 * PlayerPrefs act as a journal that survives restarts: "iap:evids" lists evids joined by colons,
 * and each evid has its own sku and receipt keys. A receipt that arrives with no callback waiting
 * is resent later from Update. A coroutine checks "sku:counter" once per second and reloads store
 * details when it changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Brameren
{
    public class IAP : MonoBehaviour
    {
        /// <summary>
        /// Server commands go through this Dataset, and its messenger's connected flag controls
        /// when retries run.
        /// </summary>
        public Dataset userData;
        public List<SKU> allSKUs;

        /// <summary>
        /// The last "sku:counter" value seen. UpdateSKUs reloads SKU details whenever the pref
        /// differs from it.
        /// </summary>
        private int skuCounter;
        private int lastSkuIndex;

        /// <summary>
        /// Set by Init; Purchase, DoPurchase and CanPurchase call through it.
        /// </summary>
        private static AndroidJavaObject iabHandler;

        /// <summary>
        /// Not null while a native purchase is pending. DoPurchase refuses a second purchase while
        /// it is set, and OnPurchaseComplete clears it.
        /// </summary>
        private OnPurchaseCompleteCallback onPurchaseCompleteCallback;

        /// <summary>
        /// Allows only one finish request at a time. A DoServer call made while it is set returns
        /// without calling its callback.
        /// </summary>
        private bool finishInProgress;

        /// <summary>
        /// Asks Update to resend journaled receipts once the messenger is connected.
        /// </summary>
        private bool retryLastPurchase;

        private void Awake()
        {
        }

        /// <summary>
        /// Builds the colon-joined store id list and numbers the SKUs from 1 in list order. For
        /// example, "gems" with suffix "small" and "coins" with no suffix give "gems.small:coins"
        /// and indices 1 and 2. The counter is read first, so the coroutine waits for the next
        /// change before it reloads anything.
        /// </summary>
        public void Init(List<SKU> list)
        {
            this.allSKUs = list;
            this.skuCounter = PlayerPrefs.GetInt("sku:counter");
            this.lastSkuIndex = 1;

            var skus = "";
            foreach (var sku in this.allSKUs)
            {
                if (skus != "")
                {
                    skus += ":";
                }
                skus += sku.skuStore;
                sku.index = this.lastSkuIndex++;
            }

            using (var tv = new AndroidJavaClass("se.brameren.shared.Gu3Activity"))
            {
                iabHandler = tv.GetStatic<AndroidJavaObject>("currentActivity");
                iabHandler.Call(@"initIAB", skus, "YOUR_GOOGLE_PLAY_LICENSE_KEY", gameObject.name);
            }

            StartCoroutine(this.UpdateSKUs());
        }

        private IEnumerator UpdateSKUs()
        {
            // The lost-purchase check below runs only on the first reload after Init.
            var firstUpdate = true;
            while (true)
            {
                var counter = PlayerPrefs.GetInt("sku:counter");
                // Polls once per second until the counter changes.
                if (counter == this.skuCounter)
                {
                    yield return new WaitForSeconds(1);
                    continue;
                }
                this.skuCounter = counter;

                Debug.Log("IAB: fetching SKU details");
                foreach (var sku in this.allSKUs)
                {
                    sku.price = PlayerPrefs.GetString("sku:" + sku.skuStore + ":price", sku.price);
                    sku.title = PlayerPrefs.GetString("sku:" + sku.skuStore + ":title", sku.title);
                    sku.description = PlayerPrefs.GetString("sku:" + sku.skuStore + ":description", sku.description);
                    sku.priceAmount = PlayerPrefs.GetFloat("sku:" + sku.skuStore + ":priceamount", sku.priceAmount);
                    sku.currencyCode = PlayerPrefs.GetString("sku:" + sku.skuStore + ":currency", sku.currencyCode);
                    // Cuts the title at " (", so "100 Gems (Extra)" becomes "100 Gems". A title
                    // that starts with " (" is kept as it is.
                    var pos = sku.title.IndexOf(" (");
                    if (pos > 0)
                    {
                        sku.title = sku.title.Substring(0, pos);
                    }
                }

                // after android native restarts, check if we have any lost purchases that
                // need to be retried when both dataset & websockets are ready
                if (firstUpdate)
                {
                    firstUpdate = false;
                    // Any journaled evid sets the flag, even one whose receipt is empty. Update
                    // skips those with a warning.
                    var evids = PlayerPrefs.GetString("iap:evids");
                    if (!string.IsNullOrEmpty(evids))
                    {
                        this.retryLastPurchase = true;
                    }
                }
            }
        }

        /// <summary>
        /// Adds the evid to the list only once and always overwrites its sku and receipt keys. For
        /// example, with "a:b" saved, "c" gives "a:b:c", while saving "b" again only updates b's
        /// keys.
        /// </summary>
        private void SaveToPrefs(string sku, string evid, string receipt)
        {
            var evids = PlayerPrefs.GetString("iap:evids");
            var arr = evids.Split(':');
            if (Array.IndexOf(arr, evid) == -1)
            {
                PlayerPrefs.SetString("iap:evids", string.IsNullOrEmpty(evids) ? evid : evids + ":" + evid);
            }
            PlayerPrefs.SetString("iap:sku:" + evid, sku);
            PlayerPrefs.SetString("iap:receipt:" + evid, receipt);
            Debug.Log(string.Format("IAB: saved {0} with {1} to prefs; evids={2}", sku, evid, PlayerPrefs.GetString("iap:evids")));
        }

        /// <summary>
        /// Reads a receipt as a flat token list and takes the value after the "productId" and
        /// "developerPayload" keys. The evid is the second colon field of the payload, matching the
        /// "userAssistId:evid" that DoPurchase sends. For example, payload "42:abc" gives evid
        /// "abc". An empty receipt or one without these fields stores nothing.
        /// </summary>
        private void SaveToPrefs(string receipt)
        {
            if (string.IsNullOrEmpty(receipt))
            {
                return;
            }

            string sku = null, payload=null;
            var arr = Parse.Tree(receipt)[0].value as List<ParseNode>;
            for (var i=0; i < arr.Count; i++)
            {
                if (arr[i].token != ParseToken.String)
                {
                    continue;
                }
                switch ((string)arr[i].value)
                {
                    case "productId":
                        sku = (string)arr[i+1].value;
                        break;
                    case "developerPayload":
                        payload = (string)arr[i+1].value;
                        break;
                }
            }

            if (string.IsNullOrEmpty(sku) || string.IsNullOrEmpty(payload))
            {
                Debug.LogWarning("IAB: cannot extract sku or payload from receipt: " + receipt);
                return;
            }

            // extract evid from `payload`; it is delimited by a colon
            var parts = payload.Split(':');
            if (parts.Length < 2)
            {
                Debug.LogWarning("IAB: cannot extract evid from receipt: " + receipt);
                return;
            }
            var evid = parts[1];

            SaveToPrefs(sku, evid, receipt);
        }

        /// <summary>
        /// Deletes the evid's own keys even when it is missing from the list. For example, removing
        /// "a" from "a:b" leaves "b", and removing the last evid deletes "iap:evids" altogether.
        /// </summary>
        private void RemoveFromPrefs(string evid)
        {
            PlayerPrefs.DeleteKey("iap:sku:" + evid);
            PlayerPrefs.DeleteKey("iap:receipt:" + evid);
            var evids = PlayerPrefs.GetString("iap:evids");
            var arr = evids.Split(':');
            if (Array.IndexOf(arr, evid) == -1)
            {
                Debug.LogWarning("IAB: cannot remove evid " + evid);
                return;
            }

            var lst = new List<string>(arr as IEnumerable<string>);
            lst.Remove(evid);
            if (lst.Count == 0)
            {
                PlayerPrefs.DeleteKey("iap:evids");
            } else
            {
                PlayerPrefs.SetString("iap:evids", string.Join(":", lst.ToArray()));
            }

            Debug.Log(string.Format("IAB: removed {0} from prefs; evids={1}", evid, PlayerPrefs.GetString("iap:evids")));
        }

        /// <summary>
        /// Calls cb(null) at once when the native side cannot buy. Otherwise the server opens the
        /// purchase first, and the native purchase starts only after the server returns an evid.
        /// </summary>
        public void Purchase(string sku, OnPurchaseCompleteCallback cb)
        {
            if (!this.CanPurchase())
            {
                Debug.LogError("IAB: cannot do purchases just now");
                cb(null);
                return;
            }

            var skuData = this.FindSKU(sku);
            this.userData.Execute("brameren iap begin", (Json json) => {
                json.Name("sku").Value(sku);
                json.Name("index").Value(skuData.index);
                json.Name("name").Value(skuData.title);
                json.Name("price").Value(skuData.priceAmount);
                json.Name("currency").Value(skuData.currencyCode);
            }, (string err, Dictionary<string, ParseNode> recv, List<Dataset.DataChange> changes) => {
                if (err != null)
                {
                    Debug.LogError("IAB: error when opening purchase: " + err);
                    cb(null);
                    return;
                }

                // create record in prefs, so we can re-do it on the next start if
                // we do not get the purchase callback
                var evid = recv["evid"].value as string;
                // The receipt is saved as empty for now, so Update will not resend this entry
                // until OnPurchaseComplete stores a real receipt.
                this.SaveToPrefs(sku, evid, string.Empty);

                this.DoPurchase(sku, evid, (string receipt) => {
                    // A native failure reaches this callback as an empty string, and the finish
                    // request is still sent with it.
                    this.DoServer(sku, evid, receipt, cb);
                });
            });
        }

        /// <summary>
        /// Sends evid, sku and receipt to close the purchase. The journal entry is removed only
        /// when the receipt is not empty, so a purchase that failed natively keeps its entry with
        /// an empty receipt. cb gets null on a server error and the receipt otherwise.
        /// </summary>
        private void DoServer(string sku, string evid, string receipt, OnPurchaseCompleteCallback cb)
        {
            if (this.finishInProgress)
            {
                return;
            }
            this.finishInProgress = true;
            this.userData.Execute("brameren iap finish", (Json json) => {
                json.Name("evid").Value(evid);
                json.Name("sku").Value(sku);
                json.Name("receipt").EscapedValue(receipt);
            }, (string err, Dictionary<string, ParseNode> recv, List<Dataset.DataChange> changes) =>
            {
                if (err != null)
                {
                    Debug.LogError("IAB: error when closing purchase: " + err);
                }
                if (!string.IsNullOrEmpty(receipt))
                {
                    this.RemoveFromPrefs(evid);
                }
                this.finishInProgress = false;
                cb(err != null? null : receipt);
            });
        }

        /// <summary>
        /// Calls cb(string.Empty) right away for an unknown SKU or while another native purchase is
        /// pending. Otherwise it keeps cb until OnPurchaseComplete.
        /// </summary>
        private void DoPurchase(string sku, string evid, OnPurchaseCompleteCallback cb)
        {
            var skuData = this.FindSKU(sku);
            if (skuData == null)
            {
                Debug.LogError("IAB: invalid SKU " + sku);
                cb(string.Empty);
                return;
            }

            if (this.onPurchaseCompleteCallback != null)
            {
                Debug.LogError("IAB: purchase already in progress");
                cb(string.Empty);
                return;
            }
            this.onPurchaseCompleteCallback = cb;

            iabHandler.Call("purchase", skuData.skuStore, Dataset.userAssistId + ":" + evid);
        }

        /// <summary>
        /// Linear search on the base sku, not skuStore. Returns the first match, or null.
        /// </summary>
        public SKU FindSKU(string sku)
        {
            for (var i=0; i < this.allSKUs.Count; i++)
            {
                if (this.allSKUs[i].sku == sku)
                {
                    return this.allSKUs[i];
                }
            }
            return null;
        }

        /// <summary>
        /// A receipt that starts with "error:" counts as a failure. A successful receipt is
        /// journaled before any callback runs, so it survives if the server step never finishes.
        /// </summary>
        public void OnPurchaseComplete(string receipt)
        {
            Debug.Log("IAB: callback: IAB receipt is " + receipt);
            var fail = receipt.StartsWith("error:");
            if (!fail)
            {
                this.SaveToPrefs(receipt);
            }
            if (this.onPurchaseCompleteCallback != null)
            {
                // callback is present: server and android are responsive
                var cb = this.onPurchaseCompleteCallback;
                // Cleared before the call, so cb may start another purchase.
                this.onPurchaseCompleteCallback = null;
                var cbarg = fail ? string.Empty : receipt;
                cb(cbarg);
            } else
            {
                // client crashed during purchase process: cache the receipt and allow
                // to retry at the next start of the app (also we must do that retry as soon
                // as dataset connects)
                this.retryLastPurchase = !fail;
            }
        }

        /// <summary>
        /// Asks the native handler on every call.
        /// </summary>
        public bool CanPurchase()
        {
          return iabHandler.Call<bool>("canPurchase");
        }

        /// <summary>
        /// Walks the journal in order and resends only the first evid that has a receipt, because
        /// DoServer allows one finish at a time. Evids with empty receipts only get warnings. When
        /// a finish completes, the flag is set again if any evids remain. For example, with "a:b"
        /// both holding receipts, a is sent first and b on a later frame.
        /// </summary>
        void Update()
        {
            if (this.retryLastPurchase && !this.finishInProgress && this.userData.messenger.connected)
            {
                // Cleared first, so a pass that finds nothing to send does not repeat every frame.
                this.retryLastPurchase = false;
                var evids = PlayerPrefs.GetString("iap:evids");
                Debug.Log(String.Format("IAB: purchases left to retry: {0}", evids));
                if (evids == null || evids.Length == 0)
                {
                    return;
                }

                var arr = evids.Split(':');
                foreach (var evid in arr)
                {
                    var sku = PlayerPrefs.GetString("iap:sku:" + evid);
                    var receipt = PlayerPrefs.GetString("iap:receipt:" + evid);
                    if (receipt.Length > 0)
                    {
                        // only sends the last retry to prevent looping forever
                        Debug.Log(String.Format("IAB: retrying purchase {0} with evid {1}", sku, evid));
                        this.DoServer(sku, evid, receipt, (string rec) =>
                        {
                            // if this retry fails, do not try again
                            if (!string.IsNullOrEmpty(rec))
                            {
                                Debug.Log("IAB: purchase restored");
                            }
                            evids = PlayerPrefs.GetString("iap:evids");
                            this.retryLastPurchase = evids != null && evids.Length > 0;
                        });
                        break;
                    } else
                    {
                        Debug.LogWarning(String.Format("IAB: cannot retry purchase {0} with evid {1} because no receipt", sku, evid));
                    }
                }
            }
        }

        public delegate void OnPurchaseCompleteCallback(string receipt);

        /// <summary>
        /// One product. index is 0 until Init numbers it, and price, title, description, amount and
        /// currency may be replaced from PlayerPrefs by UpdateSKUs.
        /// </summary>
        public class SKU
        {
            public string sku;
            public string suffix;
            public string price;
            public string title;
            public string description;
            public float priceAmount;
            public string currencyCode;
            public int amount;
            public int index;

            public SKU(string sku, string suffix, int amount, string price, string title, string description, float priceAmount = 0f, string currencyCode = null)
            {
                this.sku = sku;
                this.suffix = suffix;
                this.amount = amount;
                this.price = price;
                this.description = description;
                this.title = title;
                this.priceAmount = priceAmount;
                this.currencyCode = currencyCode;
                this.index = 0;
            }

            public string skuStore
            {
                // For example, sku "gems" with suffix "small" gives "gems.small". A null or empty
                // suffix gives just "gems".
                get { return string.IsNullOrEmpty(this.suffix) ? this.sku : this.sku + "." + this.suffix; }
            }
        }
    }
}
