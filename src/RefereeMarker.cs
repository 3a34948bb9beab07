using UnityEngine;

/// <summary>
/// Marker for where the referee should spawn.
/// </summary>
public class RefereeMarker : MonoBehaviour
{
	/// <summary>
	/// A white sphere distinguishes the referee spot from player starts.
	/// </summary>
	void OnDrawGizmos()
	{
		Gizmos.color = Color.white;
		Gizmos.DrawSphere(transform.position, 50f);
	}
}
