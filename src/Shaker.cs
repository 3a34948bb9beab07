/*
 * Drives a shake along initialVector and its perpendicular, sampling two animation curves each
 * frame through EventUtils.CallUntilFalse. Subclasses apply the offset in UpdateShake, which
 * receives the previous and new offsets and may change the direction; returning false stops the
 * loop. When time passes the end of the longer curve, a looping shaker wraps time unless EndLoop
 * says to stop. Otherwise OnComplete receives the last offset so it can be undone.
 */
using UnityEngine;

public abstract class Shaker : MonoBehaviour
{
	public AnimationCurve curve;
	
	public AnimationCurve orthoganalCurve;

    public float timeScale = 1f;

    public float valueScale = 1f;

    public float orthogonalValueScale = 1f;
    	
	private void Start()
	{
	}

	public virtual void Shake(Vector2 initialVector)
	{
		Vector2 currentOffset = Vector2.zero;
		// Rotates the direction by -90 degrees: (1,0) becomes (0,-1).
		Vector2 orthoganalVector = new Vector2(initialVector.y, -initialVector.x);
		// The last key's time ends each curve, so both curves need at least one key.
		float a = this.curve[this.curve.length - 1].time;
		float b = this.orthoganalCurve[this.orthoganalCurve.length - 1].time;
		float endTime = Mathf.Max(a, b);
		float time = 0f;
		EventUtils.CallUntilFalse(() => {
			time += Time.deltaTime * timeScale;
			if (time > endTime)
			{
				if (Looping && !EndLoop())
				{
					// Keeps the leftover time: with an end of 1, a time of 1.05 wraps to 0.05.
					time -= endTime;
				}
				else
				{
					OnComplete(currentOffset);
					return false;
				}
			}
			Vector2 a1 = curve.Evaluate(time) * initialVector * valueScale;
			Vector2 b1 = orthoganalCurve.Evaluate(time) * orthoganalVector * orthogonalValueScale;
			Vector2 vector = a1 + b1;
			bool c = UpdateShake(currentOffset, vector, ref initialVector);
			// Recomputed because UpdateShake may have changed the direction.
			orthoganalVector = new Vector2(initialVector.y, -initialVector.x);
			currentOffset = vector;
			return c;
		});
	}

	public abstract bool UpdateShake(Vector2 currentOffset, Vector2 newOffset, ref Vector2 vector);

	public abstract void OnComplete(Vector2 currentOffset);

	public virtual bool Looping
	{
		get
		{
			return false;
		}
	}

	public virtual bool EndLoop()
	{
		return false;
	}
}
