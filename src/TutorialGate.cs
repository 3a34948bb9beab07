/*
 * Tutorial gates with explicit values, which stay fixed if members are reordered.
 */
using UnityEngine;

public enum TutorialGate
{
	None = -1,
	AlwaysTrigger = -2,
	/// <summary>
	/// Values 0, 1, 5 and 6 have no member, so casting them gives unnamed values.
	/// </summary>
	PowerRestriction = 2,
	SwapWrestlers = 3,
	Gacha = 4,
	Bout1Played = 7,
	Bout2Played = 8,
	Skip = 9,
	DailyRewards = 10,
	Bout3Played = 11,
	AbilitiesTutorial = 12,
	AbilitiesTutorial2 = 13,
	SecondGacha = 14,
	SecondSwapWrestlers = 15,
	PartingWords = 16,
	/// <summary>
	/// These names match AbilityType's, each 12 higher here: AerialIncMulti is 5 there, 17 here.
	/// </summary>
	AerialIncMulti = 17,
	ChargingAerial = 18,
	JumpAttack = 19,
	PinMode = 20,
	Throw = 21,
	ThrowFromRing = 22,
	SwingKick = 23,
	FinalFury = 24,
	Foresight = 25,
	OhNoYouDont = 26,
	LetMeHelpYouWithThat = 27,
	CountDown = 28,
	TieUp = 29,
	AOEAttack = 30,
	Heal = 31,
	HypeMan = 32,
	Boost = 33,
	Slingshot = 34,
	Weapon = 35,
	Hide = 36,
	ComboBump = 37,
	StandardCountdown = 38,
	BoutTypeFirstRestriction = 39,
	BoutTypeFirstChampionShip = 40,
	BoutTypeFirstDailyevent = 41,
	CountdownEnemyFirstSight = 42,
	CountdownEnemyReady = 43,
	CountdownPlayerFirstSight = 44,
	CountdownPlayerReady = 45,
	UseBoost1 = 46,
	UseBoostReminder = 47
}
