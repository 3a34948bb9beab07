/*
 * A level marker that builds a rope gimmick. It instantiates the arena's rope template under the
 * barriers and places the two ends at the marker's start and end children. The damage arg
 * overrides the default of 120. fixStart and fixEnd fix an end only when the value is exactly the
 * string true.
 */
using System.Collections.Generic;
using UnityEngine;

public class RopeMarker : GimmickMarker
{
	const int DEFAULT_DAMAGE = 120;
	
	void OnDrawGizmos()
	{
		Color ropeColor = Color.red;
		ropeColor.a = 0.6f;
		Gizmos.color = ropeColor;
		// The gizmo uses the first two children as the line's endpoints.
		Gizmos.DrawLine(transform.GetChild(0).position,
		                transform.GetChild(1).position);
	}

	/// <summary>
	/// Is called when the GimmickSystem creates this marker
    /// Allows the marker to create the actual gimmick.
	/// </summary>
	public override void CreateGimmick(Arena arena, Match match, BoutProgress progress, Dictionary<string, string> gimmickArgs)
	{
		GameObject obj = (GameObject)Object.Instantiate(arena.ropeTemplate);
		Rope rope = obj.GetComponent<Rope>();

		int damage = DEFAULT_DAMAGE;
		if (gimmickArgs.ContainsKey("damage"))
			damage = int.Parse(gimmickArgs["damage"]);

		string str;
		rope.ropeEnds[0].SetFixed(gimmickArgs.TryGetValue("fixStart", out str) && str == "true");
		rope.ropeEnds[1].SetFixed(gimmickArgs.TryGetValue("fixEnd", out str) && str == "true");
		
		rope.transform.SetParent(arena.barriers.transform, true);
		rope.ropeEnds[0].transform.position = transform.Find("start").position;
		rope.ropeEnds[1].transform.position = transform.Find("end").position;
		rope.damage = damage;

	}
}
