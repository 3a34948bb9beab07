/// <summary>
/// Tags serialized records by kind; values follow declaration order, so reordering changes every
/// later tag.
/// </summary>
public enum SerializedDataType {
	Handshake,
	Goodbye,
	Quit,
	Heartbeat,
	TurnData,
	StreamDescription,
	StaticState,
	WrestlerState,
	EndMove,
	WrestlerDragMass,
	EntityState,
	Fling,
	Spawn,
	Destroy,
	Health,
	Bump,
	GotoTurnbuckle,
	ReleaseFromTurnbuckle,
	TriggerAOE,
	TriggerJump,
	TriggerFinalFury,
	TriggerCountDown,
	TriggerHeal,
	TriggerBoost,
	TriggerSlingshot,
	ThrowWeapon,
	DestroyWeapon
}
