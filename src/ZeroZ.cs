/*
 * Flattens the attached particle system by setting every live particle's z to 0 after each frame's
 * updates. It reads the particles into a buffer sized to maxParticles at Start and writes them
 * back.
 */
using UnityEngine;

public class ZeroZ : MonoBehaviour
{
	private ParticleSystem.Particle[] particles;
	
	private void Start()
	{
		particles = new ParticleSystem.Particle[base.GetComponent<ParticleSystem>().maxParticles];
	}

	private void LateUpdate()
	{
		// Only the returned count of particles is edited and written back.
		int particles = base.GetComponent<ParticleSystem>().GetParticles(this.particles);
		for (int i = 0; i < particles; i++)
		{
			Vector3 position = this.particles[i].position;
			this.particles[i].position = new Vector3(position.x, position.y, 0f);
		}
		base.GetComponent<ParticleSystem>().SetParticles(this.particles, particles);
	}
}
