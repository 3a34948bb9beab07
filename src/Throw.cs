using UnityEngine;
using System;

/// <summary>
/// Base class for throw kinds. DoThrow must eventually call onComplete.
/// </summary>
public abstract class Throw : MonoBehaviour {

	public GameObject thingToThrow;

	//Each subclass implements different kinds of throws depending on what is needed
	//aka if you use an animation to throw then the throw has to be instantiated in the animation.
	//also using an animation to throw allows other animations such as a charge or similar while still being able to attack
	public abstract void DoThrow(Wrestler thrower, Vector3 from, Action onComplete);
}
