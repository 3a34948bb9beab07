/*
 * Popup that offers one promotion pack, named by the static promotionPack, and buys it through the
 * store. On enable it counts the showing, looks up the pack's SKU, fills in the price, starts
 * loading the promotion image from its URL and reports the showing to analytics. Update refreshes
 * the countdown text about once a second. Buying hides the popup, fires onClose and shows an
 * in-progress dialog. When the store answers, it shows an error or a success popup, and success
 * then fires onPurchase.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using static Brameren.IAP;

public class PackDialog : MonoBehaviour
{
	public Image promotionImage;

	public Text price;
	public Text timeLeft;
	
	public PopupDialog errorDialog;

	public GameObject globalStoreCanvas;

	/// <summary>
	/// Starts below zero so the first Update fills the countdown at once; after that it counts down
	/// from 1 second between refreshes.
	/// </summary>
	float updateTimer = -1;

	public delegate void OnCloseCallback();
	public static OnCloseCallback onClose;

	public delegate void OnPurchaseCallback();
	public static OnPurchaseCallback onPurchase;

	public static PromotionPackDef promotionPack = null;
	
	public static int timesShown;
	
	SKU sku;

	void OnEnable()
	{
		timesShown++;

		// promotionPack must be set before the popup is enabled, since its sku is read here with
		// no null check.
		sku = MetaGame.store.FindSKU(promotionPack.sku);

		// A store price of "0" is shown as the word BUY.
		price.text = sku.price == "0" ? "BUY" : sku.price;

		if (!string.IsNullOrEmpty(promotionPack.promotionImage))
		{
			StartCoroutine(LoadImageFromUrl(promotionPack.promotionImage));
		}
		
		MetaAnalytics.OnShowPromotionPackPopup (promotionPack);
	}

	IEnumerator LoadImageFromUrl(string url)
	{
		promotionImage.gameObject.SetActive(false);

		WWW www = new WWW(url);

		yield return www;

		Sprite s = new Sprite();
		s = Sprite.Create(www.texture, new Rect(0,0, www.texture.width, www.texture.height), new Vector2(0,0), 100);

		promotionImage.sprite = s;
		promotionImage.gameObject.SetActive(true);
	}

	public void OnClick()
	{
		UIAudio.instance.buttonPress.Play();

		OnBuyPack(sku);
	}
	
	void Update()
	{
		if (promotionPack == null)
		{
			return;
		}

		if (updateTimer > 0)
		{
			updateTimer -= Time.deltaTime;
			return;
		}

		updateTimer = 1f;

		System.TimeSpan t = PromotionPackDef.GetTimeLeftForPromotionPack(promotionPack);

		// Under a day left shows hours, minutes and seconds, otherwise days, hours and minutes. A
		// negative span then overwrites either text with the no-time-left message.
		if (t.Days == 0)
		{
			timeLeft.text = string.Format(TextDef.Get("promotionpack", "packtimeleft"), t.Hours, t.Minutes, t.Seconds);
		}
		else
		{
			timeLeft.text = string.Format(TextDef.Get("promotionpack", "packtimeleftdays"), t.Days, t.Hours, t.Minutes);
		}

		if (t.TotalSeconds < 0)
		{
			timeLeft.text = TextDef.Get("promotionpack", "packnotimeleft");
		}
	}

	public void OnBuyPack(Brameren.IAP.SKU sku)
	{
		gameObject.SetActive(false);

		OnClose();

		MetaGame.screens.ShowDialog("InProgress");

		MetaGame.meta.Buy(sku.sku, delegate(bool ok) {
			globalStoreCanvas.SetActive(true);

			MetaGame.screens.HideDialog("InProgress");

			if (!ok)
			{
				errorDialog.Show("Error", "Error making purchase.", delegate() {
					errorDialog.Hide();
					OnClose();
				});
				return;
			}

			Debug.Log( string.Format("Purchased: {0}", sku.sku) );
			
			errorDialog.Show("SUCCESS!", string.Format("Purchase: {0}\nComplete!", sku.title), delegate() {
				errorDialog.Hide();

				OnPurchase();
			});
		});
	}

	public void OnClose()
	{
		if (onClose != null)
		{
			onClose();
		}
	}
	
	public void OnPurchase()
	{
		if (onPurchase != null)
		{
			onPurchase();
		}
	}
}
