/*
 * Marks a spot in the editor scene view with a red gizmo sphere of radius 50.
 */
using UnityEngine;

public class AIStart : MonoBehaviour
{
	private void Start()
	{
	}

	private void Update()
	{
	}

	private void OnDrawGizmos()
	{
		Gizmos.color = Color.red;
		Gizmos.DrawSphere(base.transform.position, 50f);
	}
}
