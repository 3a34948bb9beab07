/*
 * Wraps one message record held in a DataSection and reads typed fields by key on every property
 * access instead of copying them. Only seen writes back into the section.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using Brameren;

public class MessageDef : MetaGame.MetaDef
{
    public Brameren.DataSection ds;
    public int id;
    public Dictionary<string, int> items;

    public MessageDef(int id, Brameren.DataSection ds)
    {
        this.ds = ds;
        this.id = id;
        this.items = new Dictionary<string, int>();
        this.ds.Get("items", this.items);
    }

    /// <summary>
    /// The stored text holds a literal backslash-n, which becomes a real line break here.
    /// </summary>
    public string text { get { return GetStr("text").Replace("\\n", "\n"); } }
    public string category { get { return GetStr("ctg"); } }
    public int seen { get { return (int)GetLong("isRead"); } set { ds.Set("isRead", (long)value); } }
    public int claimed { get { return (int)GetLong("claimed"); } }
    public bool active { get { return GetLong("active") != 0; } }
    public long receivedTime { get { return GetLong("time"); } }    
    
    public override void Load(CSVReader csv)
    {
        
    }

    string GetStr(string key)
    {
        string value = null;
        ds.Get(key, out value, null);
        return value;
    }

    /// <summary>
    /// Passes 0L as the fallback value and GetStr passes null, so a missing key makes active read
    /// false and seen read 0.
    /// </summary>
    long GetLong(string key)
    {
        long value = 0;
        ds.Get(key, out value, 0L);
        return value;
    }
}
