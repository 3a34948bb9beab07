/*
 * Moves the object in the XY plane toward desiredPosition at up to maxSpeed per second, snapping
 * onto it once within one frame's step. With wander on, Update recomputes the target each frame
 * from time along a curve traced by a small circle rolling inside a large one. SetTarget turns
 * wandering off and clears the acquired flag, which Update sets on arrival.
 */
using UnityEngine;

public class Spotlight : MonoBehaviour
{
	[System.NonSerialized]
	public Animator animator;
	public Color color;
	public float radius = 64f;
	public bool wander;
	public float wanderScale = 100f;
	public float wanderBigRadius = 2f;
	public float wanderSmallRadius = 1f;
	public float wanderPointDistance = 0.5f;
	public Vector2 desiredPosition;
	public float maxSpeed = 10f;
	public float patternTimeScale = 1f;
	
	private bool _targetAcquired = false;
	
	private float k;

	void Awake()
	{
		animator = GetComponent<Animator>();
	}

	void Update()
	{
		if (wander)
		{
			// With the defaults (small 1, big 2), k is 0.5.
			k = wanderSmallRadius / wanderBigRadius;
			float w = (Time.time) * patternTimeScale;			
			float x = wanderScale * ((1 - k) * Mathf.Cos(w) + wanderPointDistance * k * Mathf.Cos(w * (1 - k) / k));
			float y = wanderScale * ((1 - k) * Mathf.Sin(w) - wanderPointDistance * k * Mathf.Sin(w * (1 - k) / k));
			desiredPosition = new Vector2(x, y);
		}

		// Squared distance is compared with the squared frame step, so no square root is needed;
		// at maxSpeed 10 and deltaTime 0.02 the step is 0.2 units.
		if (((Vector2)transform.position - desiredPosition).sqrMagnitude < (maxSpeed * maxSpeed) * Time.deltaTime * Time.deltaTime)
		{
			// Only x and y change; z is kept.
			transform.position = new Vector3(desiredPosition.x, desiredPosition.y, transform.position.z);
			_targetAcquired = true;
		}
		else
		{
			transform.position = transform.position + ((Vector3)(desiredPosition - (Vector2)transform.position).normalized * maxSpeed * Time.deltaTime);
		}
	}

	public void SetTarget (Vector2 target)
	{
		wander = false;
		desiredPosition = target;
		_targetAcquired = false;
	}

	public bool IsTargetAcquired ()
	{
		return _targetAcquired;
	}
}
