/*
 * Base class for collectable items in the arena. Trigger enter, stay and exit each send the
 * collider through CheckPickup unless mustLandOn is set, in which case subclasses check for
 * collection themselves. A wrestler must pass an optional predicate and the playerOnly,
 * activeOnly, death and automated-attack filters. The first wrestler accepted marks the pickup as
 * taken, runs the subclass action and plays the sound, and the object may then be destroyed.
 */
using UnityEngine;
using System;

public abstract class Pickup : MonoBehaviour {
	
	public AudioSequence pickupSound;

	public bool playerOnly;
	public bool activeOnly;
	public bool oneActiveAtATime;
	public bool spawnOnTheRopes;
	public bool mustLandOn;
	public GameObject spawnEffect;
	ParticleCache spawnEffectCache;

	bool pickedUp;

	public bool destroyBetweenRounds = true;
	public bool destroyOnPickup = true;

	public bool DestroyBetweenRounds { get { return destroyBetweenRounds; } }
	
	protected virtual void CheckPickup(Collider2D other)
	{
		CheckPickup(other, w => {});
	}

	protected virtual void OnTriggerEnter2D(Collider2D other)
	{
		if (!mustLandOn)
	    {
			CheckPickup(other);
		}
    }
    
	protected virtual void OnTriggerExit2D(Collider2D other)
	{
		if (!mustLandOn)
	    {
			CheckPickup(other);
		}
    }
    
    protected virtual void OnTriggerStay2D(Collider2D other)
    {
		if (!mustLandOn)
	    {
			CheckPickup(other);
		}
    }

	public void ShowSpawnEffect()
	{
		if (spawnEffect != null)
		{
			spawnEffectCache = ParticleCache.CacheForPrefab(spawnEffect, 5);
			spawnEffectCache.Spawn(transform.position, Quaternion.identity);
		}
	}

	protected void CheckPickupWithWrestler(Wrestler w, Action<Wrestler> action)
	{
		// stop multiple triggers for the one pickup
		if (playerOnly && w.isAI) return;
		// An activeOnly pickup needs a wrestler who is both the active one and currently flung.
		if (activeOnly && (!w.isActive || !w.flung)) return;
		if (w.dead) return;
		if (pickedUp) return;
		if (w.IsDoingAutomatedAttack) return;
		
		// Set before the action, so every later trigger callback for this pickup, including stay
		// and exit for the same contact, is rejected.
		pickedUp = true;
		action(w);
		pickupSound.Play();
		if (destroyOnPickup)
			Destroy(gameObject);
	}

	protected void CheckPickup(Collider2D other, Action<Wrestler> action, Predicate<Wrestler> wrestlerCheck = null)
	{
		// IfWrestler only calls back when the collider belongs to a wrestler.
		Wrestler.IfWrestler(other, w => {
			if(wrestlerCheck == null || wrestlerCheck(w))
			{
				CheckPickupWithWrestler(w, action);
			}
		});
	}
}
