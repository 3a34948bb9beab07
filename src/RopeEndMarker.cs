using UnityEngine;

/// <summary>
/// Marker for the ends of any ropes, including initial ropes on the apron like around the arena and on the outer rails.
/// </summary>
public class RopeEndMarker : MonoBehaviour
{
	/// <summary>
	/// Same translucent red as rope markers, but as a small sphere so the ends stand out.
	/// </summary>
	void OnDrawGizmos()
	{
		Color ropeColor = Color.red;
		ropeColor.a = 0.6f;
		Gizmos.color = ropeColor;
		Gizmos.DrawSphere(transform.position, 20f);
	}
}
