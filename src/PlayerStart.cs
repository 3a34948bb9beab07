using UnityEngine;

public class PlayerStart : MonoBehaviour
{
	// Use this for initialization
	void Start ()
	{
	
	
	}
	
	// Update is called once per frame
	void Update ()
	{
	
	}

	/// <summary>
	/// Draws the start point as a green sphere so it can be placed in the editor.
	/// </summary>
	void OnDrawGizmos()
	{
		Gizmos.color = Color.green;
		Gizmos.DrawSphere(transform.position, 50f);
	}
}
