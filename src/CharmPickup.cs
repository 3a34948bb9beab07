/*
 * When a wrestler picks it up, a random wrestler on the opposing team is charmed for charmLength
 * turns.
 */
using UnityEngine;

public class CharmPickup : Pickup, IPickup
{
	public int charmLength = 3;
	
	protected override void CheckPickup(Collider2D other)
	{
		CheckPickup(other, w => {
			if (w != null)
			{
				w.otherTeam.GetRandomWrestler().CharmFor(charmLength);
			}
		});
	}

	bool IPickup.DestroyBetweenRounds { get { return DestroyBetweenRounds; } }
}
