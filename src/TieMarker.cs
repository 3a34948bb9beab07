/*
 * Builds a tie gimmick that binds two wrestlers. Each wrestler standing within one unit of one of
 * the two named markers in the round configuration fills that marker's slot. If either slot stays
 * empty, the tie object is destroyed instead of initialised.
 */
using System.Collections.Generic;
using UnityEngine;

public class TieMarker : GimmickMarker
{		
	public string[] wrestlerMarkerNames;
	
	public override void CreateGimmick(Arena arena, Match match, BoutProgress progress, Dictionary<string, string> gimmickArgs)
	{
		GameObject obj = (GameObject)Object.Instantiate(arena.tieTemplate);
		Tie tie = obj.GetComponent<Tie>();
		tie.transform.SetParent(arena.barriers.transform, true);
		
		tie.wrestlers = new Wrestler[2];
		match.EachWrestler(true, w => 
		  {
			for(int i = 0; i < 2; i++)
			{
				Transform t = progress.roundConfigurationTransform.FindChild(wrestlerMarkerNames[i]);
				// A later wrestler at the same marker overwrites an earlier one in that slot.
				if ((w.position3 - t.transform.position).magnitude < 1f) {
					tie.wrestlers[i] = w;
				}
			}
		    });

		if (tie.wrestlers[0] == null || tie.wrestlers[1] == null) {
			Object.Destroy(obj);
			return;
		}

		tie.Initialise();
	}
}
