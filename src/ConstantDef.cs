/*
 * Holds one name-value pair from a constants CSV row; both are kept as raw strings and are empty
 * when their cells are missing.
 */
using static MetaGame;
using UnityEngine;
using Brameren;

public class ConstantDef : MetaDef
{
    public string key;
    public string val;

    override public void Load(CSVReader csv)
    {
        // Data
        key = csv.Get("name", string.Empty);
        val = csv.Get("value", string.Empty);
    }
}
