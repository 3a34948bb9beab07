/*
 * Enumerates ability kinds with implicit values, counting from WeakSpot at 0.
 */
using UnityEngine;

public enum AbilityType {
	WeakSpot,
	AchillesSpot,
	ShieldSpot,
	PowerSpot,
	SpikeySpot,
	/// <summary>
	/// These names recur in TutorialGate with different numbers.
	/// </summary>
	AerialIncMulti,
	ChargingAerial,
	JumpAttack,
	PinMode,
	Throw,
	ThrowFromRing,
	SwingKick,
	FinalFury,
	Foresight,
	OhNoYouDont,
	LetMeHelpYouWithThat,
	CountDown,
	TieUp,
	AOEAttack,
	Heal,
	HypeMan,
	Boost,
	Slingshot,
	Weapon,
	Hide,
	ComboBump,
	StandardCountdown
}
