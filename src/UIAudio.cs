/*
 * Holds the UI sound cues as inspector fields and exposes them through a static instance set in
 * Awake, so other scripts reach them through UIAudio.instance and must check it for null. Screen
 * transitions are looked up by name. A matching entry in the specific arrays wins, and only the
 * opening direction falls back to the general screenTransition cue.
 */
using System;
using UnityEngine;

public class UIAudio : MonoBehaviour
{
	/// <summary>
	/// Whichever UIAudio runs Awake last is the one used, and nothing here clears it.
	/// </summary>
	public static UIAudio instance;

	[Serializable]
	public struct TransitionAudio
	{
		public AudioSequence audio;
		public string screenName;
	}

	[Header("screen transitions")]
	public AudioSequence screenTransition;
	public TransitionAudio[] specificScreenTransition;
	public TransitionAudio[] specificScreenTransitionAway;

	[Header("inbox reward claimed")]
	public AudioSequence claimedCashReward;
	public AudioSequence claimedGoldReward;
	public AudioSequence claimedConsumableReward;

	[Header("daily sponsor reward")]
	public AudioSequence buttonPress;
	public AudioSequence revealCashReward;
	public AudioSequence revealGoldReward;
	public AudioSequence revealWrestlerReward;
	public AudioSequence revealConsumableReward;
	public AudioSequence sponsorRewardReset;

	[Header("presentationstinger OLD!")]
	public AudioSequence presentationStingerPickupEnvelope;
	public AudioSequence presentationStingerCardFly;
	public AudioSequence[] presentationStingerStarLanded;
	public AudioSequence[] presentationStingerTier;
	public AudioSequence presentationStingerFlipCard;
	public AudioSequence[] presentationStingerTadaaRays;

	[Header("gacha")]
	public AudioSequence gachaWrestlerSelection;
	public AudioSequence gachaDrummRoll;
	public AudioSequence[] gachaReveal;
	public AudioSequence gachaSilence;

	[Header("Promotion")]
	public AudioSequence promotionAbilityReveal;
	public AudioSequence promotionDrummRoll;
	public AudioSequence[] promotionReveal;
	public AudioSequence promotionSilence;

	[Header("EOR")]
	public AudioSequence eorWin;
	public AudioSequence eorLose;
	public AudioSequence eorEarnedCash;
	public AudioSequence eorGrowingNumber;
	public AudioSequence eorGrowingBar;
	public AudioSequence eorRankUp;
	public AudioSequence eorMVP;
	public AudioSequence eorWrestlerLevelUp;
	public AudioSequence eorBeltReward;
	public AudioSequence eorMoneySpitOut;
	public AudioSequence eorWrestlerSlideIn;

	[Header("squad selection")]
	public AudioSequence squadPowerCount;
	public AudioSequence boostApplied;
	public AudioSequence boostPurchased;

	[Header("map screen")]
	public AudioSequence locationsBeltEarned;
	public AudioSequence locationsUnlocked;
	public AudioSequence locationsWooshScroll;
	public AudioSequence locationsReady;
	public AudioSequence matchLockedAudio;

	[Header("start screen")]
	public AudioSequence startScreenAudio;

	void Awake()
	{
		instance = this;
	}

	public AudioSequence GetAudioForScreenTransition(string screenName)
	{
		// Returns null when the name is null or the specific array is unassigned, and in those
		// cases the general cue is not used either.
		if(screenName != null && specificScreenTransition != null)
		{
			// When nothing matches, Array.Find returns a default struct whose screenName is null,
			// and that is how a miss is detected below. For example, an unlisted "shop" returns
			// screenTransition.
			TransitionAudio transition = Array.Find(specificScreenTransition, t => t.screenName == screenName);

			if(transition.screenName == null)
			{
				return screenTransition;
			}
			else
			{
				return transition.audio;
			}
		}
		return null;
	}

	public AudioSequence GetAudioForScreenTransitionAway(string screenName)
	{
		if(screenName != null && specificScreenTransitionAway != null)
		{
			TransitionAudio transition = Array.Find(specificScreenTransitionAway, t => t.screenName == screenName);
			
			// Unlike the opening lookup this has no general fallback, so a miss means no sound.
			if(transition.screenName == null)
			{
				return null;
			}
			else
			{
				return transition.audio;
			}
		}
		return null;
	}
}
