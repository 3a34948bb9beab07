using System;
using System.Collections.Generic;
using UnityEngine;
using System.Text.RegularExpressions;

/// 
/// Keeps track of the state of a single bout (check).
///  - which wrestlers are on which team
///  - how many rounds played
///  - entering hustle (after_boss)
///  - win/lose conditions (PvP tech should replace?)
///  - round statistics (eg. damage given)
/// 
public class BoutProgress : SingletonComponent<BoutProgress>
{
	/// <summary>
	/// Starts at -1 after Configure so the first StartNextRound lands on round 0;
	/// SetPlayerTeamInPositions treats 0 as the opening round.
	/// </summary>
	public int roundNumber;
	public BoutDef boutDef;
	public RoundDef roundDef;
	public PickupRateDef pickupRateDef;

	/// Team of wrestlers play through this bout, set after instantiate
	public Team playerTeam;
	/// Team of wrestlers attempting to beat playerTeam, set after instantiate
	public Team opposingTeam;

	public Transform roundConfigurationTransform;

	/// <summary>
	/// Filled only by RegisterHustle; created once and never cleared here, so entries persist
	/// across rounds.
	/// </summary>
	public List<Wrestler> hustles;
	
	bool bossRound;

	///
	/// Called once immediately after instance is created.
	///
	protected override void Setup()
	{
		// Default to first bout if none was loaded from meta
		Configure( MetaGame.round == null ? null : MetaGame.round.bout );
	}

    #region Bout.xlsx
    public int MatchID { get { return boutDef.matchId; } }
    public int BoutID { get { return boutDef.boutId; } }
    public string PickupRateId { get { return roundDef.pickupRateId; } }
	#endregion
	
	///
	/// Called after this Singleton is instantiated.
	///
	public void Configure( BoutDef boutDef )
	{
		// The field is stored after the fallback below, so when null is passed a fallback bout
		// is kept if one is found.

		if( hustles == null )
		{
			hustles = new List<Wrestler>();
		}
		if( boutDef == null && MetaGame.meta != null )
		{
			boutDef = MetaGame.meta.bouts[ 0 ];
		}
		this.boutDef = boutDef;
		if( boutDef != null )
		{
			// Set only when a bout exists; StartNextRound increments before indexing, so -1
			// selects rounds[0].
			roundNumber = -1;
			Debug.Logf( this, "({0}): BoutProgress Setup! Match: {1}, Bout: {2}", this, boutDef.matchId, boutDef.boutId );
		}
	}


	/// Called by Wrestlers who want to hustle after the boss fight
	public void RegisterHustle( Wrestler w )
	{
		hustles.Add( w );
	}

	/// How many hustles are fighting in this team?
	public int CountHustles( WrestlerDef def )
	{
		int count = 0;
		for( int i = 0; i < hustles.Count; ++i )
		{
			if( hustles[i].def == def )
			{
				++count;
			}
		}
		return count;
	}



	/// Delete the current round and setup a fresh one using the existing roundNumber
	public void RestartRound()
	{
		// Steps back one so the next StartNextRound reloads the same round, e.g. 2 becomes 1 and
		// is incremented back to 2.
		roundNumber -= 1;

		// Killing the opponents is what ends the current round here; the round number alone does
		// not restart anything.
		opposingTeam.EachWrestler( true, ( Wrestler w ) => { w.health.Die(); } );
	}
	
	/// Set round number back to -1 and setup another round
	public void RestartBout()
	{
		// Set to 0 so RestartRound's decrement leaves -1 and the next StartNextRound begins at
		// round 0.
		roundNumber = 0;
		RestartRound();
	}

	/// Progress to the next round
	public void StartNextRound()
	{
		++roundNumber;
		if( MetaGame.round != null )
		{
			MetaGame.round.roundNumber = roundNumber;
		}
		// Throws if roundNumber has passed the last round; callers check HaveNextRound first.
		roundDef = boutDef.rounds[ roundNumber ];

		roundConfigurationTransform = Arena.instance.configurationPrefabs.transform.FindChild( roundDef.roundConfigurationId );

		if( !roundConfigurationTransform )
		{
			Debug.LogErrorf( this, "({0}): Configuration not found: {1}", this, roundDef.roundConfigurationId );
		}

		// Relies on roundDef being assigned just above, since PickupRateId reads it.
		pickupRateDef = MetaGame.meta.pickupRates[PickupRateId];

		for( int i = 0; i < Arena.instance.barriers.transform.childCount; ++i )
		{
			GameObject go = Arena.instance.barriers.transform.GetChild( i ).gameObject;
			UnityEngine.Object.Destroy( go );
		}
		// Destroy is deferred to the end of the frame, so children are detached now to leave the
		// barrier parent empty at once.
		Arena.instance.barriers.transform.DetachChildren();
		for( int i = 0; i < Arena.instance.ropes.Length; ++i )
		{
			Arena.instance.ropes[ i ].KillWrestlers( roundDef.knockout );
		}

		if( Simulation.Exists )
		{
			Simulation.instance.StartRound( roundDef );
			
			Simulation.instance.currentRound.teamPower = MetaGame.round.tagTeam.combinedPowerWithBonus;
		}

		Debug.Logf( this, "({0}): StartNextRound! New round: {1}", this, roundNumber );
	}

	///
	/// Are there more rounds left in the tag to play after this one?
	///
	public bool HaveNextRound()
	{
		// True while the current index is below the last one, e.g. 3 rounds: indices 0 and 1 have
		// a next round, 2 does not.
		return roundNumber < boutDef.rounds.Count - 1;
	}

	///
	/// Called when HaveNextRound() returns false.
	///
	public void BoutComplete()
	{
		Debug.Logf( this, "({0}): BoutComplete!", this );

		// Player wrestlers and the team are destroyed after this singleton is torn down; the
		// opposing team is left alone here.
		SelfDestruct();

		playerTeam.EachWrestler( true, ( Wrestler wrestler ) =>{ UnityEngine.Object.Destroy( wrestler.gameObject ); } );
		
		UnityEngine.Object.Destroy( playerTeam.gameObject );
	}
	
	/// Create PlayerData wrestler Teams
	public Team SetupPlayerWrestlers( Match match, int team, string positionsPrefix )
	{
		// The player team is built once per bout and reused; later calls only reposition it.
		if( !playerTeam )
		{
			playerTeam = MakeTeam( "playerTeam", team, Brameren.Dataset.userUniqueId );

			TagTeamCard playerTeamCopy = MetaGame.round == null ? null : MetaGame.round.tagTeam;
			if( playerTeamCopy != null )
			{
				for( int i = 0; i < playerTeamCopy.wrestlers.Length; ++i )
				{
					WrestlerCard card = playerTeamCopy.wrestlers[ i ];
					if( card != null )
					{
						playerTeam.AddWrestler( Wrestler.InstantiatePlayerWrestlerFromCard( card, match, match.unconfiguredWrestlerPrefab, false ) );
					}
				}
			}
			else
			{
				Debug.LogErrorf( "Default wrestlers are no longer supported, and none were provided from the metagame" );
			}
		}

		SetPlayerTeamInPositions( playerTeam, positionsPrefix );

		return playerTeam;
	}

	/// Create PlayerData wrestler Teams for opponent player
	public Team SetupPvPOpponentWrestlers( Match match, int team, string positionsPrefix, PlayerData playerData )
	{
		// Built once from the websocket PlayerData; later rounds only reposition the existing
		// team.
		if( !opposingTeam )
		{
			opposingTeam = MakeTeam( "remoteTeam", team, playerData.uid );

			// Almost exactl the same as SetupPlayerWrestlers...
			// just using the PlayerData from the websocket creation...
			for( int i = 0; i < playerData.cards.Length; ++i )
			{
				WrestlerCard card = playerData.cards[ i ];
				Wrestler wrestler = Wrestler.InstantiatePlayerWrestlerFromCard( card, match, match.unconfiguredWrestlerPrefab, false );
				// The prefix marks remote wrestlers apart from local ones with the same card
				// names.
				wrestler.isRemote = true;
				wrestler.name = "rmt_" + wrestler.name;
				opposingTeam.AddWrestler( wrestler );
			}
		}

		SetPlayerTeamInPositions( opposingTeam, positionsPrefix );

		return opposingTeam;
	}

	private void SetPlayerTeamInPositions( Team team, string positionsPrefix )
	{
		team.SetLeapDestinations( positionsPrefix, roundConfigurationTransform );
		
		// Only in the opening round do wrestlers start outside the ring; later rounds keep their
		// positions.
		if( roundNumber == 0 )
		{
			team.EachWrestler( true, ( Wrestler wrestler, int index ) =>
			{
				wrestler.SetPosition( Arena.instance.PlayerWrestlerStartPoint( wrestler ) );
				wrestler.SetLayer( LayerUtils.LayerOutOfRing );
			} );
		}
	}

	public void ResetRound()
	{
		playerTeam.EachWrestler( true, ( Wrestler wrestler, int index ) => 
		{
			wrestler.SetPosition( Arena.instance.PlayerWrestlerStartPoint( wrestler ) );
			// The first SetPosition is overwritten at once; the wrestler ends at its leap
			// destination.
			wrestler.SetPosition( wrestler.leapDestination );
		} );

		opposingTeam.EachWrestler( true, ( Wrestler wrestler, int index ) =>
		{
			wrestler.SetPosition( wrestler.leapDestination );
			// Only the opponents are healed to full; player health carries over.
			wrestler.health.SetHitPointsNoReadability( wrestler.health.HPMax );
		} );
	}

	/// Create AI controlled wrestler Teams from currentMeta.aiWrestlers table of names
	public Team SetupAIWrestlers( Match match, int team )
	{
		if( opposingTeam == null )
		{
			opposingTeam = MakeTeam( "aiTeam", team, string.Empty );
		}
		else
		{
			opposingTeam.Clear();
		}
		
		bool bossFound = false;

		int bosses = 0;
		int totalTicks = 0;
		var chargeWrestlers = new List<Wrestler>();

		bossRound = false;

		for( int i = 0; i < roundDef.wrestlerSpecs.Length; ++i )
		{
			bool isBoss = false; // If AI, is this a boss?
			Transform targetLocation = null;

			// Boss slots are filled first, from boss1 upward; the first missing bossN stops the
			// search, and later specs use aiN numbered from 1 after the bosses.
			if( !bossFound )
			{
				targetLocation = roundConfigurationTransform.FindChild( "boss" + (i + 1) );
				if( targetLocation != null )
				{
					isBoss = true;
					++bosses;
					bossRound = true;
				}
				else
				{
					bossFound = true; // Not true, but done looking for this round
				}
			}		
			if( !isBoss )
			{
				// Example: 2 bosses then i = 2 gives "ai1".
				targetLocation = roundConfigurationTransform.FindChild( "ai" + ( i - bosses + 1 ) );
			}

			if( !targetLocation )
			{	
				Debug.LogErrorf( this, "({0}): Not enough slots for {1} wrestlers in roundConfiguration.name={2}, used in roundDef={3}", this, roundDef.wrestlerSpecs.Length, roundConfigurationTransform.name, roundDef );
				// Remaining specs are dropped, so the team can be smaller than wrestlerSpecs.
				break;
			}

			RoundDef.WrestlerSpec wrestlerSpec = roundDef.wrestlerSpecs[ i ];
			Wrestler wrestler = Wrestler.InstantiateFromDef( wrestlerSpec.wrestlerID, true, isBoss, match.unconfiguredWrestlerPrefab, match, wrestlerSpec.chargeCount, wrestlerSpec.level ?? 1 );
			// Only non-boss countdown wrestlers without a fixed charge count share the random
			// charge pool below, and start at zero charge.
			if( !isBoss && wrestler.hasCountdownAttack && !wrestlerSpec.chargeCount.HasValue )
			{
				totalTicks += wrestler.chargeTime;
				chargeWrestlers.Add( wrestler );
				wrestler.SetCharge( 0 );
			}

			wrestler.leapDestination = targetLocation.position;
			Debug.Logf( wrestler, "/({0}): BoutProgress w.leapDestination={1}", wrestler, wrestler.leapDestination );
			wrestler.SendOutOfRing();
			wrestler.SetPosition( Arena.instance.AIWrestlerStartPoint( wrestler ) );

			if( wrestlerSpec.healthDivisor.HasValue )
			{
				// Integer truncation, e.g. HPMax 250 with divisor 2 gives 125; current HP is reset
				// to the new max.
				wrestler.health.HPMax = (int)( wrestler.health.HPMax / wrestlerSpec.healthDivisor.Value );
				wrestler.health.HPMaxUnboosted = (int)( wrestler.health.HPMaxUnboosted / wrestlerSpec.healthDivisor.Value );
				wrestler.health.SetHitPointsNoReadability( wrestler.health.HPMax );
			}

			opposingTeam.AddWrestler( wrestler );
		}

		// Example: ticks 10 + 6 with aiChargeFraction 0.5 gives 8 single-tick charges handed out
		// at random.
		int aggregateChargeToSpare = (int)( totalTicks * roundDef.aiChargeFraction );
		// With no charge wrestlers the spare charge is discarded, avoiding Random.Range over an
		// empty list.
		if( chargeWrestlers.Count > 0 )
		{
			while( aggregateChargeToSpare > 0 )
			{
				--aggregateChargeToSpare;

				var randomWrestlerIndex = UnityEngine.Random.Range( 0, chargeWrestlers.Count );
				chargeWrestlers[ randomWrestlerIndex ].IncreaseCharge();
			}
		}

		return opposingTeam;
	}

	/// Add gimmicks specified in roundDef
	public void SetupGimmicks( Match match )
	{
		Arena arena = Arena.instance;
		arena.referee.SetActive( roundDef.referee );

		// Without a "referee" marker in the round configuration the referee sits at the arena
		// origin.
		Transform refereeTransform = roundConfigurationTransform.FindChild( "referee" );
		if( refereeTransform != null )
		{
			Arena.instance.referee.transform.position = refereeTransform.position;
		}
		else
		{
			Arena.instance.referee.transform.position = Arena.instance.transform.position;
		}

		if( roundDef.gimmickConfigurationIds != null )
		{
			roundDef.gimmickConfigurationIds.Each( ( string gimmickConfigurationSpec ) =>
				{
					// Skip over "key1 = value1; key2 = value2; ...;" part of gimmick configuration spec (should only potentially apply to the final one)
					var gimmickArgs = new Dictionary<string, string>();

					var gimmickConfigurationId = ParseGimmickSpec( gimmickConfigurationSpec, gimmickArgs );


					Transform gimmickConfigurationTransform = GameObjectUtils.FindRecursively( arena.configurationPrefabs.transform, gimmickConfigurationId );

					if( gimmickConfigurationTransform == null )
					{
						// Indices are shown one-based for readability.
						Debug.LogErrorf( this, "({0}): Failed to find gimmick setup: {1} (for match={2}, bout={3}, round={4})", this, gimmickConfigurationId, roundDef.match + 1, roundDef.bout + 1, roundDef.round + 1 );
					}
					else
					{
						SetupGimmicks( match, gimmickConfigurationTransform, gimmickArgs );
					}
				} );
		}
	}

	public static string ParseGimmickSpec( string gimmickConfigurationSpec, Dictionary<string, string> gimmickArgs = null )
	{
		var gimmickConfigurationId = gimmickConfigurationSpec;

		// "id(k1=v1; k2=v2)" yields id and the bracketed text; a spec with no brackets is used
		// whole as the id.
		var m = Regex.Match( gimmickConfigurationSpec, @"([^\(]*)\(([^)]*)\)" );
		if( m.Success )
		{
			gimmickConfigurationId = m.Groups[ 1 ].ToString();

			if( gimmickArgs != null )
			{
				var gimmickArgsSpec = m.Groups[ 2 ].ToString();

				var gimmickArgsSpecPairs = Regex.Matches( gimmickArgsSpec, @"([^;]*) *= *([^;]*)" );
				foreach( System.Text.RegularExpressions.Match gimmickArgsSpecPair in gimmickArgsSpecPairs )
				{
					// A repeated key keeps its last value.
					gimmickArgs[ gimmickArgsSpecPair.Groups[ 1 ].ToString().Trim() ] = gimmickArgsSpecPair.Groups[ 2 ].ToString().Trim();
				}
			}
		}

		return gimmickConfigurationId;
	}


	/// <summary>
	/// Walks the whole hierarchy depth-first, so markers nested at any depth create gimmicks with
	/// the same arguments.
	/// </summary>
	public void SetupGimmicks( Match match, Transform gimmickConfigurationTransform, Dictionary<string, string> gimmickArgs )
	{
		for( int i = 0; i < gimmickConfigurationTransform.childCount; ++i )
		{
			var gimmickPrefab = gimmickConfigurationTransform.GetChild( i ).gameObject;
			var gimmickMarker = gimmickPrefab.GetComponent<GimmickMarker>();

			if( gimmickMarker != null )
			{
				gimmickMarker.CreateGimmick( Arena.instance, Match.instance, this, gimmickArgs );
			}

			SetupGimmicks( match, gimmickPrefab.transform, gimmickArgs );
		}
	}

	private Team MakeTeam( string name, int teamNum, string uid )
	{
		Team team = GameObjectUtils.InstantiateWithComponent<Team>( name );
		team.team = teamNum;
		team.uid = uid;
		return team;
	}

	public bool IsBossRound { get { return bossRound; } }
	public bool IsTutorialBout( int boutOrdinal ) { return boutDef.type == BoutType.Tutorial && boutDef.OrdinalInMatch() == boutOrdinal; }
	public bool IsTutorialBout() { return boutDef.type == BoutType.Tutorial; }
}
