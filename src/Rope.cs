/*
 * A rope between two RopeEnd objects that damages wrestlers touching its trigger, unless the
 * wrestler holds one of its ends. Start registers the rope with each end as index 0 or 1. Every
 * Update, SetFromEnds centres the rope between the ends, turns it along them, stretches the box
 * collider to their distance and draws the line. If either end is gone, the rope destroys itself.
 */
using System;
using UnityEngine;

public class Rope : NonAttackDamager, IAttack
{
	public RopeEnd[] ropeEnds;
	
	public AudioSequence ropeHitSound;
	
	public int damage;
	
	[Button("SetFromEnds", null, null)]
	public bool debugSetFromEnds;
	
	private BoxCollider2D boxCollider;
	
	private LineRenderer lineRenderer;
	
	private void Start()
	{
		if (this.ropeEnds.Length != 2)
		{
			Debug.LogErrorf("I kind of expected the rope to have two ends.", new object[0]);
		}
		// Expects exactly two ends, even after logging an error about the count.
		this.ropeEnds[0].SetRope(this, 0);
		this.ropeEnds[1].SetRope(this, 1);
	}

	private void Update()
	{
		this.SetFromEnds();
	}

	private void OnTriggerEnter2D(Collider2D other)
	{
		Wrestler.IfWrestler(other, delegate(Wrestler w)
		{
			if (!this.IsHeldBy(w))
			{
				// Damage is reported at the point on the rope closest to the wrestler.
				Vector3 attackPos = Geometry.ClosestPointOnLine(this.ropeEnds[0].transform.position, this.ropeEnds[1].transform.position, w.position3);
				base.Damage(w.health, (float)this.damage, this.ropeHitSound, attackPos);
			}
		});
	}

	public bool IsHeldBy(Wrestler w)
	{
		return this.ropeEnds[0].IsHeldBy(w) || this.ropeEnds[1].IsHeldBy(w);
	}

	public void SetFromEnds()
	{
		// Unity's bool check is false for destroyed ends, so losing an end removes the rope.
		if (!this.ropeEnds[0] || !this.ropeEnds[1])
		{
			UnityEngine.Object.Destroy(base.gameObject);
		}
		else
		{
			// Components are fetched on first use and cached.
			if (!this.boxCollider)
			{
				this.boxCollider = base.GetComponent<BoxCollider2D>();
			}
			if (!this.lineRenderer)
			{
				this.lineRenderer = base.GetComponent<LineRenderer>();
			}
			Vector3 position = this.ropeEnds[0].transform.position;
			Vector3 position2 = this.ropeEnds[1].transform.position;
			base.transform.position = (position + position2) / 2f;
			// 57.29578 converts radians to degrees. The angle points from end 1 to end 0, so end 0
			// at (10,10) and end 1 at (0,0) give 45 degrees.
			base.transform.rotation = Quaternion.AngleAxis(Mathf.Atan2(position.y - position2.y, position.x - position2.x) * 57.29578f, Vector3.forward);
			// The collider's length matches the distance between the ends; its height is kept.
			this.boxCollider.size = new Vector2((position - position2).magnitude, this.boxCollider.size.y);
			this.lineRenderer.SetPosition(0, position);
			this.lineRenderer.SetPosition(1, position2);
		}
	}

	public override string AttackName
	{
		get
		{
			return "Flaming Rope";
		}
	}
}
