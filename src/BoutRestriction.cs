using UnityEngine;
 /// <summary>
 /// Bout restriction levels.
 /// </summary>
public enum BoutRestriction {
	/// <summary>
	/// Tier, Age and Role name a category only; the value they restrict to has to be held somewhere
	/// else.
	/// </summary>
	None,
	Heels,
	Faces,
	Girls,
	Boys,
	Tier,
	Age,
	Role
}
