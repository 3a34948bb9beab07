/*
 * Describes a gacha pack from a CSV row, with single and multi purchase costs and an optional
 * store image. Load starts fetching that image. A cached texture is handed back at once; otherwise
 * a coroutine on the meta downloads the image and adds it to the cache. In both cases the callback
 * fills storeTexture, which stays null until then. Lookups scan the meta's pack list, and
 * CanAfford checks the player's gold or cash.
 */
using Brameren;
using UnityEngine;
using System.Collections.Generic;
using static MetaGame;
using SimpleJSON;
using System.Collections;

public class GachaPackDef : MetaDef
{
    // CSV data
    public int id;
    public bool active;
    public string nameEn;
    public string prefabName;
    public string descriptionEn;
    public string headerEn;
    public string costType;
    public int costAmount;
    public string costTypeMulti;
    public int costAmountMulti;
    public int wrestlerCountMulti;
    public string order;
    public string storeImageUrl;
    public Texture2D storeTexture;

    public override void Load(CSVReader csv)
    {
        id = int.Parse(csv.Get("id", string.Empty));
        // Any non-empty value in the active column marks the pack active.
        active = !string.IsNullOrEmpty(csv.Get("active", string.Empty));
        nameEn = csv.Get("nameen", string.Empty);
        prefabName = csv.Get("prefab", string.Empty);
        headerEn = csv.Get("headeren", string.Empty);
        descriptionEn = csv.Get("descriptionen", string.Empty);
        costType = csv.Get("costtype", string.Empty);
        costAmount = int.Parse(csv.Get("costamount", "0"));
        costTypeMulti = csv.Get("costtypemulti", string.Empty);
        // A missing multi cost reads as -1.
        costAmountMulti = int.Parse(csv.Get("costamountmulti", "-1"));
        wrestlerCountMulti = int.Parse(csv.Get("wrestlercountmulti", "0"));
        order = csv.Get("order", string.Empty);
        storeImageUrl = csv.Get("storeimage", string.Empty);

        if (!string.IsNullOrEmpty(storeImageUrl))
        {
            // Relative image names are prefixed with a fixed asset base address; full addresses
            // are used as given.
            if (!storeImageUrl.StartsWith("http"))
                storeImageUrl = "http://assets.example/gacha/" + storeImageUrl;

            // The callback may run inside Load on a cache hit, or frames later once the download
            // finishes.
            LoadImage(storeImageUrl, (tex) =>
            {
                if (tex == null)
                    Debug.LogError("GachaPackDef: cannot load store image from " + storeImageUrl);
                else
                {
                    storeTexture = tex;
                    Debug.Log("GachaPackDef: loaded store image from " + storeImageUrl);
                }
            });
        }
    }

    private delegate void LoadImageCb(Texture2D tex);

    // Methods
    public static GachaPackDef FindById(string id)
    {
        int idInt;
        // Non-numeric ids return null instead of throwing.
        if (!int.TryParse(id, out idInt))
            return null;

        return FindById(idInt);
    }

    public static GachaPackDef FindById(int id)
    {
        for (int t = 0; t < MetaGame.meta.gachaPacks.Count; t++)
        {
            if (MetaGame.meta.gachaPacks[t].id == id)
                return MetaGame.meta.gachaPacks[t];
        }

        return null;
    }

    public bool CanAfford(bool multi)
    {
        int amount = multi ? costAmountMulti : costAmount;
        string type = multi ? costTypeMulti : costType;

        // Only a cost type of "gold", in any letter case, is checked against gold; every other
        // type is checked against cash.
        return (type.ToLower() == "gold") ? amount <= MetaGame.player.gold : amount <= MetaGame.player.cash;
    }

    private void LoadImage(string url, LoadImageCb cb)
    {
        Texture2D texture = MetaGame.meta.GetTextureFromCache(url);
        // On a cache hit the callback runs synchronously and no download starts.
        if (texture != null)
        {
            cb.Invoke(texture);
            return;
        }

        // The download runs as a coroutine on the meta, so Load returns before it completes.
        MetaGame.meta.StartCoroutine(DoLoadImage(url, cb));
    }

    private IEnumerator DoLoadImage(string url, LoadImageCb cb)
    {
        var www = new WWW(url);
        // Yields until the WWW request finishes, then passes its texture to the callback and
        // caches it.
        yield return www;
        cb.Invoke(www.texture);

        MetaGame.meta.AddTextureToCache(storeImageUrl, www.texture);
    }
}
