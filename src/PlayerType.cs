/*
 * Tells computer control (AI, value 0) from a human player.
 */
using UnityEngine;

public enum PlayerType
{
	AI,
	Player
}
