/*
 * A barrier that cracks further with each collision and breaks once it has taken hits collisions.
 * Awake builds particle caches for the crack and destroy effects. Each hit plays a sound chosen by
 * hits left, updates the crack sprite, and spawns the crack effect, or the destroy effect on the
 * last hit. Die turns off the crack image and the collider, and the next Update destroys the
 * object. Obliterate forces this at once.
 */
using UnityEngine;

public class BreakableBarrier : Barrier
{
	public Sprite[] crackSprites;
	
	public UnityEngine.UI.Image crack;
	
	public GameObject crackEffectTemplate;
	
	public GameObject destroyEffectTemplate;
	
	public AudioSequence[] audioForHitsLeft;
    	
	private bool dying;
	
	private int hitCount;
	
	public void Obliterate(Vector2 source)
	{
		// Points the crack effect away from source.
		this._crackPCache.Spawn(base.transform.position, Quaternion.LookRotation((Vector3)((Vector2)base.transform.position - source), Vector3.back), true, true, null);
		// Marks the barrier as fully hit before it dies.
		hitCount = hits;
		Die();
	}

	private void Die()
	{
		dying = true;
		crack.enabled = false;
		GetComponent<Collider2D>().enabled = false;
	}

	private void Update()
	{
		if (dying)
		{
			// Destruction waits until the frame after Die.
			Destroy(this.gameObject);
		}
	}
		
	private void Awake()
	{
		crack.gameObject.SetActive(false);
		_crackPCache = ParticleCache.CacheForPrefab(crackEffectTemplate, 5);
		_destroyPCache = ParticleCache.CacheForPrefab(destroyEffectTemplate, 5);
	}

	private void Start()
	{
		SetCrackSprite();
	}
		
	private void SetCrackSprite()
	{
		// Picks a sprite by collisions taken, offset so the last sprite lines up with the final
		// hit, then clamps the index into the array. With 4 sprites and hits 4, hitCount 0 picks
		// sprite 0 and hitCount 3 picks sprite 3; with hits 6, the first hits clamp to sprite 0.
		crack.sprite = crackSprites[(int)Mathf.Clamp((float)(crackSprites.Length - hits + hitCount), 0f, (float)(crackSprites.Length - 1))];
		crack.gameObject.SetActive(true);
	}

	public override void OnCollisionEnter2D(Collision2D collision)
	{
		// After the first hit only the crack image is shown.
		this.barrier.enabled = false;
		this.hitCount++;
		// Hits left, capped at the last sound entry: with hits 4 and four sounds, the first hit
		// plays index 3 and the fourth plays index 0.
		int num = Mathf.Min(this.hits - this.hitCount, this.audioForHitsLeft.Length - 1);
		this.audioForHitsLeft[num].Play(null, null);
		this.SetCrackSprite();
		ParticleCache particleCache = (this.hitCount != this.hits) ? this._crackPCache : this._destroyPCache;
		if (this.hitCount == this.hits)
		{
			this.Die();
		}
		Collider2D collider = collision.collider;
		particleCache.Spawn(base.transform.position, Quaternion.LookRotation(base.transform.position - collider.transform.position, Vector3.back), true, true, null);
	}

	private ParticleCache _crackPCache;
	
	private ParticleCache _destroyPCache;
}
