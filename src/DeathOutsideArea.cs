/*
 * After each frame's updates, kills every live particle of the attached system that lies outside
 * rect. It does this by setting the particle's lifetime negative and writing the particles back.
 * DamageZone sets rect.
 */
using System;
using UnityEngine;

public class DeathOutsideArea : MonoBehaviour
{
	public Rect rect;
	private ParticleSystem.Particle[] particles;
	
	private void Start()
	{
		// The buffer is sized once, to maxParticles, so GetParticles can fill it every frame.
		particles = new ParticleSystem.Particle[base.GetComponent<ParticleSystem>().maxParticles];
	}

	private void LateUpdate()
	{
		int particles = base.GetComponent<ParticleSystem>().GetParticles(this.particles);
		for (int i = 0; i < particles; i++)
		{
			// Only x and y are tested, because the position is cast to Vector2.
			if (this.particles[i].lifetime > 0f && !rect.Contains((Vector2)this.particles[i].position))
			{
				this.particles[i].lifetime = -1f;
			}
		}
		base.GetComponent<ParticleSystem>().SetParticles(this.particles, particles);
	}
}
