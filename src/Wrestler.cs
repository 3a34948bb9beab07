using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A wrestler in the ring: the puck's body. Wraps its physics (counting changes for replays), takes
/// the player's drag or the AI's aim as a fling, runs bump and automated attacks, deals damage and
/// holds its abilities' contexts and the cookies other abilities leave on it.
/// </summary>
public class Wrestler : MonoBehaviour
{
	public enum DamageType
	{
		NonAttack,
		Bump,
		Ability,
		Boss
	}

	#region set on the prefab

	public BumpAttack bumpAttack;
	public ParticleSystem flingReleaseParticlePrefab;
	public float moveApproachAccelerationPower = 3000f;
	public float moveActuateAccelerationPower = 6000f;
	public float moveActuateBrakePower = 10f;
	public float pullForce = 3000f;

	#endregion

	public ParticleCache flingReleaseParticleCache;

	// Runtime references are properties so that nothing fills them as inspector fields.
	public Match match { get; private set; }
	public Team team { get; set; }
	public WrestlerDef def { get; private set; }
	public WrestlerCard card { get; private set; }
	public Tie tie { get; set; }
	public bool isAI { get; private set; }
	public bool isBoss { get; private set; }
	public bool isRemote { get; set; }
	public Vector3 leapDestination { get; set; }
	public bool hadBonusAttack { get; set; }

	public Action<Wrestler, Vector2, bool> onFling;
	public Action<Wrestler, Vector2, bool> onFlingOneShot;
	public Action<Wrestler> onFlingEnd;
	public Action onFlingEndOneShot;
	public Action onFlingCancel;
	public Action<Vector2> onPlannedFlingChanged;
	public Action<Collision2D> onCollision;
	public Action<Collider2D> onTrigger;
	public Action<Wrestler, bool> onSelectedChanged;
	public Action<Wrestler, bool> onCountdownActivatedChanged;
	public Action<Wrestler> onSelectedWithCountdownReady;
	public Action<Wrestler> onDestroy;
	public Action<WrestlerHealth.DamageMessage, Wrestler> onAdjustInflictedDamage;
	public Action<int> chargeChanged;
	public Action<int> turnsToMissChanged;

	IWrestlerStats stats;
	readonly List<AbilityDef> abilities = new List<AbilityDef>();
	readonly List<Ability.Context> abilityContexts = new List<Ability.Context>();
	readonly List<object> cookies = new List<object>();
	ConsumableBoost.Context consumableContext;

	Puck _puck;
	WrestlerHealth _health;
	Rigidbody2D _rigidbody;
	CircleCollider2D _physicsCollider;

	Vector2 plannedFling;
	AutomatedAttack.Enactment enactment;
	Action onEnactmentComplete;

	#region composition

	public Puck puck
	{
		get
		{
			if (!_puck)
			{
				_puck = GetComponentInChildren<Puck>(true);
			}
			return _puck;
		}
	}

	public WrestlerHealth health
	{
		get
		{
			if (!_health)
			{
				_health = GetComponent<WrestlerHealth>();
			}
			return _health;
		}
	}

	public new Rigidbody2D rigidbody
	{
		get
		{
			if (!_rigidbody)
			{
				_rigidbody = GetComponent<Rigidbody2D>();
			}
			return _rigidbody;
		}
	}

	public CircleCollider2D physicsCollider
	{
		get
		{
			if (!_physicsCollider)
			{
				_physicsCollider = GetComponent<CircleCollider2D>();
			}
			return _physicsCollider;
		}
	}

	public Team otherTeam
	{
		get { return team == null ? null : match.GetOtherTeam(team.team); }
	}

	public bool dead
	{
		get { return health.dead; }
	}

	#endregion

	#region stats

	public int attack { get { return stats.attack; } }
	public float constitution { get { return stats.constitution; } }
	public int speed { get { return stats.speed; } }
	public int chargeTime { get { return stats.chargeTime; } }
	public float mass { get { return rigidbody.mass; } }
	public float radius { get { return physicsCollider.radius; } }
	public float Size { get { return puck.Size; } }
	public float NormalSize { get { return stats.size; } }
	public float NormalMass { get { return stats.weight; } }

	public float chairPickupChance
	{
		get { return card != null && card.consumable != null ? card.consumable.chairsChance : 0f; }
	}

	public float heartPickupChance
	{
		get { return card != null && card.consumable != null ? card.consumable.heartsChance : 0f; }
	}

	#endregion

	#region factories

	public static Wrestler InstantiateFromDef(string defId, bool isAI, bool isBoss, GameObject prefab, Match match, int? chargeCount, int level)
	{
		WrestlerDef def = WrestlerDef.FindById(defId);
		Wrestler w = Instantiate(prefab).GetComponent<Wrestler>();
		w.name = def.id + "_" + def.nameEn;
		w.Configure(def, null, WrestlerDef.Stats.ForWrestlerLevel(def, level), match, isAI, isBoss);
		if (chargeCount.HasValue)
		{
			w.SetCharge(chargeCount.Value);
		}
		return w;
	}

	public static Wrestler InstantiatePlayerWrestlerFromCard(WrestlerCard card, Match match, GameObject prefab, bool isAI)
	{
		Wrestler w = Instantiate(prefab).GetComponent<Wrestler>();
		w.name = card.def.id + "_" + card.def.nameEn;
		w.Configure(card.def, card, card, match, isAI, false);
		if (card.consumable != null && card.consumable.consumablePrefab != null)
		{
			w.consumableContext = card.consumable.consumablePrefab.Initialise(w);
		}
		return w;
	}

	void Configure(WrestlerDef def, WrestlerCard card, IWrestlerStats stats, Match match, bool isAI, bool isBoss)
	{
		this.def = def;
		this.card = card;
		this.stats = stats;
		this.match = match;
		this.isAI = isAI;
		this.isBoss = isBoss;

		transform.SetParent(Arena.instance.wrestlers, false);
		puck.wrestler = this;
		puck.health = health;
		puck.Size = stats.size;
		physicsCollider.radius = stats.size / 2f;
		rigidbody.mass = stats.weight;
		rigidbody.drag = SingletonClass<DebugSettings>.instance.drag;
		SingletonClass<DebugSettings>.instance.FixMaterial(this);
		health.Initialise(stats, isBoss);
		health.onDeath += LeavePlay;

		if (flingReleaseParticlePrefab != null)
		{
			flingReleaseParticleCache = ParticleCache.CacheForPrefab(flingReleaseParticlePrefab, 2);
		}

		charge = stats.chargeTime;
		for (int i = 0; i < def.abilities.Length; ++i)
		{
			AbilityDef ability = def.abilities[i];
			abilities.Add(ability);
			Ability.Context context = ability.abilityPrefab.Initialise(this);
			abilityContexts.Add(context);
			CountdownAbility countdown = ability.abilityPrefab as CountdownAbility;
			if (countdown != null)
			{
				countdownAbility = countdown;
				countdownContext = context;
			}
		}
	}

	#endregion

	#region kinematics (changes are counted for replays)

	internal int damageInflictedOnOthers { get; private set; }

	public int velocitySeq { get; private set; }
	public int syncedVelocitySeq { get; set; }
	public bool dirtyDragMass { get; set; }
	public Vector2 lastVelocity { get; private set; }

	public Vector2 position
	{
		get { return transform.position; }
		set { SetPosition(value); }
	}

	public Vector3 position3
	{
		get { return transform.position; }
	}

	public Vector2 velocity
	{
		get { return rigidbody.velocity; }
		set
		{
			rigidbody.velocity = value;
			velocitySeq++;
		}
	}

	public void SetPosition(Vector2 p)
	{
		SetPosition(new Vector3(p.x, p.y, transform.position.z));
	}

	public void SetPosition(Vector3 p)
	{
		transform.position = p;
		rigidbody.position = p;
		velocitySeq++;
	}

	public void MoveTo(Vector2 p)
	{
		rigidbody.MovePosition(p);
		velocitySeq++;
	}

	public void TweenTo(Vector2 p, float time, Action onComplete)
	{
		StartCoroutine(Tween(time, (float t) => SetPosition(Vector2.Lerp(position, p, t)), onComplete));
	}

	public void TweenSizeTo(float size, float time, Action onComplete)
	{
		float from = Size;
		StartCoroutine(Tween(time, (float t) => SetSize(Mathf.Lerp(from, size, t)), onComplete));
	}

	/// <summary>
	/// Calls step with the fraction of time passed each fixed step; position tweens pass the current
	/// position as the start, so each step closes the remaining gap by that fraction.
	/// </summary>
	IEnumerator Tween(float time, Action<float> step, Action onComplete)
	{
		float start = Time.time;
		while (Time.time - start < time)
		{
			step((Time.time - start) / time);
			yield return new WaitForFixedUpdate();
		}
		step(1f);
		if (onComplete != null)
		{
			onComplete();
		}
	}

	void SetSize(float size)
	{
		puck.Size = size;
		physicsCollider.radius = size / 2f;
	}

	public void AddForce(Vector2 force)
	{
		AddForce(force, ForceMode2D.Force);
	}

	public void AddForce(Vector2 force, ForceMode2D mode)
	{
		rigidbody.AddForce(force, mode);
		velocitySeq++;
	}

	public void AddForceAtPosition(Vector2 force, Vector2 position)
	{
		rigidbody.AddForceAtPosition(force, position);
		velocitySeq++;
	}

	public void SetMass(float mass)
	{
		rigidbody.mass = mass;
		dirtyDragMass = true;
	}

	public void EnableDrag(bool enable)
	{
		rigidbody.drag = enable ? SingletonClass<DebugSettings>.instance.drag : 0f;
		dirtyDragMass = true;
	}

	/// <summary>
	/// Collisions with the ring (ropes, barriers) follow the arena layer.
	/// </summary>
	public void EnableArenaCollisions(bool enable)
	{
		Collider2D[] colliders = FindObjectsOfType<Collider2D>();
		for (int i = 0; i < colliders.Length; ++i)
		{
			if (colliders[i].gameObject.layer == LayerUtils.LayerArena)
			{
				Physics2D.IgnoreCollision(physicsCollider, colliders[i], !enable);
			}
		}
	}

	public void SetLayer(int layer)
	{
		gameObject.layer = layer;
	}

	#endregion

	#region turn and fling state

	public bool isActive { get; private set; }
	public bool flung { get; private set; }
	public bool usingCountdown { get; private set; }
	public bool lastFlingWasCountdown { get; private set; }
	public bool charmed { get; private set; }
	public int turnsToMiss { get; private set; }
	public bool reentering { get; private set; }
	public bool IsOutOfRing { get; private set; }
	public int charge { get; private set; }
	public CountdownAbility countdownAbility { get; private set; }
	Ability.Context countdownContext;
	public IBumpAttackState bumpAttackState { get; private set; }
	IBumpAttack runningBumpAttack;

	public bool bumpInProgress
	{
		get { return bumpAttackState != null; }
	}

	public bool IsDoingAutomatedAttack
	{
		get { return enactment != null; }
	}

	public bool moveInProgress
	{
		get { return bumpInProgress || IsDoingAutomatedAttack; }
	}

	public bool IsFlinging
	{
		get { return bumpInProgress; }
	}

	public bool hasLivingOpponents
	{
		get { return otherTeam != null && !otherTeam.AllDead; }
	}

	public bool hasCountdownAttack
	{
		get { return countdownAbility != null; }
	}

	public bool hasTurnbuckleAttack
	{
		get { return abilities.Exists(a => a.abilityPrefab.IsTurnbuckleAbility()); }
	}

	public IBumpAttack activeBumpAttack
	{
		get { return usingCountdown ? countdownAbility.bumpAttack : bumpAttack; }
	}

	Ability.Context activeAbilityContext
	{
		get { return usingCountdown ? countdownContext : null; }
	}

	public void Select(bool selected)
	{
		isActive = selected;
		flung = false;
		if (!selected && usingCountdown)
		{
			TogglePlayerCountdown(false);
		}
		puck.showActive = selected;
		puck.CheckHighlightActive();
		if (onSelectedChanged != null)
		{
			onSelectedChanged(this, selected);
		}
		if (selected && hasCountdownAttack && charge <= 0 && onSelectedWithCountdownReady != null)
		{
			onSelectedWithCountdownReady(this);
		}
	}

	/// <summary>
	/// Arms or disarms the countdown special; it can only be armed once the charge has run down.
	/// </summary>
	public void TogglePlayerCountdown(bool unused)
	{
		if (!usingCountdown && (!hasCountdownAttack || charge > 0))
		{
			return;
		}
		usingCountdown = !usingCountdown;
		if (usingCountdown)
		{
			puck.ShowCountdownActive(ParticleCache.CacheForPrefab(countdownAbility.activatedParticles, 2));
		}
		else
		{
			puck.HideCountdownActive();
		}
		CountdownActivatedChanged();
	}

	/// <summary>
	/// The AI arms its special without the puck's armed effect, which only a player's toggle shows.
	/// </summary>
	void ArmCountdown()
	{
		usingCountdown = true;
		CountdownActivatedChanged();
	}

	void CountdownActivatedChanged()
	{
		if (onCountdownActivatedChanged != null)
		{
			onCountdownActivatedChanged(this, usingCountdown);
		}
	}

	public void SetCharge(int charge)
	{
		this.charge = Mathf.Max(0, charge);
		if (chargeChanged != null)
		{
			chargeChanged(this.charge);
		}
	}

	public void IncreaseCharge()
	{
		SetCharge(charge + 1);
	}

	public void ReduceCharge()
	{
		SetCharge(charge - 1);
	}

	public bool MustSkipGo()
	{
		return turnsToMiss > 0;
	}

	/// <summary>
	/// Uses up one go to skip; the charm ends with the last one.
	/// </summary>
	public void SkipGo()
	{
		SetTurnsToMiss(turnsToMiss - 1);
	}

	public void ClearGoesToSkip()
	{
		SetTurnsToMiss(0);
	}

	public void CharmFor(int turns)
	{
		SetTurnsToMiss(turns);
	}

	void SetTurnsToMiss(int turns)
	{
		turnsToMiss = Mathf.Max(0, turns);
		charmed = turnsToMiss > 0;
		puck.ShowCharmedActive(charmed);
		if (turnsToMissChanged != null)
		{
			turnsToMissChanged(turnsToMiss);
		}
	}

	#endregion

	#region drag and fling

	/// <summary>
	/// Pulls the aim back by the drag; the fling goes the opposite way (slingshot).
	/// </summary>
	public void OnDrag(Vector2 delta)
	{
		if (flung || moveInProgress)
		{
			return;
		}
		plannedFling += delta;
		if (onPlannedFlingChanged != null)
		{
			onPlannedFlingChanged(plannedFling);
		}
	}

	/// <summary>
	/// Flings with the planned vector if it reaches out of the puck; a shorter drag cancels.
	/// </summary>
	public bool OnDragEnd(Vector2 screenPos)
	{
		if (plannedFling.magnitude <= radius)
		{
			CancelFling(true);
			return false;
		}
		Vector2 fling = plannedFling;
		plannedFling = Vector2.zero;
		OnFlung(fling, false);
		return true;
	}

	public void CancelFling(bool notify)
	{
		plannedFling = Vector2.zero;
		if (onPlannedFlingChanged != null)
		{
			onPlannedFlingChanged(plannedFling);
		}
		if (notify && onFlingCancel != null)
		{
			onFlingCancel();
		}
	}

	public void OnFlung(Vector2 flingVector, bool isRemoteEcho)
	{
		flung = true;
		lastFlingWasCountdown = usingCountdown;
		if (!isRemoteEcho && match.onFlingReady != null)
		{
			match.onFlingReady(this, flingVector);
		}
		if (onFling != null)
		{
			onFling(this, flingVector, isRemoteEcho);
		}
		if (match.onFlingStart != null)
		{
			match.onFlingStart(this, flingVector, isRemoteEcho);
		}
		if (flingReleaseParticleCache != null)
		{
			flingReleaseParticleCache.Spawn(position3, Quaternion.identity);
		}

		runningBumpAttack = activeBumpAttack;
		bumpAttackState = runningBumpAttack.StartAttack(this, flingVector, activeAbilityContext);
		puck.CheckHighlightActive();

		if (onFlingOneShot != null)
		{
			var oneShot = onFlingOneShot;
			onFlingOneShot = null;
			oneShot(this, flingVector, isRemoteEcho);
		}
	}

	/// <summary>
	/// The AI's turn (also autoplay and a debug remote player): the countdown special when ready,
	/// else a bump at the best target.
	/// </summary>
	public void AutoFling()
	{
		if (hasCountdownAttack && charge <= 0 && !usingCountdown)
		{
			ArmCountdown();
		}
		Vector2 fling = usingCountdown ? countdownAbility.GetFlingVector(this) : FindFlingVectorForBumpAttack();
		AnimateArrow(fling, () => OnFlung(fling, false), "AutoFling");
	}

	/// <summary>
	/// Shows the aim growing to the fling vector over a short time, then calls onComplete.
	/// </summary>
	public void AnimateArrow(Vector2 flingVector, Action onComplete, string reason)
	{
		const float ARROW_TIME = 0.5f;
		StartCoroutine(Tween(ARROW_TIME, (float t) => {
			plannedFling = flingVector * t;
			if (onPlannedFlingChanged != null)
			{
				onPlannedFlingChanged(plannedFling);
			}
		}, () => {
			plannedFling = Vector2.zero;
			onComplete();
		}));
	}

	/// <summary>
	/// Aims the slingshot, at full drag, at the most desirable wrestler: the damage it would take
	/// (enemies) plus what the attacker's abilities and the target's own abilities add; the nearest
	/// wins a tie, and with nobody worth it the nearest enemy is the target.
	/// </summary>
	public Vector2 FindFlingVectorForBumpAttack()
	{
		Wrestler best = null;
		float bestScore = 0;
		float bestDistance = float.MaxValue;
		match.EachWrestler(true, (Wrestler w) => {
			if (w == this)
			{
				return;
			}
			float score = CanAttack(w) ? attack : 0;
			EachAbility((Ability a) => { score += a.GetTargetDesirabilityAdjustment(this, w); });
			w.EachAbility((Ability a) => { score += a.GetTargetAbilityHolderDesirabilityAdjustment(this, w); });
			float distance = (w.position - position).magnitude;
			if (score > bestScore || (best != null && score == bestScore && distance < bestDistance))
			{
				best = w;
				bestScore = score;
				bestDistance = distance;
			}
		});
		if (best == null)
		{
			best = AutomatedAttack.FindClosestTarget(this);
		}
		Vector2 direction = best != null ? (best.position - position).normalized : Vector2.up;
		// The drag length at which StandardBumpAttack reaches full speed and energy.
		return -direction * 20 * 14f;
	}

	void EachAbility(Action<Ability> action)
	{
		for (int i = 0; i < abilityContexts.Count; ++i)
		{
			action(abilityContexts[i].ability);
		}
	}

	public bool Boost(float factor)
	{
		return bumpAttackState != null && runningBumpAttack.Boost(bumpAttackState, factor);
	}

	public void AdjustInProgressBumpDamage(float factor)
	{
		if (bumpAttackState != null)
		{
			runningBumpAttack.AdjustDamage(bumpAttackState, factor);
		}
	}

	public void CancelAttack()
	{
		if (bumpAttackState != null)
		{
			runningBumpAttack.Abort(bumpAttackState);
			EndFling();
		}
		if (enactment != null)
		{
			enactment.Abort();
		}
	}

	void EndFling()
	{
		bumpAttackState = null;
		runningBumpAttack = null;
		puck.CheckHighlightActive();
		if (onFlingEnd != null)
		{
			onFlingEnd(this);
		}
		if (onFlingEndOneShot != null)
		{
			var oneShot = onFlingEndOneShot;
			onFlingEndOneShot = null;
			oneShot();
		}
		if (match.onFlingEnd != null)
		{
			match.onFlingEnd(this);
		}
	}

	void FixedUpdate()
	{
		if (bumpAttackState != null && !runningBumpAttack.UpdateState(bumpAttackState))
		{
			EndFling();
		}
		if (enactment != null && !enactment.Update())
		{
			enactment = null;
			Action complete = onEnactmentComplete;
			onEnactmentComplete = null;
			if (complete != null)
			{
				complete();
			}
		}
		lastVelocity = rigidbody.velocity;
	}

	/// <summary>
	/// Replay overwrites state from the recording, so no attack of this wrestler may run on.
	/// </summary>
	public void PrepareReplay()
	{
		CancelAttack();
		plannedFling = Vector2.zero;
	}

	#endregion

	#region collisions

	void OnCollisionEnter2D(Collision2D collision)
	{
		if (onCollision != null)
		{
			onCollision(collision);
		}
		if (bumpAttackState != null && isActive)
		{
			var state = bumpAttackState;
			var attack = runningBumpAttack;
			EachOtherWrestler(collision, (Wrestler other) => {
				attack.HandleCollision(state, this, other, collision);
				// Bump abilities fire both ways on each contact.
				TriggerBumpAbilities(other);
				other.TriggerBumpAbilities(this);
			});
		}
	}

	void OnTriggerEnter2D(Collider2D other)
	{
		if (onTrigger != null)
		{
			onTrigger(other);
		}
	}

	void OnDestroy()
	{
		if (onDestroy != null)
		{
			onDestroy(this);
		}
	}

	public void EachOtherWrestler(Collision2D collision, Action<Wrestler> action)
	{
		Wrestler other = collision.gameObject.GetComponent<Wrestler>();
		if (other != null && other != this)
		{
			action(other);
		}
	}

	public static void IfWrestler(Collider2D collider, Action<Wrestler> action)
	{
		Wrestler w = collider.GetComponent<Wrestler>();
		if (w == null && collider.attachedRigidbody != null)
		{
			w = collider.attachedRigidbody.GetComponent<Wrestler>();
		}
		if (w != null)
		{
			action(w);
		}
	}

	public static void EachWrestlerInRange(Vector3 centre, float range, Action<Wrestler> action)
	{
		Match.instance.EachWrestler(true, (Wrestler w) => {
			if ((w.position3 - centre).magnitude - w.radius <= range)
			{
				action(w);
			}
		});
	}

	public static Wrestler FindWrestlerInRange(Vector3 centre, float range, Team team)
	{
		Wrestler found = null;
		EachWrestlerInRange(centre, range, (Wrestler w) => {
			if (found == null && w.team == team)
			{
				found = w;
			}
		});
		return found;
	}

	public void EachTargetInRange(Vector2 centre, float range, Action<Wrestler> action)
	{
		EachWrestlerInRange(centre, range, (Wrestler w) => {
			if (CanAttack(w))
			{
				action(w);
			}
		});
	}

	/// <summary>
	/// Hitting a wrestler at rest, the attacker glances off along the contact tangent on the side
	/// it was already heading, keeping its speed.
	/// </summary>
	public static Vector2 GetOutgoingDirectionForCollisionWithStationary(Vector2 velocity, Vector2 normal)
	{
		Vector2 tangent = new Vector2(-normal.y, normal.x);
		if (Vector2.Dot(tangent, velocity) < 0)
		{
			tangent = -tangent;
		}
		return tangent * velocity.magnitude;
	}

	/// <summary>
	/// True when nothing on the mask lies between this wrestler and the target (ignoring the target,
	/// this wrestler and the given collider).
	/// </summary>
	public bool HasPathTo(GameObject target, int layerMask, Collider2D ignore = null, bool ignoreTriggers = false)
	{
		Vector2 to = target.transform.position;
		RaycastHit2D[] hits = Physics2D.CircleCastAll(position, radius, to - position, (to - position).magnitude, layerMask);
		for (int i = 0; i < hits.Length; ++i)
		{
			Collider2D c = hits[i].collider;
			if (c.gameObject == target || c.gameObject == gameObject || c == ignore || (ignoreTriggers && c.isTrigger))
			{
				continue;
			}
			return false;
		}
		return true;
	}

	/// <summary>
	/// Follows a straight path from this wrestler, bouncing off what it hits, and reports each
	/// segment with the collider and wrestler at its end (null at the end of the distance).
	/// </summary>
	public void CalculatePath(Vector2 direction, float maxDistance, int maxCollisions, Action<Vector3, Vector3, Collider2D, Wrestler> onSegment)
	{
		Vector2 start = position;
		float left = maxDistance;
		for (int n = 0; n <= maxCollisions && left > 0; ++n)
		{
			RaycastHit2D hit = default(RaycastHit2D);
			RaycastHit2D[] hits = Physics2D.CircleCastAll(start, radius, direction, left, ObstructionMask);
			for (int i = 0; i < hits.Length; ++i)
			{
				if (hits[i].collider.gameObject != gameObject && !hits[i].collider.isTrigger && hits[i].distance > 0)
				{
					hit = hits[i];
					break;
				}
			}
			if (hit.collider == null)
			{
				onSegment(start, start + direction * left, null, null);
				return;
			}
			Vector2 end = start + direction * hit.distance;
			onSegment(start, end, hit.collider, hit.collider.GetComponent<Wrestler>());
			left -= hit.distance;
			direction = Vector2.Reflect(direction, hit.normal);
			start = end;
		}
	}

	static int ObstructionMask
	{
		get { return (1 << LayerUtils.LayerDefault) | (1 << LayerUtils.LayerArena); }
	}

	#endregion

	#region damage

	/// <summary>
	/// An attacker hits the other side; a charmed one turns on its own team.
	/// </summary>
	public bool CanAttack(Wrestler target)
	{
		if (target == null || (charmed ? target.team != team : target.team == team))
		{
			return false;
		}
		return !target.abilityContexts.Exists(c => c.PreventAttack(this));
	}

	public void Hurt(Wrestler target, WrestlerHealth.DamageMessage msg, float fraction = 1f)
	{
		if (!CanAttack(target))
		{
			return;
		}
		msg.amount = attack * fraction;
		if (onAdjustInflictedDamage != null)
		{
			onAdjustInflictedDamage(msg, target);
		}
		target.health.ApplyDamage(msg);
	}

	public void ApplyBumpPain(Wrestler target, StandardBumpAttack attack, AudioSequence audio, Vector3 direction, float damageMultiplier)
	{
		WrestlerHealth.DamageMessage msg = WrestlerHealth.DamageMessage.GetFromPool();
		msg.Initialise(attack, this, DamageType.Bump, 0, audio, false, true, activeAbilityContext, direction);
		Hurt(target, msg, damageMultiplier);
		msg.ReturnToPool();
	}

	public void RecordDamageInflictedOnOthers(WrestlerHealth.DamageMessage msg)
	{
		damageInflictedOnOthers += (int)msg.amount;
	}

	public void RegisterBumpHit()
	{
		Arena.instance.hitCount.IncrementHits();
	}

	public void RegisterKO()
	{
		match.OnKnockOut(this);
	}

	/// <summary>
	/// Runs the bump effect of each of this wrestler's abilities that is ready for a bump with other.
	/// </summary>
	public void TriggerBumpAbilities(Wrestler other)
	{
		for (int i = 0; i < abilityContexts.Count; ++i)
		{
			Ability.Context c = abilityContexts[i];
			if (c.ability.HasBumpEffect && c.EligibleForBump())
			{
				c.TriggerBumpEffect(other);
			}
		}
	}

	public void PerformInstantAttack(InstantAttack attack, Ability.Context abilityContext)
	{
		attack.PerformAttack(this, DamageType.Ability, abilityContext);
	}

	/// <summary>
	/// Dives from a turnbuckle at the target (or the best one the attack finds) and returns who it
	/// went for.
	/// </summary>
	public Wrestler PerformAerial(TurnbuckleAttack attack, Ability.Context abilityContext, Wrestler target, Action<Wrestler> onComplete)
	{
		if (target == null)
		{
			Wrestler[] found = new Wrestler[1];
			int n;
			attack.FindBestTargets(this, found, 1, out n);
			target = n > 0 ? found[0] : null;
		}
		Wrestler t = target;
		DoAutomatedAttack(attack, abilityContext, DamageType.Ability, target, null, () => onComplete(t));
		return target;
	}

	public AutomatedAttack.Enactment DoAutomatedAttack(AutomatedAttack attack, Ability.Context abilityContext, DamageType damageType, Action onComplete)
	{
		Wrestler[] targets = new Wrestler[2];
		int n;
		if (!attack.FindBestTargets(this, targets, targets.Length, out n))
		{
			onComplete();
			return null;
		}
		return StartEnactment(attack.Enact(this, damageType, targets, n, abilityContext, onComplete));
	}

	public AutomatedAttack.Enactment DoAutomatedAttack(AutomatedAttack attack, Ability.Context abilityContext, DamageType damageType, Wrestler target0, Wrestler target1, Action onComplete)
	{
		Wrestler[] targets = { target0, target1 };
		int n = target1 != null ? 2 : target0 != null ? 1 : 0;
		return StartEnactment(attack.Enact(this, damageType, targets, n, abilityContext, onComplete));
	}

	AutomatedAttack.Enactment StartEnactment(AutomatedAttack.Enactment e)
	{
		enactment = e;
		return e;
	}

	/// <summary>
	/// Landing on breakable barriers breaks them.
	/// </summary>
	public void DestroyNearbyBoxes()
	{
		Collider2D[] near = Physics2D.OverlapCircleAll(position, radius, 1 << LayerUtils.LayerArena);
		for (int i = 0; i < near.Length; ++i)
		{
			BreakableBarrier barrier = near[i].GetComponent<BreakableBarrier>();
			if (barrier != null)
			{
				barrier.Obliterate(position);
			}
		}
	}

	public ParticleSystem AddTrail(ParticleSystem prefab)
	{
		if (prefab == null)
		{
			return null;
		}
		ParticleSystem trail = ParticleCache.CacheForPrefab(prefab, 4).Spawn(position3, Quaternion.identity, false);
		if (trail != null)
		{
			trail.transform.SetParent(transform, true);
		}
		return trail;
	}

	public void DisableTrail(ParticleSystem prefab, ParticleSystem trail)
	{
		if (prefab != null && trail != null)
		{
			ParticleCache.CacheForPrefab(prefab, 4).Recycle(trail);
		}
	}

	#endregion

	#region abilities and cookies

	public AbilityDef[] GetAbilities()
	{
		return abilities.ToArray();
	}

	public Ability.Context GetAbilityContext(AbilityType type)
	{
		return abilityContexts.Find(c => c.ability.AbilityType == type);
	}

	public void AddCookie(object cookie)
	{
		cookies.Add(cookie);
	}

	public T FindCookie<T>() where T : class
	{
		for (int i = 0; i < cookies.Count; ++i)
		{
			T cookie = cookies[i] as T;
			if (cookie != null)
			{
				return cookie;
			}
		}
		return null;
	}

	#endregion

	#region ring in and out, life

	public void SendOutOfRing()
	{
		IsOutOfRing = true;
		transform.SetParent(Arena.instance.outOfRingWrestlers, true);
	}

	public void ReturnToRing()
	{
		IsOutOfRing = false;
		transform.SetParent(Arena.instance.wrestlers, true);
	}

	/// <summary>
	/// Comes back into the ring (after a knock-out and continue, or hiding) with the puck's reentry
	/// animation, landing on its leap destination.
	/// </summary>
	public void ReenterRing(Action onComplete = null)
	{
		reentering = true;
		puck.onReenteredOneShot += () => {
			reentering = false;
			SetPosition(leapDestination);
			ReturnToRing();
			if (onComplete != null)
			{
				onComplete();
			}
		};
		puck.ReenterLeft();
	}

	/// <summary>
	/// A knocked-out wrestler leaves play: nothing touches it until it re-enters the ring, when the
	/// puck puts its layer and collider back (Puck.OnReentryComplete).
	/// </summary>
	void LeavePlay()
	{
		SetLayer(LayerUtils.LayerDisposal);
		physicsCollider.enabled = false;
	}

	public void MakeNotDead()
	{
		health.dead = false;
		puck.MakeNotDead();
	}

	/// <summary>
	/// Replay sync found this wrestler without hit points but alive: it is made dead without the
	/// death's events.
	/// </summary>
	public void CeaseToHaveEverExisted()
	{
		CancelAttack();
		health.dead = true;
		puck.CeaseToHaveEverExisted();
	}

	#endregion

	public override string ToString()
	{
		return name;
	}
}
