/*
 * Holds a single public belt flag; its Start and Update do nothing.
 */
using UnityEngine;

public class Boss : MonoBehaviour
{
	public bool belt;

	void Start() 
	{

	}

	void Update() 
	{

	}
}
