/*
 * A health pickup that grows through ripeness levels, each with its own sprite and scale. Picking
 * it up heals the collector by a percentage of their max HP and heals every other teammate by a
 * separate percentage. Both percentages come from meta-game tables indexed by ripeness. While a
 * Simulation exists, each heal is added to the current round's statistics.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class HeartPickup : Pickup, IPickup
{
	public int ripenessLevel;
    
	public Text text;
	public Image image;

	public Sprite[] spritePerRipeness;
	public float[] scalePerRipeness;

	public GameObject ripenEffectPrefab;
	public AudioSequence ripenAudio;
	ParticleCache ripenEffectCache;
	
	void Start()
	{
		text.text = string.Empty;
		image.sprite = spritePerRipeness[0];
		image.transform.localScale = Vector3.one * scalePerRipeness[0];
		ripenEffectCache = ParticleCache.CacheForPrefab(ripenEffectPrefab, 5);
	}
	
	protected override void CheckPickup(Collider2D other)
	{
		CheckPickup(other, w => {
			// Table values are whole percentages, so 25 becomes 0.25.
			float percent = MetaGame.meta.healthPickupStrengths[ripenessLevel] / 100f;
		    float teammateFraction = MetaGame.meta.healthPickupTeammateStrengths[ripenessLevel] / 100f;
		    // Adding 0.5 before truncating rounds to the nearest HP. With HPMax 250 at 15%, 37.5 +
		    // 0.5 becomes 38.
		    Heal(w, (int)(w.health.HPMax * percent + 0.5f));
		    w.team.EachWrestler(true, otherWrestler => {
			    if (otherWrestler != w)
			    {
				    Heal(otherWrestler, (int)(otherWrestler.health.HPMax * teammateFraction + 0.5f));
			    }
		    });
		});
	}

	void Heal(Wrestler w, int healAmount)
	{
		if (Simulation.Exists)
		{
			Simulation.instance.currentRound.numHealthPickedUp += 1;
			Simulation.instance.currentRound.healthRestoredFromPickUps += healAmount;
		}
		w.health.ApplyHeal(healAmount);
	}

	/// <summary>
	/// Increase the level of this heart.
	/// </summary>
	public void Ripen()
	{
		// Stops at the last sprite, so scalePerRipeness needs at least as many entries as
		// spritePerRipeness.
		if(ripenessLevel < spritePerRipeness.Length-1)
		{
			ripenessLevel++;
			image.sprite = spritePerRipeness[ripenessLevel];
			image.transform.localScale = Vector3.one * scalePerRipeness[ripenessLevel];
			ripenEffectCache.Spawn(image.transform.position, Quaternion.identity);
			if(ripenAudio)
			{
				ripenAudio.Play();
			}
		}
	}
	
	bool IPickup.DestroyBetweenRounds { get { return DestroyBetweenRounds; } }
}
