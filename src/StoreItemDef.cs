/*
 * Loads one store item from CSV: the sku, key, amount, currency, cost and display text, plus
 * optional promotion and discount labels. Name and description may hold a placeholder that is
 * filled with the amount. FindBySku searches the global store list in order.
 */
using System;

using UnityEngine;
using Brameren;

/// <summary>
/// Background and text pair for a store label; both start empty.
/// </summary>
public class LabelHeaderDef
{
    public string background = string.Empty;
    public string text = string.Empty;
}

public class StoreItemDef : MetaGame.MetaDef
{
    public string sku;
    public string suffix;
    public string key;
    public int amount;
    public string currency;
    public int cost;
    public string name;
    public string description;

    public LabelHeaderDef promotionLabel;
    public LabelHeaderDef discountLabel;

    private string promotionLabelStr;
    private string discountLabelStr;

    public override void Load(CSVReader csv)
    {
        sku = csv.Get("sku", string.Empty);
        suffix = csv.Get("suffix", string.Empty);
        key = csv.Get("key", string.Empty);
        amount = int.Parse(csv.Get("amount", string.Empty));
        currency = csv.Get("currency", string.Empty);
        // Passes "0" as the fallback for cost, while amount gets an empty fallback that int.Parse
        // rejects.
        cost = int.Parse(csv.Get("cost", "0"));
        name = csv.Get("name", string.Empty);
        description = csv.Get("description", string.Empty);
        // Any '{' triggers string.Format, so "{0} Coins" with amount 500 becomes "500 Coins".
        if (name.IndexOf("{") > -1)
            name = string.Format(name, amount);
        if (description.IndexOf("{") > -1)
            description = string.Format(description, amount);

        promotionLabelStr = csv.Get("promotionlabel", string.Empty);
        discountLabelStr = csv.Get("discountlabel", string.Empty);

        string[] arr;
        if (!string.IsNullOrEmpty(promotionLabelStr))
        {
            // A label cell reads "background,text"; a cell with no comma leaves arr[1] out of
            // range. An empty cell leaves the label null.
            arr = promotionLabelStr.Split(',');
            promotionLabel = new LabelHeaderDef();
            promotionLabel.background = arr[0];
            promotionLabel.text = arr[1];
        }

        if (!string.IsNullOrEmpty(discountLabelStr))
        {
            arr = discountLabelStr.Split(',');
            discountLabel = new LabelHeaderDef();
            discountLabel.background = arr[0];
            discountLabel.text = arr[1];
        }
    }

    public static StoreItemDef FindBySku(string sku)
    {
        foreach(StoreItemDef def in MetaGame.meta.storeItems)
        {
            // The first item with a matching sku wins, and the method returns null when no item
            // matches.
            if(def.sku == sku) return def;
        }
        return null;
    }
}
