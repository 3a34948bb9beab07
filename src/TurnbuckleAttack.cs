/*
 * Abstract automated attack that adds only a ropes commentary audio sequence.
 */
using Holoville.HOTween;
using UnityEngine;


public abstract class TurnbuckleAttack : AutomatedAttack
{
	public AudioSequence ropesCommentary;
}
