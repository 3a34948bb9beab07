/*
 * Two level markers that become gimmicks when a level is built. InterfererMarker draws a cube
 * coloured by team and spawns the arena's interferer template, passing itself and the gimmick args
 * to it for setup. MoneyMarker spawns the arena's money template under the pickup layer at the
 * marker's position.
 */
using System.Collections.Generic;
using UnityEngine;

public class InterfererMarker : GimmickMarker
{
	public bool playerTeam;
	
	public bool postTurnInterference;
	public bool duringTurnInterference;

	public string wrestlerId;

	void OnDrawGizmos()
	{
		Gizmos.color = playerTeam ? Color.green : Color.red;
		Gizmos.DrawCube(transform.position, Vector3.one * 45f);
	}

	public override void CreateGimmick(Arena arena, Match match, BoutProgress progress, Dictionary<string, string> gimmickArgs)
	{
		GameObject obj = (GameObject)Object.Instantiate(arena.interfererTemplate);
		Interferer interferer = obj.GetComponent<Interferer>();
		interferer.InitialiseFromMarker(this, gimmickArgs);
	}
}

public class MoneyMarker : GimmickMarker
{
		void OnDrawGizmos()
		{
			Color moneyColor = Color.green;
			moneyColor.a = 0.6f;
			Gizmos.color = moneyColor;
			Gizmos.DrawCube(transform.position, Vector3.one * 100f);
		}

		public override void CreateGimmick(Arena arena, Match match, BoutProgress progress, Dictionary<string, string> gimmickArgs)
		{
			GameObject obj = (GameObject)Object.Instantiate(arena.moneyTemplate);
			obj.transform.SetParent(arena.pickupLayer.transform, true);
			// After a reparent that keeps world position, the local scale can change under a
			// scaled layer, so it is reset to one.
			obj.transform.localScale = Vector3.one;
			obj.transform.position = transform.position;
		}
}
