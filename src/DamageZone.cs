/*
 * A rectangular zone that damages wrestlers who enter it, and can damage them again once they have
 * moved far enough inside it. A marker calls Initialise, which reads the "damage" and "repeat"
 * arguments, builds the impact particle cache and works out the zone's world rectangle. That
 * rectangle is passed to a DeathOutsideArea, sizes the zone particles and image, and sets emission
 * in Update. Damage lands only while the match's active wrestler has a bump in progress.
 */
using System.Collections.Generic;
using UnityEngine;

public class DamageZone : NonAttackDamager
{
	public DeathOutsideArea deathOutsideArea;
	
	public int damage;
	
	/// <summary>
	/// Emission per unit of area: a 200 by 100 rect at 0.01 emits at a rate of 200.
	/// </summary>
	public float emissionRate = 0.01f;
	
	/// <summary>
	/// Distance moved inside the zone before damage repeats; 0 or less turns repeats off.
	/// </summary>
	public float repeatDamageAfterDistance;
	
	public AudioSequence damageAudio;
	
	public ParticleSystem zoneParticle;
	
	public ParticleSystem impactParticlePrefab;
	
	public RectTransform image;
	
	private ParticleCache impactParticleCache;
	
	private Rect rect;

	public void Initialise(DamageZoneMarker marker, Dictionary<string, string> gimmickArgs)
	{
		string s;
		if (gimmickArgs.TryGetValue("damage", out s))
		{
			// int.Parse throws if the argument is not a whole number.
			this.damage = int.Parse(s);
		}
		if (gimmickArgs.TryGetValue("repeat", out s))
		{
			this.repeatDamageAfterDistance = (float)int.Parse(s);
		}
		this.impactParticleCache = ParticleCache.CacheForPrefab(this.impactParticlePrefab, 10);
		this.RecalculateRect(marker);
	}

	private void Update()
	{
		if (this.zoneParticle != null)
		{
			this.zoneParticle.emissionRate = this.rect.width * this.rect.height * this.emissionRate;
		}
	}

	private void RecalculateRect(DamageZoneMarker marker)
	{
		// The marker's scale is applied before reading the corners, so the rect includes it.
		base.transform.localScale = marker.transform.localScale;
		RectTransform component = GetComponent<RectTransform>();
		Vector3[] array = new Vector3[4];
		component.GetWorldCorners(array);
		// Axis-aligned bounds of the four world corners, so rotated zones are still covered.
		this.rect = Rect.MinMaxRect(Mathf.Min(array[0].x, Mathf.Min(array[1].x, Mathf.Min(array[2].x, array[3].x))), Mathf.Min(array[0].y, Mathf.Min(array[1].y, Mathf.Min(array[2].y, array[3].y))), Mathf.Max(array[0].x, Mathf.Max(array[1].x, Mathf.Max(array[2].x, array[3].x))), Mathf.Max(array[0].y, Mathf.Max(array[1].y, Mathf.Max(array[2].y, array[3].y))));
		if (deathOutsideArea)
		{
			// Particles that leave this rect are killed by DeathOutsideArea.
			deathOutsideArea.rect = this.rect;
		}
		if (this.zoneParticle != null)
		{
			this.zoneParticle.transform.localScale = new Vector3(this.rect.width, this.rect.height, 1f);
		}
		if (this.image != null)
		{
			// A tall zone turns the image 90 degrees and swaps its size, so a rect 100 wide and
			// 300 tall gives a 300 by 100 image lying along the long side.
			if (this.rect.height > this.rect.width)
			{
				this.image.localRotation = Quaternion.Euler(0f, 0f, 90f);
				this.image.sizeDelta = new Vector2(this.rect.height, this.rect.width);
			}
			else
			{
				this.image.sizeDelta = new Vector2(this.rect.width, this.rect.height);
			}
		}
	}
	
	private void TryDamage(Wrestler w)
	{
		// Checks the match's active wrestler, not the wrestler w being damaged.
		if (Match.instance.activeWrestler.bumpInProgress)
		{
			base.Damage(w.health, (float)this.damage, this.damageAudio, w.position3);
			// Resets the travelled distance, so a repeat needs a full repeatDamageAfterDistance
			// again.
			w.health.DamageZoneDistance = 0f;
			this.impactParticleCache.Spawn(w.position3, Quaternion.identity, true, true, null);
		} 
	}

	private void OnTriggerEnter2D(Collider2D other)
	{
		Wrestler.IfWrestler(other, (Wrestler w) => {
			TryDamage(w);
		});
	}

	private void OnTriggerStay2D(Collider2D other)
	{
		Wrestler.IfWrestler(other, (Wrestler w) =>
		{
			// Adds speed times frame time, the distance moved this frame inside the zone.
			w.health.DamageZoneDistance += w.velocity.magnitude * Time.deltaTime;
			if (this.repeatDamageAfterDistance > 0f && w.health.DamageZoneDistance > this.repeatDamageAfterDistance)
			{
				TryDamage(w);
			}
		});
	}

	public override string AttackName
	{
		get
		{
			return "Damage Zone";
		}
	}
}
