/*
 * Each frame, rotates the object about the z axis so that it faces the direction of its body's
 * velocity.
 */
using UnityEngine;

public class VelocityOrienter : MonoBehaviour
{
	public Rigidbody2D body;





	// GM.MonoBhaviour ---------------------

	void Start()
	{
		// empty
	}

	void Update()
	{
		transform.rotation = Quaternion.AngleAxis( Mathf.Atan2( body.velocity.y, body.velocity.x ) * Mathf.Rad2Deg, Vector3.forward );
	}
}
