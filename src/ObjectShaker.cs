/*
 * A shaker that moves its own transform by the shake offset and keeps looping while the component
 * is enabled and active. It starts an upward shake each time it is enabled. At each step it
 * replaces the shake direction with vector, so edits to vector take effect live.
 */
using UnityEngine;

public class ObjectShaker : Shaker
{
	public Vector2 vector;
	
	private void Start()
	{
	}

	public override void Shake(Vector2 initialVector)
	{
		base.Shake(initialVector);
	}

	public override bool UpdateShake(Vector2 currentOffset, Vector2 newOffset, ref Vector2 vector)
	{
		// Applies only the change between offsets, so other movement of the transform is kept.
		base.transform.position += (Vector3)(newOffset - currentOffset);
		vector = this.vector;
		return true;
	}

	public override void OnComplete(Vector2 currentOffset)
	{
		// Takes the last offset back out when the loop ends.
		base.transform.position -= (Vector3)currentOffset;
	}

	public override bool Looping
	{
		get
		{
			return true;
		}
	}

	public override bool EndLoop()
	{
		return !base.enabled || !base.gameObject.activeInHierarchy;
	}

	private void OnEnable()
	{
		Shake(Vector2.up);
	}
}
