/*
 * Grades bout difficulty; None is value 0, so it is the default.
 */
using UnityEngine;

[System.Serializable]
public enum BoutDifficulty {
	None, 
	Easy,
	Medium,
	Hard
}
