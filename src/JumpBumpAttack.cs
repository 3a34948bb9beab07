/*
 * Performs a jump attack: a fling vector becomes a landing point on the opposite side, scaled and
 * pulled back toward the arena, and the wrestler is animated there. When the animation triggers,
 * each attackable live wrestler overlapping the landing spot takes damage scaled by the state's
 * multiplier. On impact the wrestler is snapped to the target and the state is marked complete,
 * which ends UpdateState. Each jump is recorded with the wrestler id and resolved target, and
 * replay re-enters TriggerAttack on the next frame without recomputing the target.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.Assertions;

public class JumpBumpAttack : BumpAttack
{
	public PointToPointAnimation p2pAnimation;
	public AudioSequence landAudioSequence;
	public AudioSequence bumpAudioSequence;
	public AudioSequence startAudioSequence;
	public float distanceFactor = 1.3f;

	/// <summary>
	/// Recorded event that holds everything needed to repeat one jump: the wrestler's registry id
	/// and the landing point already resolved.
	/// </summary>
	public class TriggerJumpEventData : RecordedTurn.EventData
	{
		public int wrestlerIdentifier;
		public Vector3 targetPosition;

		public TriggerJumpEventData(RecordingContext context, Wrestler wrestler, Vector3 targetPosition) : base(context)
		{
			this.wrestlerIdentifier = context.registry.GetId(wrestler);
			this.targetPosition = targetPosition;

			// Adds one to the inherited frame value stored for this event.
			frame++;
		}

		public TriggerJumpEventData(BinaryReader readFrom) : base(readFrom)
		{
			wrestlerIdentifier = readFrom.ReadInt32();
			// Reads in the same order Serialize writes, id then a 2D target. The Vector2 widens to
			// a Vector3 with z set to zero.
			targetPosition = readFrom.ReadVector2();
		}

		public override SerializedDataType DataType
		{
			get
			{
				return GetSerializedDataType();
			}
		}

		public static SerializedDataType GetSerializedDataType()
		{
			return SerializedDataType.TriggerJump;
		}

		public override void Serialize(BinaryWriter writeTo)
		{
			base.Serialize(writeTo);
			writeTo.Write(wrestlerIdentifier);
			// Only x and y are written, so any z on the target is not kept.
			writeTo.Write((Vector2)targetPosition);
		}

		public override void Replay(ReplayContext context)
		{
			// The casts below throw if the wrestler's JumpAttack context or its bumpAttack is of
			// another type.
			var wrestler = context.registry.Get<Wrestler>(wrestlerIdentifier);
			var abilityContext = (JumpAttack.JumpAttackContext)wrestler.GetAbilityContext(AbilityType.JumpAttack);
			var ja = abilityContext.derivedAbility;
			JumpBumpAttack jba = (JumpBumpAttack)ja.bumpAttack;

			// The attack is deferred with CallNextFrame rather than run inside Replay itself.
			EventUtils.CallNextFrame(delegate
			{
				jba.TriggerAttack(wrestler, targetPosition, abilityContext);
			});
		}

		public override string ToString()
		{
			return string.Format("[TriggerJumpEventData: wrestlerIdentifier={0}, targetPosition={1}, base={2}]", wrestlerIdentifier, targetPosition, base.ToString());
		}
	};


    /// <summary>
    /// Maps a fling vector to a landing point opposite its direction. Vectors longer than 280 (the
    /// square root of 70*70*16) are cut to 280 before scaling. With the default factor 1.3, a fling
    /// of (300, 0) becomes (280, 0), giving a target 364 units behind the attacker in x.
    /// </summary>
    public Vector3 TargetPositionForFlingVector(Wrestler attacker, Vector2 flingVector)
    {
        float distanceFactor = this.distanceFactor;

        if (flingVector.sqrMagnitude > 70 * 70 * 16)
            flingVector = flingVector.normalized * 70 * 4f;

        Vector3 target = attacker.position - flingVector * distanceFactor;

        if (!Arena.instance.IsInBounds(target))
        {
            // Don't "teleport" to a new location. Restrict ourselves
            // to the edge of the arena so that the jump animation feels more natural.

            Bounds bounds = Arena.instance.GetPlayArea();
            // Stretching the bounds along z to half the float extremes makes the ray test depend only
            // on x and y, while keeping the size finite.
            bounds.Encapsulate(new Vector3(bounds.min.x, bounds.min.y, float.MaxValue * 0.5f));
            bounds.Encapsulate(new Vector3(bounds.min.x, bounds.min.y, float.MinValue * 0.5f));
            // Casting the direction to Vector2 before normalising drops z, so the ray stays in the
            // x-y plane.
            Ray ray = new Ray(attacker.position3, ((Vector2)(attacker.position3 - target)).normalized);
            float dist;
            if (bounds.IntersectRay(ray, out dist))
            {
                // On a hit, the target becomes the point 30 units short of the reported distance
                // along the ray. With no hit, the out-of-bounds target is kept.
                target = ray.GetPoint(dist - 30f);
            }

        }

        return target;
    }

    public override float MaxSpeed(Wrestler attacker)
    {
        // Reports zero. The jump moves the wrestler through p2pAnimation and SetPosition, not
        // through a speed.
        return 0f;
    }

    /// <summary>
    /// Inverse of the scaling in TargetPositionForFlingVector, without its length cap or bounds
    /// check. With the attacker at (0,0), a target of (130,0) and factor 1.3, this gives (-100,0),
    /// which maps back to (130,0).
    /// </summary>
    public Vector2 FlingVectorForTarget(Wrestler attacker, Vector2 pos)
    {
        return (attacker.position - pos) / distanceFactor;
    }

    public float GetRange()
    {
        // The farthest landing distance before bounds clamping: 280 times distanceFactor, or 364
        // with the default.
        return 70 * 4 * distanceFactor;
    }

	public override IBumpAttackState StartAttack(Wrestler attacker, Vector2 flingVector, Ability.Context abilityContext)
	{
		// Start audio plays only on this path. Replay calls TriggerAttack directly.
		startAudioSequence.Play(attacker);

		Vector3 target = TargetPositionForFlingVector(attacker, flingVector);
		return TriggerAttack(attacker, target, abilityContext);
	}

	private State TriggerAttack(Wrestler attacker, Vector3 targetPosition, Ability.Context abilityContext)
	{
		State s = new State(attacker, abilityContext);
		PerformAttack(attacker, s, targetPosition);

		// The resolved target is recorded rather than the fling vector, so replay lands on the
		// same spot even if the arena bounds would clamp it differently.
		Match.instance.replayController.IfRecording((recordingContext) => new TriggerJumpEventData(recordingContext, attacker, targetPosition));
		return s;
	}

	private void PerformAttack(Wrestler attacker, State state, Vector3 targetPosition)
	{
		// The attacker stays on LayerDisposal for the whole jump and is put back on LayerDefault
		// in the trigger callback.
		attacker.SetLayer(LayerUtils.LayerDisposal);

		this.p2pAnimation.Perform(attacker, null, targetPosition,
            PointToPointAnimation.LayerRestorationType.Default, delegate //Trigger
		{
        //Apply bump damage to anything near the destination
        Collider2D[] contracts = Physics2D.OverlapCircleAll(targetPosition, attacker.radius, 1 << LayerUtils.LayerDefault);

			// The overlap mask covers only LayerDefault, and the attacker is still on
			// LayerDisposal here. Each message is taken from the pool, used for one hit and
			// returned.
			foreach (var c in contracts)
			{
				Wrestler w = c.GetComponent<Wrestler>();

				if (w != null)
				{
					if (attacker.CanAttack(w) && !w.dead)
					{
						WrestlerHealth.DamageMessage dms = WrestlerHealth.DamageMessage.GetFromPool();
						dms.Initialise(this, attacker, Wrestler.DamageType.Ability, 0, this.bumpAudioSequence, false, false, state.abilityContext);
						// Base damage is 0 in the message; the amount comes from
						// state.damageMultiplier, which AdjustDamage may have changed.
						attacker.Hurt(w, dms, state.damageMultiplier);
						dms.ReturnToPool();
					}
				}
			}

			attacker.DestroyNearbyBoxes();
			if (landAudioSequence)
			{
				landAudioSequence.Play(attacker);
			}

			if (attacker)
			{
				attacker.SetLayer(LayerUtils.LayerDefault);
			}

		}, delegate //Impact
		{
			attacker.puck.height = attacker.puck.normalHeight;
			attacker.puck.transform.localScale = Vector3.one;
			attacker.puck.transform.rotation = Quaternion.identity;
			attacker.SetPosition(targetPosition);

			// Setting this flag is what makes UpdateState return false and end the attack.
			state._complete = true;
		});
    }


	public override bool UpdateState(IBumpAttackState istate)
	{
		var state = (State)istate;
		return !state._complete;
	}

	public override void Abort(IBumpAttackState istate)
	{
	}

	public override bool Boost(IBumpAttackState istate, float factor)
	{
		return false;
	}

	public override bool AdjustDamage(IBumpAttackState istate, float factor)
	{
		var jstate = (State)istate;
		// Factors compound across calls: 1.5 applied twice gives 2.25.
		jstate.damageMultiplier *= factor;
		return true;
	}

	private class State : IBumpAttackState
	{
		public Wrestler Attacker { get; private set; }
		public Action<Wrestler, Wrestler, Collision2D> onBump { get; set; }

		public bool _complete;
		public Ability.Context abilityContext;

		/// <summary>
		/// Starts at 1 and is changed only by AdjustDamage.
		/// </summary>
		public float damageMultiplier = 1;

		public float BoostLevel
		{
			get { return 1; }
		}

		public State(Wrestler attacker, Ability.Context abilityContext)
		{
			Attacker = attacker;
			this.abilityContext = abilityContext;
		}
	}
}
