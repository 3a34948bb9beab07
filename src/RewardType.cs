/// <summary>
/// Rewards types.
/// </summary>
public enum RewardType {
	Gold, 
	Cash, 
	Fans,
	XP
}
