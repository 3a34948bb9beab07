/*
 * Reacts to wrestlers hitting the ropes: collisions faster than minSpeedForAudio play a boing and
 * trigger the wobble animation. KillWrestlers turns the collider into a trigger, so wrestlers pass
 * through and are killed instantly on entry.
 */
using UnityEngine;

public class Ropes : MonoBehaviour
{
	public AudioSequence audioBoing;
	public Animator ropesImageAnimator;
    bool killWrestlers;
	public float minSpeedForAudio = 1.5f;

    public void KillWrestlers(bool kill)
    {
        killWrestlers = kill;
        GetComponent<Collider2D>().isTrigger = kill;
    }

    void OnCollisionEnter2D(Collision2D collision)
    {
		Wrestler wrestler = collision.gameObject.GetComponent<Wrestler>();
		// Squared magnitudes are compared to avoid a square root; the default of 1.5 means a
		// relative speed above sqrt(2.25).
		if (collision.relativeVelocity.sqrMagnitude > minSpeedForAudio * minSpeedForAudio && wrestler != null)
		{
			audioBoing.Play();

			if (ropesImageAnimator)
			{
				ropesImageAnimator.SetTrigger("wobble");
			}
		}
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        Wrestler wrestler = other.gameObject.GetComponent<Wrestler>();

        if (killWrestlers && wrestler != null)
        {
            wrestler.health.InstaKill();
        }
    }
}
