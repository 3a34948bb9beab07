/*
 * Builds a damage zone from the arena template named by the "template" argument, or "barbedwire"
 * if it is absent. The zone goes under the arena's barrier parent with the marker's local position
 * and rotation. Its DamageZone child is then initialised with this marker and the arguments, which
 * sets its damage and its rectangle.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class DamageZoneMarker : GimmickMarker
{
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
		string id;
		if (!gimmickArgs.TryGetValue("template", out id))
		{
			id = "barbedwire";
		}
		GameObject damageZoneTemplate = arena.GetDamageZoneTemplate(id);
		if (damageZoneTemplate == null)
		{
			Debug.LogErrorf("Didn't find damage zone template {0}", new object[]
			{
				id
			});
		}
		GameObject gameObject = (GameObject)UnityEngine.Object.Instantiate(damageZoneTemplate);
		DamageZone componentInChildren = gameObject.GetComponentInChildren<DamageZone>();
		gameObject.transform.SetParent(arena.barriers.transform, true);
		// Scale is reset here because DamageZone copies the marker's scale onto its own transform
		// during Initialise.
		gameObject.transform.localScale = Vector3.one;
		gameObject.transform.localPosition = base.transform.localPosition;
		gameObject.transform.localRotation = base.transform.localRotation;
		componentInChildren.Initialise(this, gimmickArgs);
	}
}
