/*
 * Registry of attack prefabs: each GameObject's IAttack component is indexed by its AttackId in a
 * dictionary that is built in Awake or lazily on the first lookup, and the static instance points
 * at the most recently awakened registry. Lookups go by id, by type plus predicate, or by scanning
 * the prefab array directly.
 */
using UnityEngine;
using System.Collections.Generic;

public class Attacks : MonoBehaviour {
    public GameObject[] attacks;
    public int debugDoAttackNum;
    public static Attacks instance;
    Dictionary<string, IAttack> attacksDict;
    [Button("DebugPerformAttack")] public bool debugDebugPerformAttack;

    void Awake()
    {
        instance = this;
        if (attacksDict == null) SetupDict();
    }

    public void SetupDict()
    {
        attacksDict = new Dictionary<string, IAttack>();
        attacks.Each(go => {
            var attack = go.GetInterfaceComponent<IAttack>();
            // Assigning through the indexer means a later prefab with the same id replaces an
            // earlier one instead of throwing.
            attacksDict[attack.AttackId] = attack;
        });
    }

    public IAttack GetAttack(string attackId)
    {
        if (attacksDict == null) SetupDict();
        // A null or empty id returns null silently; an id that is not registered logs an error and
        // also returns null.
        if (string.IsNullOrEmpty(attackId)) return null;
        if (!attacksDict.ContainsKey(attackId)) {
            Debug.LogErrorf("Attack not found: {0}", attackId);
            return null;
        }
        return attacksDict[attackId];
    }

    public T GetAttack<T>(System.Predicate<T> condition) where T : class, IAttack
    {
        if (attacksDict == null) SetupDict();
        // Returns the first entry of type T that satisfies the condition, in dictionary
        // enumeration order; a null condition accepts any T.
        foreach (var kvp in attacksDict) {
            var cur = kvp.Value as T;
            if (cur == null) continue;
            if (condition == null || condition(cur))
                return (T)kvp.Value;
        }
        Debug.LogErrorf(this, "/({0}): Found no attack of type {1} with appropriate condition", this, typeof(T));
        return null;
    }
	
	public void EachAttack(System.Action<IAttack> action)
	{
		foreach(var attack in attacksDict.Values) {
			action(attack);
		}
	}

    public IAttack[] FindAttacks(System.Func<IAttack,bool> condition) {
        // Makes two passes over the prefab array: the first counts matches to size the result
        // exactly and the second fills it, so the condition runs twice per attack. Because this
        // reads the array rather than the dictionary, attacks that share an id all appear.
        int matchingCount = 0;
        attacks.Each(go => {
            var attack = go.GetInterfaceComponent<IAttack>();
            if(attack != null && condition(attack)) {
                matchingCount++;
            }
        });
        var ret = new IAttack[matchingCount];
        int idx = 0;
        attacks.Each(go => {
            var attack = go.GetInterfaceComponent<IAttack>();
            if(attack != null && condition(attack)) {
                ret[idx++] = attack;
            }
        });
        return ret;
    }

    public void DebugPerformAttack() {
        var attack = (AutomatedAttack)attacks[debugDoAttackNum].GetInterfaceComponent<IAttack>();
        Match.instance.activeWrestler.DoAutomatedAttack(attack, null, Wrestler.DamageType.Boss, () => { } );
    }
}
