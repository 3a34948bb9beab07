/*
 * Base for scene markers that each build their gimmick when CreateGimmick is called with the
 * arena, match, bout progress and string arguments.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class GimmickMarker : MonoBehaviour
{
	public abstract void CreateGimmick(Arena arena, Match match, BoutProgress progress, Dictionary<string, string> gimmickArgs);
}
