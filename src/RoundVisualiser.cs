/*
 * Steps through round definitions in edit mode and draws the gizmos of the configurations a chosen
 * round uses. matchId, boutId and roundId are one-based, while RoundDef fields are zero-based, so
 * each lookup subtracts one and TryLoadRound adds one back. When the object is selected,
 * OnDrawGizmosSelected finds the round's configuration and gimmick prefabs under the arena. It
 * then calls OnDrawGizmos by reflection on the components of every descendant.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Reflection;
using Object = UnityEngine.Object;

[ExecuteInEditMode]
public class RoundVisualiser : MonoBehaviour
{
	public Arena arena;
	public int matchId = 1, boutId = 1, roundId = 1;

	/// <summary>
	/// Loads the list again on every access, so NextRound may load it up to three times.
	/// </summary>
	List<RoundDef> rounds
	{
		get
		{
			List<RoundDef> allRounds;
			MetaGame.LoadDefs("rounds", out allRounds);
			return allRounds;
		}
	}
	
	void Start ()
	{
	}
	
	/// <summary>
	/// Returns the first entry matching all three ids, or null.
	/// </summary>
	public RoundDef Find(List<RoundDef> rounds, int matchId, int boutId, int roundId)
	{
		foreach(var r in rounds)
		{
			if(r.match == matchId - 1 && r.bout == boutId - 1 && r.round == roundId - 1)
			{
				return r;
			}
		}
		return null;
	}
	
	/// <summary>
	/// Returns the entry just before the match in list order. If nothing matches it returns the
	/// last entry, and it returns null when the match is first or the list is empty.
	/// </summary>
	public RoundDef Prev(List<RoundDef> rounds, int matchId, int boutId, int roundId)
	{
		RoundDef prev = null;
		foreach(var r in rounds)
		{
			if(r.match == matchId - 1 && r.bout == boutId - 1 && r.round == roundId - 1)
			{
				return prev;
			}
			prev = r;
		}
		return prev;
	}

	[Button("NextRound")]
	public bool debugNextRound;

	/// <summary>
	/// Tries the next round in the bout, then the first round of the next bout, then the first
	/// round of the next match. If none exists, the ids stay unchanged.
	/// </summary>
	public void NextRound()
	{
		if(!TryLoadRound(Find(rounds, matchId, boutId, roundId + 1)))
		{
			if(!TryLoadRound(Find(rounds, matchId, boutId + 1, 1)))
			{
				TryLoadRound(Find(rounds, matchId + 1, 1, 1));
			}
		}
	}

	[Button("PreviousRound")]
	public bool debugPreviousRound;
	
	public void PreviousRound()
	{
		TryLoadRound(Prev(rounds, matchId, boutId, roundId));
	}


	bool TryLoadRound(RoundDef roundDef)
	{
		if(roundDef != null)
		{
			// Converts the zero-based definition back to the one-based ids used by Find.
			roundId = roundDef.round + 1;
			boutId = roundDef.bout + 1;
			matchId = roundDef.match + 1;
			
			Update ();
			return true;
		}
		return false;
	}
	
	void Update ()
	{
	}

	void DrawGizmos(Transform t)
	{
		// Calls OnDrawGizmos, public or not, on each component of t whose type has one.
		t.GetComponents<MonoBehaviour>().Each(delegate(MonoBehaviour component) {
			var method = component.GetType().GetMethod
				("OnDrawGizmos", 
				 BindingFlags.Public |
				 BindingFlags.NonPublic |
				 BindingFlags.Instance);	
			if(method != null)
			{
				method.Invoke(component, null);
			}
		});
	}
	
	void OnDrawGizmosSelected()
	{
		var round = Find(rounds, matchId, boutId, roundId);

		if(round != null)
		{
			var gameConfig = arena.configurationPrefabs.transform.FindChild(
				round.roundConfigurationId);

			if(gameConfig)
			{
				gameConfig.EachDescendent( t => DrawGizmos(t) );
			}

			if(round.gimmickConfigurationIds != null)
			{
				foreach(var gimmickConfigPath in round.gimmickConfigurationIds)
				{
					string gimmickName = BoutProgress.ParseGimmickSpec(gimmickConfigPath);

					var gimmickConfig = arena.configurationPrefabs.transform.FindRecursively(
					gimmickName);

					gimmickConfig.EachDescendent( t => DrawGizmos(t) );
				}
			}
		}
	}
}
