/*
 * Shows a house ad described by the static houseAdDef, which must be set before the dialog is
 * enabled. On enable it loads the ad image and labels the action button by the ad's actions, or
 * swaps in a gacha buy button showing price and currency. OnAction opens url entries and starts a
 * purchase for a gacha entry. Both OnAction and OnClose mark the ad seen and then invoke the
 * static callbacks.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class HouseAdDialog : MonoBehaviour {
    public Image houseAdImage;
    public GameObject actionButton;
    public Text houseAdActionButtonText;

    public GameObject gachaButton;
    public Image gachaCashIcon;
    public Image gachaGoldIcon;
    public Text gachaPriceText;


    public static HouseAdDef houseAdDef = null;

    public delegate void OnCloseCallback();
    public delegate void OnActionCallback();
    public static OnCloseCallback onClose;
    public static OnActionCallback onAction;

    void OnEnable()
    {
        actionButton.SetActive(true);
        gachaButton.SetActive(false);

        if (!string.IsNullOrEmpty(houseAdDef.imageUrl))
        {
            StartCoroutine( LoadImageFromUrl(houseAdDef.imageUrl) );
        }

        // Keys are checked in the order url, screen, gacha, so a url entry decides the label even
        // when other keys exist.
        if (houseAdDef.actions.ContainsKey("url"))
        {
            houseAdActionButtonText.text = TextDef.Get("tabstartscreen", "houseadurl");
        }
        else if (houseAdDef.actions.ContainsKey("screen"))
        {
            houseAdActionButtonText.text = TextDef.Get("tabstartscreen", "houseadscreen");
        }
        else if (houseAdDef.actions.ContainsKey("gacha"))
        {
            actionButton.SetActive(false);
            gachaButton.SetActive(true);

            var gachaPackDef = GachaPackDef.FindById(houseAdDef.actions["gacha"]);
            if (gachaPackDef == null)
            {
                Debug.LogErrorf("HouseAd: gacha pack def not found: {0}", houseAdDef.actions["gacha"]);
                return;
            }
            
            gachaPriceText.text = gachaPackDef.costAmount.ToString();

            // The gold icon shows when costType is "gold" in any letter case; otherwise the cash
            // icon shows.
            bool isCash = gachaPackDef.costType.ToLower() == "gold";
            gachaGoldIcon.gameObject.SetActive(isCash);
            gachaCashIcon.gameObject.SetActive(!isCash);
        }
        else
        {
            houseAdActionButtonText.text = TextDef.Get("tabstartscreen", "houseadgotit");
        }

        if (houseAdDef != null)
        {
			MetaAnalytics.OnShowHouseAdPopup(houseAdDef);
		}
    }

    /// <summary>
    /// Checks the meta texture cache by URL first; on a miss it downloads with WWW and caches the
    /// result, and a download error ends it silently. The image stays hidden until a sprite exists.
    /// </summary>
    IEnumerator LoadImageFromUrl(string url)
    {
        houseAdImage.gameObject.SetActive(false);
        
        Texture2D tex = MetaGame.meta.GetTextureFromCache(url);
        if (tex == null)
        {
            WWW www = new WWW(url);
            yield return www;
            if (!string.IsNullOrEmpty(www.error))
                yield break;
            tex = www.texture;
            MetaGame.meta.AddTextureToCache(url, tex);
        }

        if (tex == null)
            yield break;

        // Set the sprite...
        Sprite s = new Sprite();
        // The sprite covers the whole texture, with its pivot at the bottom-left and 100 pixels
        // per unit.
        s = Sprite.Create(tex, new Rect(0.0f, 0.0f, tex.width, tex.height), new Vector2(0.0f, 0.0f), 100.0f);
        houseAdImage.sprite = s;
        houseAdImage.gameObject.SetActive(true);
    }

    void Update()
    {

    }

    /// <summary>
    /// Opens the gacha tab if the pack is unaffordable. Otherwise it blocks input, increments
    /// disableBackCount and shows InProgress while GetGacha runs. Both the success and failure
    /// paths unblock input and decrement the count, so the count stays balanced.
    /// </summary>
    void OpenGacha()
    {
        var gachaPackDef = GachaPackDef.FindById(houseAdDef.actions["gacha"]);
        if (gachaPackDef.CanAfford(false) == false)
        {
            Debug.Logf(this, "({0}): can't afford gacha, opening gacha screen", this);
            MetaGame.screens.ShowTab("gacha");
            return;
        }

        MetaAnalytics.OnGachaPrompt(gachaPackDef, false);
        Debug.Logf(this, "({0}): attempt gacha", this);
        ScreenHelper.disableBackCount++;

        MetaGame.screens.BlockAll(true);
        MetaGame.screens.ShowDialog("InProgress");

        MetaGame.meta.GetGacha(gachaPackDef, false, delegate (bool success, List<WrestlerCard> list) {
            MetaGame.screens.HideDialog("InProgress");
            if (success)
            {
                MetaAnalytics.OnGachaDone(gachaPackDef, false, list);
                for (int i = 0; i < list.Count; i++)
                {
                    // Pulled cards are appended to the shared list that the reveal screen reads
                    // when it opens.
                    MetaGame.gachaWrestlers.Add(list[i]);
                }
                ScreenFader.instance.FadeToBlack(() =>
                {
                    Debug.Logf(this, "({0}): gacha purchased, show gacha reveal.", this);
                    MetaGame.screens.BlockAll(false);
                    ScreenHelper.disableBackCount--;
                    MetaGame.screens.ShowTab("gacha_reveal", null, false, false);
                });
            }
            else
            {
                Debug.Logf(this, "({0}): error purchsing gacha", this);
                MetaGame.screens.BlockAll(false);
                ScreenHelper.disableBackCount--;
            }
        });
    }

    public void OnClose()
    {
        houseAdDef.MarkAsSeen();

        if (onClose != null)
            onClose();
    }

    public void OnAction()
    {
        houseAdDef.MarkAsSeen();

        // Every entry is visited; only url and gacha keys act here, and other keys do nothing.
        foreach (var kvp in houseAdDef.actions)
        {
            if (kvp.Key == "url")
            {
                Application.OpenURL(kvp.Value);
                houseAdDef.MarkAsOpened();
            }
            else if (kvp.Key == "gacha")
            {
                OpenGacha();
            }
        }

        if (onAction != null)
            onAction();
    }
}
