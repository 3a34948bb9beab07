/*
 * Keeps one side's wrestlers in a list together with the side's pooled hit points. AddWrestler
 * adds each wrestler's maximum to the pool and subscribes to its health changes, so the pool
 * follows damage without polling. The lookup, counting and iteration helpers can be limited to
 * wrestlers that are not dead. The round-staging methods place wrestlers on numbered child
 * transforms. LeapToLeapDestinations then staggers their leap animations and calls onComplete once
 * every selected wrestler has landed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public class Team : MonoBehaviour
{
	public int team; // 1 or 2
	public string uid; // unique user ID in multiplay, null for NPC
	List<Wrestler> _wrestlers;


	public bool IsTeamOfRemotePlayer
	{
		get
		{
			// A null or empty uid gives false.
			return !string.IsNullOrEmpty(uid) && uid != Brameren.Dataset.userUniqueId;
		}
	}

	int _maxHitPoints;
	int _hitPoints;

	public int HitPoints
	{
		get { return _hitPoints; }
	}

	public int MaxHitPoints
	{
		get { return _maxHitPoints; }
	}

	// A Unity proprty making it possible to have
	// list even if it's not assigned in the inspector.
	// The inspector does not allow to attach attribytes on
	// plain properties so we have a selaratemebmer.
	List<Wrestler> wrestlers
	{
		get
		{
			// Created on first use, so every caller can count and add without a null check.
			if( _wrestlers == null )
			{
				_wrestlers = new List<Wrestler>();
			}
			return _wrestlers;
		}
	}


	public bool AllDead
	{
		get
		{
			// Reading wrestlers.Count first creates the list, so the direct _wrestlers index is
			// never reached while it is null. An empty team counts as all dead.
			for( var i = 0; i < wrestlers.Count; ++i )
			{
				if( !_wrestlers[i].dead )
					return false;
			}
			return true;
		}
	}


	public bool AnyDead
	{
		get
		{
			for( var i = 0; i < wrestlers.Count; ++i )
			{
				if( _wrestlers[i].dead )
					return true;
			}

			return false;
		}
	}




	// GM.MonoBehavour ---------------------

	void Start()
	{
		// empty
	}

	void Update()
	{
		// empty
	}



	// Class interface ---------------------


	public void AddWrestler( Wrestler w )
	{
		// Both totals grow by HPMax, so each wrestler is counted at full health. Two wrestlers
		// with HPMax 50 give 100/100, and a delta of -20 then leaves 80.
		wrestlers.Add( w );

		_maxHitPoints += w.health.HPMax;
		_hitPoints += w.health.HPMax;

		w.health.onHealthChanged += (wr, delta, msg) =>
		{
			_hitPoints += delta;
		};

		w.team = this;
		w.puck.SetPuckShape( team == 2 );
	}


	public Wrestler GetWrestler( int index, bool living = false )
	{
		// With living set, index counts only wrestlers that are not dead. For [dead, alive,
		// alive], index 1 returns the third entry, and null is returned if there are too few
		// living wrestlers.
		if( living )
		{
			for( var i = 0; i < wrestlers.Count; ++i )
			{
				if( !wrestlers[i].dead )
				{
					if( index == 0 )
						return wrestlers[i];

					index--;
				}
			}

			return null;
		}
		else
		{
			return wrestlers[index];
		}
	}



	public int GetWrestlerCount( bool living )
	{
		var res = wrestlers.Count;

		if( living )
		{
			for( var i = 0; i < wrestlers.Count; ++i )
			{
				if( _wrestlers[i].dead )
				{
					res--;
				}
			}
		}
		return res;
	}


	// Removes all wrestlers eg. for turnaugment.
	public void Clear()
	{
		// The list is emptied and the hit point totals are reset. The health handlers added in
		// AddWrestler stay in place.
		wrestlers.Clear();
		_maxHitPoints = 0;
		_hitPoints = 0;
	}




	[Button( "Dump" )]
	public bool debugDump;
	public void Dump()
	{
		Debug.Logf( this, "/({0}): Team mebers of team={1}", this, this );
		EachWrestler( false, ( Wrestler w ) =>
		{
			Debug.Logf( w, "/({0}): Team w={1} is {2}", this, w, w.dead ? "dead" : "alive" );
		} );
	}



	public Wrestler GetRandomWrestler( bool onlyLiving = true, Wrestler otherThanMe = null )
	{
		// Returning early for zero candidates, or for a lone candidate equal to otherThanMe, means
		// the retry loops below always have a valid pick to find.
		var wc = GetWrestlerCount( onlyLiving );
		if( wc == 0 )
		{
			Debug.LogErrorf( this, "No wrestlers to choose from in team {0}", team );
			return null;
		}

		if( wc == 1 && GetWrestler( 0, onlyLiving ) == otherThanMe )
		{
			// There's only one wrestler and it is in the same as otherThanMe
			return null;
		}

		int index;
		do
		{
			do
			{
				// Rejection sampling picks from the whole list and retries until the pick is
				// neither otherThanMe nor, when onlyLiving is set, dead.
				index = UnityEngine.Random.Range( 0, wrestlers.Count );
			}
			while( wrestlers[index] == otherThanMe );
		}
		while( onlyLiving && wrestlers[index].dead );


		return wrestlers[index];
	}


	public void EachWrestler( bool onlyLiving, Action<Wrestler> action )
	{
		for( var i = 0; i < wrestlers.Count; ++i )
		{
			// Entries that convert to false are skipped.
			if( !wrestlers[i] )
				continue;

			if( onlyLiving && wrestlers[i].dead )
				continue;
			action( wrestlers[i] );
		}
	}



	public Wrestler AnyWrestler( bool onlyLiving, Predicate<Wrestler> condition )
	{
		for( var i = 0; i < wrestlers.Count; ++i )
		{
			if( !wrestlers[i] )
				continue;

			if( onlyLiving && wrestlers[i].dead )
				continue;

			if( condition( wrestlers[i] ) )
			{
				return wrestlers[i];
			}
		}

		return null;
	}



	public void EachWrestler( bool onlyLiving, Action<Wrestler, int> action )
	{
		for( var i = 0; i < wrestlers.Count; ++i )
		{
			if( !wrestlers[i] )
				continue;

			if( onlyLiving && wrestlers[i].dead )
				continue;
			// i is the position in the full list, so skipped dead wrestlers still use up their
			// numbers.
			action( wrestlers[i], i );
		}
	}




	public void ApplyHeal( int amount )
	{
		if( _hitPoints < _maxHitPoints )
		{
			// Healing only raises the pool and is capped at the maximum, so 90/100 healed by 30
			// becomes 100/100.
			_hitPoints = Mathf.Min( _hitPoints + amount, _maxHitPoints );
		}
	}


	public void SetInPositions( string prefix, Transform roundConfigurationTransform )
	{
		EachWrestler( true, (Wrestler wrestler, int index ) =>
		{
			// index is 0 based, kids are one based
			var point = roundConfigurationTransform.FindChild( prefix + (index + 1) );

			wrestler.SetPosition( point.position );
			wrestler.velocity = Vector3.zero;

			if( wrestler.IsOutOfRing )
				wrestler.ReturnToRing();
		} );
	}


	public void SetLeapDestinations( string prefix, Transform roundConfigurationTransform )
	{
		Debug.Logf( this, "/({0}): prefix={1}, roundConfigurationTransform={2}", this, prefix, roundConfigurationTransform );

		var index = 0;
		EachWrestler( true, ( Wrestler wrestler, int ignored ) =>
		{
			// Unlike SetInPositions, this counter only advances for living wrestlers, so the
			// destinations are numbered 1, 2, 3 with no gaps.
			index++;

			// index is 0 based, kids are one based
			var point = roundConfigurationTransform.FindChild( prefix + index );
			wrestler.leapDestination = point.position;
			Debug.Logf( this, "/({0}): wrestler={1}, wrestler.leapDestination={2}", this, wrestler, wrestler.leapDestination );
		} );
	}


	public void LeapToLeapDestinations( float jumpDelay, float jumpInterval, PointToPointAnimation enterAnimation, PointToPointAnimation leapAnimation, bool bosses, bool others, Action onComplete )
	{
		// The counter starts at the living count. Excluded wrestlers are subtracted at once, and
		// each included wrestler subtracts one when its final leap ends. The polling at the end
		// waits for it to reach zero.
		var numLeftToLand = GetWrestlerCount( true );
		var index = 0;
		var wrestlerNum = 0;
		var wrestlerEntranceSpacing = 100;
		EachWrestler( true, (Wrestler w ) =>
		{
			if( (w.isBoss && !bosses) || (!w.isBoss && !others) )
			{
				numLeftToLand--;
				return;
			}

			w.SetLayer( LayerUtils.LayerDisposal );
			if( !w.isBoss )
				wrestlerNum++;
			var entranceNum = wrestlerNum;
			// index only advances for included wrestlers, so start times run jumpDelay, jumpDelay
			// + jumpInterval, and so on.
			EventUtils.CallAfter( jumpDelay + jumpInterval * index++, false, () =>
			{
				if( w )
				{
					// Do we have an enter animation? We won't have if we're just leaping
					// into the ring
					if( enterAnimation )
					{
						w.SendOutOfRing();

						// The position we are about to jump to:
						var p = Arena.instance.WrestlerLeapPoint( w );
						if( !w.isBoss )
							p += ( ( 1 - wrestlers.Count ) / 2f + entranceNum ) * wrestlerEntranceSpacing * Vector2.right;

						// Enter playing area
						enterAnimation.Perform( w, null, p, PointToPointAnimation.LayerRestorationType.None, () =>
						{
						}, ()=>
						{
							// Dive to position in scene
							Debug.Logf( this, "/({0}): Leaping to w.leapDestination={1}", this, w.leapDestination );
							leapAnimation.Perform( w, null, w.leapDestination, PointToPointAnimation.LayerRestorationType.None, () =>
							{
							}, () =>
							{
								w.ReturnToRing();
								w.SetLayer( LayerUtils.LayerDefault );
								numLeftToLand--;
							} );
						} );
					}
					else
					{
						// Dive to position in scene
						Debug.Logf( this, "/({0}): Leaping to w.leapDestination={1}", this, w.leapDestination );
						leapAnimation.Perform( w, null, w.leapDestination, PointToPointAnimation.LayerRestorationType.None, () =>
						{
						}, () =>
						{
							w.SetLayer( LayerUtils.LayerDefault );
							numLeftToLand--;
						} );
					}
				}
			} );
		} );


		// Checks the counter repeatedly and stops after it has called onComplete once.
		EventUtils.CallUntil( () =>
		{
			if( numLeftToLand == 0 )
			{
				onComplete();
				return true;
			}

			return false;
		} );
	}



	public void Cripple( bool leaveAllAlive = false )
	{
		bool first = true;

		EachWrestler( true, ( Wrestler w ) =>
		{
			// The first living wrestler, or every living one when leaveAllAlive is set, is damaged
			// down to 1 hit point. The rest take 100000 damage.
			if( first || leaveAllAlive )
			{
				first = false;
				w.health.ApplyDamageWithoutDiscounting( w.health.hitPoints - 1, null, false );
			}
			else
			{
				w.health.ApplyDamageWithoutDiscounting( 100000, null, false );
			}
		} );
	}
}
