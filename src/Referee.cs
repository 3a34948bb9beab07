/*
 * Cancels the current attack of any wrestler that collides with the referee.
 */
using UnityEngine;

internal class Referee : MonoBehaviour
{
	private void OnCollisionEnter2D(Collision2D collision)
	{
		Wrestler component = collision.gameObject.GetComponent<Wrestler>();
		if (component != null)
		{
			component.CancelAttack();
		}
	}
}
