/*
 * Ties two wrestlers with a distance joint so they cannot move farther apart than they were when
 * tied, and draws a line between them. Start points each wrestler's tie at this object. Initialise
 * adds the joint to the first wrestler and subscribes to both death events. Either death, or a
 * missing wrestler seen in SetFromEnds, destroys the joint and the tie object.
 */
using System;
using UnityEngine;

public class Tie : MonoBehaviour
{
	public Wrestler[] wrestlers;
	
	private LineRenderer lineRenderer;
	
	private DistanceJoint2D joint;
	
	private void Start()
	{
		this.wrestlers[0].tie = this;
		this.wrestlers[1].tie = this;
	}

	private void Update()
	{
		this.SetFromEnds();
	}

	public void Initialise()
	{
		this.joint = this.wrestlers[0].gameObject.AddComponent<DistanceJoint2D>();
		// The length limit is the distance at the moment Initialise runs.
		this.joint.distance = (this.wrestlers[0].position - this.wrestlers[1].position).magnitude;
		// Wrestlers can move closer together but not beyond that distance.
		this.joint.maxDistanceOnly = true;
		this.joint.anchor = Vector2.zero;
		this.joint.connectedAnchor = Vector2.zero;
		this.joint.connectedBody = this.wrestlers[1].rigidbody;
		this.wrestlers[0].health.onDeath += this.WrestlerDied;
		this.wrestlers[1].health.onDeath += this.WrestlerDied;
	}

	private void WrestlerDied()
	{
		UnityEngine.Object.Destroy(this.joint);
		UnityEngine.Object.Destroy(base.gameObject);
		// Unsubscribes only from wrestlers that still exist.
		if (this.wrestlers[0])
		{
			this.wrestlers[0].health.onDeath -= this.WrestlerDied;
		}
		if (this.wrestlers[1])
		{
			this.wrestlers[1].health.onDeath -= this.WrestlerDied;
		}
	}

	public void SetFromEnds()
	{
		if (!this.wrestlers[0] || !this.wrestlers[1])
		{
			// The remaining wrestler's tie is cleared before the tie is destroyed.
			if (this.wrestlers[0])
			{
				this.wrestlers[0].tie = null;
			}
			if (this.wrestlers[1])
			{
				this.wrestlers[1].tie = null;
			}
			UnityEngine.Object.Destroy(base.gameObject);
			UnityEngine.Object.Destroy(this.joint);
		}
		else
		{
			if (!this.lineRenderer)
			{
				this.lineRenderer = base.GetComponent<LineRenderer>();
			}
			Vector3 position3 = this.wrestlers[0].position3;
			Vector3 position3_ = this.wrestlers[1].position3;
			this.lineRenderer.SetPosition(0, position3);
			this.lineRenderer.SetPosition(1, position3_);
		}
	}
}
