/*
 * Spawns pickups into the arena in response to two Match events subscribed in Start: one raised
 * per mini-round and one per wrestler turn. Each spawn rolls a percent chance against a rate,
 * which comes from the bout's pickup rate definition, a health-based drop table, or the wrestler's
 * own chances. AddPickup then tries up to ten random points, rejecting any near a breakable
 * barrier or overlapping default or pickup colliders. Spawned hearts are tracked in a list that
 * caps how many may exist, and each mini-round ripens the surviving hearts. ShouldAddChair refuses
 * chairs in PvP, and hearts need addHealthInPvP there.
 */
using UnityEngine;
using System.Collections.Generic;

public class Pickups : MonoBehaviour
{
    public Match match;

    public GameObject healthPickupPrefab;
    public GameObject chairPickupPrefab;
    public GameObject charmPickupPrefab;
    public GameObject moneyPickupPrefab;

    public int maxHealthPickups = 3;

    public bool addHealthInPvP;
    
    /// <summary>
    /// Hearts spawned through AddHealthPickup. Destroyed entries are pruned only at the start of
    /// each mini-round's heart pass, and the count is what ShouldAddHealth compares against
    /// maxHealthPickups.
    /// </summary>
    List<HeartPickup> activeHealthPickups;

    [Button("AddHealth")] public bool debugAddHealth;
    [Button("AddChair")] public bool debugAddChair;

    /// <summary>
    /// The list is created here, so Start must run before either Match event fires.
    /// </summary>
    void Start()
    {
        match.onAddMiniRoundPickups += AddMiniRoundPickups;
        match.onAddWrestlerTurnPickups += AddWrestlerTurnPickups;

        activeHealthPickups = new List<HeartPickup>();
    }

    void AddMiniRoundPickups(Wrestler next)
    {
        // No mini-round pickups of any kind spawn until this tutorial gate is cleared.
        if (!MetaGame.tutorial.IsGateCleared(TutorialGate.Bout3Played))
        {
            return;
        }

        if (ShouldAddChair(SingletonComponent<BoutProgress>.instance.pickupRateDef.chairRate))
        {
            AddPickup(chairPickupPrefab);
        }

        // check to make sure all heart pickups are still active

        for (int i = 0; i < activeHealthPickups.Count; i++)
        {
            // Unity's bool conversion is false for destroyed hearts. Those are removed, and i--
            // makes the loop revisit the index so the element shifted down into it isn't skipped.
            if (activeHealthPickups[i])
            {
                activeHealthPickups[i].Ripen();
            }
            else
            {
                activeHealthPickups.RemoveAt(i--);
            }
        }

        // Player team HP as a percent, rounded to nearest by adding 0.5 before truncating: 37 of
        // 80 HP gives 46.25 + 0.5, which becomes 46.
        int healthProgressPercent = (int)(100f * SingletonComponent<BoutProgress>.instance.playerTeam.HitPoints / SingletonComponent<BoutProgress>.instance.playerTeam.MaxHitPoints + 0.5f);

        // The last drop rate is the fallback when the percent is not below any threshold.
        // Thresholds are scanned in order, and the first one above the percent selects the rate at
        // the same index. With thresholds [25, 50] and rates [a, b, c], 46 picks b and 80 keeps c.
        int dropRateForThisHealthLevel = MetaGame.meta.healthPickupDropRates[MetaGame.meta.healthPickupDropRates.Count - 1];

        for (int i = 0; i < MetaGame.meta.healthPickupThresholds.Count; i++)
        {
            if (healthProgressPercent < MetaGame.meta.healthPickupThresholds[i])
            {
                dropRateForThisHealthLevel = MetaGame.meta.healthPickupDropRates[i];
                break;
            }
        }

        if (ShouldAddHealth(dropRateForThisHealthLevel))
        {
            AddHealthPickup();
        }

        // Charm and money rates are percentages compared against a 0–100 roll, so a rate of 0
        // never spawns.
        if (Random.Range(0f, 100f) < SingletonComponent<BoutProgress>.instance.pickupRateDef.charmRate)
        {
			AddPickup(charmPickupPrefab);
        }

        if (Random.Range(0f, 100f) < SingletonComponent<BoutProgress>.instance.pickupRateDef.moneyRate)
        {
			AddPickup(moneyPickupPrefab);
        }
    }

    /// <summary>
    /// Per-turn pickups use the wrestler's own chances and show a spawn effect. The event fires
    /// when either roll passed, even if AddPickup found no free spot.
    /// </summary>
    void AddWrestlerTurnPickups(Wrestler next)
    {
        bool addedPickup = false;

        if (ShouldAddChair(next.chairPickupChance))
        {
            AddPickup(chairPickupPrefab, true);
            addedPickup = true;
        }

        if (ShouldAddHealth(next.heartPickupChance))
        {
            AddHealthPickup(true);
            addedPickup = true;
        }

        if (addedPickup && match.onPickupsAddedForWrestlerTurn != null)
        {
            match.onPickupsAddedForWrestlerTurn(next);
        }
    }

    public void AddHealthPickup(bool showSpawnEffect = false)
    {
        // A null result comes from a missing prefab, a one-at-a-time duplicate, ten failed
        // placements, or a Pickup that isn't a HeartPickup. Only non-null hearts are tracked.
        HeartPickup healthPickup = AddPickup(healthPickupPrefab, showSpawnEffect) as HeartPickup;

        if (healthPickup != null)
        {
            activeHealthPickups.Add(healthPickup);
        }
    }
    
    bool ShouldAddChair(float pickupChance)
    {
        return Random.Range(0f, 100f) < pickupChance && !Match.instance.replayController.IsPvP;
    }

    bool ShouldAddHealth(float pickupChance)
    {
        if (Match.instance.replayController.IsPvP && !addHealthInPvP)
        {
            return false;
        } 
        
        // The count can still include destroyed hearts until the next mini-round prune.
        if (activeHealthPickups.Count < maxHealthPickups)
        {
            return Random.Range(0f, 100f) < pickupChance;
        } 
        
        return false;
    }

    public void AddHealth()
    {
        AddHealthPickup();
    }

    /// <summary>
    /// Spawns a chair directly, skipping the chance roll and the PvP check in ShouldAddChair.
    /// </summary>
    public void AddChair()
    {
        AddPickup(chairPickupPrefab);
    }

    Pickup AddPickup(GameObject pickupPrefab, bool showSpawnEffect = false)
    {
        if (pickupPrefab == null)
        {
            return null;
        }

        Pickup pickup = pickupPrefab.GetComponent<Pickup>();

        // Instantiated copies are named prefab name plus "(Clone)", so while one lives under the
        // pickup layer a second is refused.
        if (pickup.oneActiveAtATime)
        {
            if (Arena.instance.pickupLayer.transform.FindChild(pickupPrefab.name + "(Clone)"))
            {
                return null;
            }
        }

        // Up to ten random points are tried; if every one is rejected the method returns null.
        for (int attempt = 0; attempt < 10; attempt++)
        {
            Vector2 point = pickup.spawnOnTheRopes ? Arena.instance.RandomPointOnTheRopes : Arena.instance.RandomPointInBounds;

            float checkRadius = 50f;
            // Any BreakableBarrier on the arena layer within 50 units of the point rejects it.
            Collider2D[] colliders = Physics2D.OverlapCircleAll(point, checkRadius, 1 << LayerUtils.LayerArena);

            bool overlapsTopBarrier = false;

            for (int i = 0; i < colliders.Length; i++)
            {
                Collider2D checkCollider = colliders[i];

                BreakableBarrier barrier = checkCollider.GetComponent<BreakableBarrier>();

                if (barrier)
                {
                    overlapsTopBarrier = true;
                    break;
                }
            }

            if (overlapsTopBarrier)
            {
                continue;
            }
            
            CircleCollider2D targetCollider = pickupPrefab.GetComponent<CircleCollider2D>();

            // This is switched on only for the next query, so trigger colliders also count as
            // blockers, and it is set to false afterwards.
            Physics2D.raycastsHitTriggers = true;

            // The point needs a clearance of 1.1 times the prefab's circle radius from default and
            // pickup layer colliders.
            Collider2D collider2d = Physics2D.OverlapCircle(point, targetCollider.radius * 1.1f, (1 << LayerUtils.LayerDefault) | (1 << LayerUtils.LayerPickups));

            Physics2D.raycastsHitTriggers = false;

            if (collider2d == null)
            {
                GameObject pickupClone = Object.Instantiate(pickupPrefab);
                // The clone is parented to the pickup layer keeping its world transform, then its
                // scale is reset to one and it is moved onto the chosen point.
                pickupClone.transform.SetParent(Arena.instance.pickupLayer.transform, true);
                pickupClone.transform.localScale = Vector3.one; 
                pickupClone.transform.position = point;
                  
                if (showSpawnEffect)
                {
                    pickupClone.GetComponent<Pickup>().ShowSpawnEffect();
                }

                return pickupClone.GetComponent<Pickup>();
            }
        }

        return null;
    }
}
