/*
 * Colors the barrier image once at start, using either a random RGB color or the configured one.
 * It plays a bounce sound when a wrestler hits the barrier hard enough.
 */
using System;
using UnityEngine;

public class Barrier : MonoBehaviour
{
	public bool randomColor;
	
	public Color color;
	
	public UnityEngine.UI.Image barrier;
	
	/// <summary>
	/// Not read here; BarrierMarker sets it and BreakableBarrier counts collisions against it.
	/// </summary>
	public int hits = 4;
	
	public float minSpeedForAudio = 1.5f;
	
	public AudioSequence audioBoing;
	
	private void Start()
	{
		if (this.randomColor)
		{
			this.barrier.color = new Color(UnityEngine.Random.value, UnityEngine.Random.value, UnityEngine.Random.value);
		}
		else
		{
			this.barrier.color = this.color;
		}
	}

	public virtual void OnCollisionEnter2D(Collision2D collision)
	{
		// Compares squared speeds so no square root is needed: with the default 1.5, a relative
		// speed above 1.5 (2.25 squared) plays the sound.
		if (collision.relativeVelocity.sqrMagnitude > this.minSpeedForAudio * this.minSpeedForAudio
			&& collision.gameObject.GetComponent<Wrestler>())
		{
			this.audioBoing.Play(null, null);
		}
	}
}
