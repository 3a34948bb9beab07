/*
 * Loads one wrestler role row: the role, its index, the roles it is strong and weak against, a
 * color, three weaknesses and three attack types, with both lists kept in order 1 to 3. Roles are
 * parsed by name into the WrestlerRole enum. FindById looks a role up in the meta roles dictionary
 * under the enum's name.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using Brameren;

public class RoleDef : MetaGame.MetaDef
{
    public WrestlerRole role;
    public int index;
    public WrestlerRole strongAgainstRole;
    public WrestlerRole weakAgainstRole;
    public string   color;
    public List<string> weaknesses;
    public List<string> attacks;

    public override void Load(CSVReader csv)
    {
        // Enum.Parse with no ignore-case flag is case-sensitive and throws if the cell does not
        // name a WrestlerRole member.
        role = (WrestlerRole)Enum.Parse(typeof(WrestlerRole), csv.Get("role", string.Empty));
        index = int.Parse(csv.Get("index", string.Empty));
        strongAgainstRole = (WrestlerRole)Enum.Parse(typeof(WrestlerRole), csv.Get("strong vs", string.Empty));
        weakAgainstRole = (WrestlerRole)Enum.Parse(typeof(WrestlerRole), csv.Get("weak vs", string.Empty));
        color = csv.Get("color", string.Empty);
        weaknesses = new List<string>();
        attacks = new List<string>();

        weaknesses.Add(csv.Get("weakness1", string.Empty));
        weaknesses.Add(csv.Get("weakness2", string.Empty));
        weaknesses.Add(csv.Get("weakness3", string.Empty));
        attacks.Add(csv.Get("attacktype1", string.Empty));
        attacks.Add(csv.Get("attacktype2", string.Empty));
        attacks.Add(csv.Get("attacktype3", string.Empty));
    }

    public static RoleDef FindById(WrestlerRole id)
    {
        RoleDef def = null;
        // Returns null when no role is registered under that name.
        MetaGame.meta.roles.TryGetValue(id.ToString(), out def);
        return def;
    }

    public override string ToString()
    {
        // Relies on Load having filled both lists with three entries each.
        return string.Format("[RoleDef: role={0}, w1={1}, w2={2}, w3={3}, a1={4}, a2={5}, a3={6}]", role, weaknesses[0], weaknesses[1], weaknesses[2], attacks[0], attacks[1], attacks[2]);
    }
}
