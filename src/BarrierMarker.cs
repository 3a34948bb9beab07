/*
 * Spawns a barrier gimmick when the arena builds its gimmicks. The barrier comes from the arena's
 * barrier template, or from the hard template if the marker's name contains "hard". It is placed
 * under the arena's barrier parent with the marker's scale and position. Its hit count is hitCount
 * unless a "hits" argument overrides it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BarrierMarker : GimmickMarker
{
	public int hitCount = 4;
	
	private void OnDrawGizmos()
	{
		Color cyan = Color.cyan;
		cyan.a = 0.6f;
		Gizmos.color = cyan;
		Gizmos.matrix = base.transform.localToWorldMatrix;
		Gizmos.DrawCube(Vector3.zero, Vector3.one * 100f);
	}

	public override void CreateGimmick(Arena arena, Match match, BoutProgress progress, Dictionary<string, string> gimmickArgs)
	{
		GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>((!base.name.Contains("hard")) ? arena.barrierTemplate : arena.hardBarrierTemplate);
		gameObject.transform.SetParent(arena.barriers.transform, true);
		gameObject.transform.localScale = base.transform.localScale;
		gameObject.transform.position = base.transform.position;
		// Rotation is reset rather than copied from the marker.
		gameObject.transform.localRotation = Quaternion.identity;
		int hits = this.hitCount;
		if (gimmickArgs.ContainsKey("hits"))
		{
			// If the text does not parse, TryParse sets hits to 0 and the default is lost.
			int.TryParse(gimmickArgs["hits"], out hits);
		}
		gameObject.GetComponent<Barrier>().hits = hits;
	}
}
