/*
 * Tracks a wrestler's hit points and turns incoming damage and heals into hit-point changes,
 * on-screen numbers, particles, audio and events. DamageMessage.Hurt borrows a pooled message,
 * passes it to the attacker's Hurt with the target, then returns it to the pool. ApplyDamage
 * scales the message amount by AoE, AI and ability multipliers, lets listeners adjust it and
 * records statistics. It then calls ApplyDamageWithoutDiscounting, which applies the loss and
 * raises onHealthChanged and onDeath. During a replay, only calls flagged fromReplay change hit
 * points. Heals are capped at HPMax and pick a particle prefab by the healed fraction.
 */
using System;
using UnityEngine;


public class WrestlerHealth : MonoBehaviour
{
    /// <summary>
    /// Pool shared through one static instance. Initialise resets the fields to defaults but leaves
    /// direction, which DamageMessage.Initialise overwrites.
    /// </summary>
    public class DamageMessagePoolHandler : PoolHandlerBase<DamageMessage>
    {
        private static DamageMessagePoolHandler _instance = new DamageMessagePoolHandler();
        public static DamageMessagePoolHandler instance
        {
            get { return _instance; }
        }

        protected override void Initialise(DamageMessage obj)
        {
            obj.amount = 0;
            obj.attacker = null;
            obj.attack = null;
            obj.damageType = Wrestler.DamageType.NonAttack;
            obj.attackIdx = 0;
            obj.impactAudio = null;
            obj.isAoE = false;
            obj.attackPos = null;
            obj.abilityContext = null;
        }

        protected override DamageMessage Create()
        {
            return new DamageMessage();
        }
    }

    /// <summary>
    /// Mutable damage record passed from attacker to target. ApplyDamage rewrites amount as
    /// multipliers apply, so it holds the final damage afterwards.
    /// </summary>
    public class DamageMessage
    {
        public float amount;
        public Wrestler attacker;
        public IAttack attack;
        public Wrestler.DamageType damageType;
        public int attackIdx;
        public AudioSequence impactAudio;
        public bool isAoE;
        public Vector3? direction;
        public Vector3? attackPos;
        public Ability.Context abilityContext;

        public void ReturnToPool()
        {
            DamageMessagePoolHandler.instance.ReleaseObject(this);
        }

        public static DamageMessage GetFromPool()
        {
            return DamageMessagePoolHandler.instance.GetObject();
        }

        /// <summary>
        /// Leaves amount untouched for the caller to fill, and clears attackPos so the hit position
        /// is recomputed from the wrestlers' positions.
        /// </summary>
        public void Initialise(IAttack attack, Wrestler attacker, Wrestler.DamageType damageType, int attackIdx, AudioSequence impactAudio, bool isAoE, bool isBump, Ability.Context abilityContext, Vector3? direction = null)
        {
            this.attack = attack;
            this.attacker = attacker;
            this.damageType = damageType;
            this.attackIdx = attackIdx;
            this.impactAudio = impactAudio;
            this.isAoE = isAoE;
            this.direction = direction;
            this.abilityContext = abilityContext;

            attackPos = null; //reset
        }


        /// <summary>
        /// The message lives only for the duration of attacker.Hurt and returns to the pool right
        /// after, so no reference to it may be kept past that call.
        /// </summary>
        public static void Hurt(IAttack attack, Wrestler attacker, Wrestler target, float attackFraction, Wrestler.DamageType damageType, int attackIdx, AudioSequence impactAudio, bool isAoE, bool isBump, Ability.Context abilityContext, Vector3? direction = null)
        {
            DamageMessage msg = DamageMessage.GetFromPool();
            msg.Initialise(attack, attacker, damageType, attackIdx, impactAudio, isAoE, isBump, abilityContext, direction);

            attacker.Hurt(target, msg, attackFraction);

            msg.ReturnToPool();
        }
    }

    /// <summary>
    /// Damage numbers appear one world unit above the wrestler.
    /// </summary>
    static readonly Vector2 DAMAGE_INDICATOR_OFFSET = new Vector2(0f, 1f);

    public Action<WrestlerHealth, int, DamageMessage> onHealthChanged;
    public Action onDeath;

    public GameObject[] healResponseParticlePrefabs;
    /// <summary>
    /// The index chosen in ApplyHeal can equal this array's length, so healResponseParticlePrefabs
    /// needs one more entry than there are thresholds.
    /// </summary>
    public float[] healResponseThresholds;

    private Wrestler _wrestler;

    public int HPMax = 100;
    public int HPMaxUnboosted = 100; // Max health before buffs
    private int _hitPoints = 100;
    public int hitPoints
    {
        get { return _hitPoints; }
    }

    public Team team
    {
        get { return wrestler.team; }
    }

    public bool dead { get; set; }
    public float DamageZoneDistance { get; set; }
    public Action<Wrestler, DamageMessage> onAdjustDamage;

	/// <summary>
	/// Fetched on first use and cached; Unity's bool check refetches it if the cached component was
	/// destroyed.
	/// </summary>
	public Wrestler wrestler 
	{
		get
		{
			if(!_wrestler)
			{
				_wrestler = GetComponent<Wrestler>();	
			}
			
			return _wrestler;
		}
	}
	
	void Awake()
	{
        // When the puck reports a resurrection, the wrestler is brought back through MakeNotDead.
        wrestler.puck.onResurrected += () =>
        {
            wrestler.MakeNotDead();
        };
	}

    #region Debug
    [Button("Dump", null, null)]
    public bool debugDump = false;
    [Button("Die", null, null)]
    public bool debugDie = false;
    [Button("FullHealth", null, null)]
    public bool debugFullHealth = false;
    [Button("MinHealth", null, null)]
    public bool debugMinHealth = false;
    [Button("SuperHealth", null, null)]
    public bool debugSuperHealth = false;
    [Button("TakeBigHit", null, null)]
    public bool debugTakeBigHit = false;
    [Button("TakeSmallHit", null, null)]
    public bool debugTakeSmallHit = false;

    public void Dump()
    {
        Debug.Logf(this, "({0}): HPMax={1}, _hitPoints={2}", this, HPMax, _hitPoints);
    }
    /// <summary>
    /// Deals exactly the remaining hit points through the normal path, so death events fire.
    /// </summary>
    public void Die()
    {
        ApplyDamageWithoutDiscounting(_hitPoints, null);
    }
    public void FullHealth()
    {
        ApplyHeal(HPMax, null);
    }
    public void MinHealth()
    {
        // Leaves exactly one hit point.
        ApplyDamageWithoutDiscounting(_hitPoints - 1, null);
    }
    public void SuperHealth()
    {
        // Sets the value directly with no events; since this exceeds HPMax, ApplyHeal adds nothing
        // until hit points fall below HPMax.
        _hitPoints = 100000000;
    }
    public void TakeBigHit()
    {
        // With HPMax 120 this deals 40; TakeSmallHit deals 10.
        ApplyDamageWithoutDiscounting(HPMax / 3, null);
    }
    public void TakeSmallHit()
    {
        ApplyDamageWithoutDiscounting(HPMax / 12, null);
    }
    #endregion

	void Start()
	{
		// Whichever of Start and Initialise runs first, both leave hit points equal to HPMax.
		_hitPoints = HPMax;
	}

	public void Initialise(IWrestlerStats stats, bool isBoss)
	{
        
        // Only AI wrestlers are scaled, and bosses use their own debug multiplier.
        float multiplier = 1f;
        if (wrestler.isAI)
        {
            multiplier = isBoss ? SingletonClass<DebugSettings>.instance.hpBossMultiplier : SingletonClass<DebugSettings>.instance.hpAiMultiplier;
        }
        
		// Adding 0.5 before the cast rounds positive values to nearest: hp 150 times 0.75 is
		// 112.5, plus 0.5 gives 113.
		_hitPoints = HPMax = (int)(stats.hp * multiplier + 0.5f);

        // Saving the Health before the boosts are applied - For UI purposes
        HPMaxUnboosted = (int)(stats.hpUnboosted * multiplier + 0.5f);
	}

	public void ApplyDamage(DamageMessage msg)
	{
        if (!wrestler)
        {
            return;
        }

        // A hit during the opposing active wrestler's bump counts toward its bump hits, even if
        // this method then returns early.
        Wrestler activeWrestler = wrestler.match.activeWrestler;
        //if the active wrestler is bumping and is on the other team
        if(activeWrestler && activeWrestler.team != wrestler.team && activeWrestler.bumpInProgress)
        {
            activeWrestler.RegisterBumpHit();
        }

        // If every wrestler on the other team is already dead, no damage is applied or recorded.
        if (wrestler.otherTeam.AllDead)
        {
            return;
        }
		
		//possibly with a different multiplier if the attack is AoE
		float aoeMul = msg.isAoE ? MetaGame.meta.damageAoEMultiplier : 1f;
		
		//normally, 1f, but if the attacker is an AI (relevant when a player is controlling the AI to attack), we reduce it.
		float attackerAiMul = 1f;
		if (msg.attacker && msg.attacker.isAI)
		{
            attackerAiMul = msg.attacker.isBoss ? SingletonClass<DebugSettings>.instance.damageBossMultiplier : SingletonClass<DebugSettings>.instance.damageAiMultiplier;
		}
		
		// The cast truncates: 25 times an AI multiplier of 0.5 times an AoE multiplier of 0.7 is
		// 8.75, stored as 8.
		int damage = (int)(msg.amount * attackerAiMul * aoeMul);
		msg.amount = damage;

        if (onAdjustDamage != null)
        {
            // Listeners may change msg.amount before the ability multiplier and the recording
            // below use it.
            onAdjustDamage(wrestler, msg);
        }

        if(msg.abilityContext != null && msg.abilityContext.ApplyAbilityMultiplierToBumps())
        {
            msg.amount = (int) (msg.amount * msg.abilityContext.GetDamageMultiplier());
        }

        // Store the damage dealt by the attacker
        if (msg.attacker != null)
        {
            // Recorded after every multiplier, so the attacker's total sees final damage.
            msg.attacker.RecordDamageInflictedOnOthers(msg);
        }

        // Simulation totals are split by target side and damage type. Ability damage is indexed by
        // the ability definition, so Ability-type messages must carry an abilityContext.
        if (SingletonComponent<Simulation>.Exists)
        {
            if (wrestler.isAI)
            {
                switch (msg.damageType)
                {
                case Wrestler.DamageType.Ability:
                    SingletonComponent<Simulation>.instance.currentRound.abilityAiDamage[msg.abilityContext.ability.def.index] += msg.amount;
                    break;

                case Wrestler.DamageType.Bump:
                    SingletonComponent<Simulation>.instance.currentRound.bumpAiDamage += msg.amount;
                    break;

                case Wrestler.DamageType.NonAttack:
                    SingletonComponent<Simulation>.instance.currentRound.nonAttackAiDamage += msg.amount;
                    break;
                }

            }
            else
            {
                switch (msg.damageType)
                {
                    case Wrestler.DamageType.Boss:
                        SingletonComponent<Simulation>.instance.currentRound.bossPlayerDamage += msg.amount;
                        break;

                    case Wrestler.DamageType.Bump:
                        SingletonComponent<Simulation>.instance.currentRound.bumpPlayerDamage += msg.amount;
                        break;
                    
                    case Wrestler.DamageType.Ability:
                        SingletonComponent<Simulation>.instance.currentRound.abilityPlayerDamage[msg.abilityContext.ability.def.index] += msg.amount;
                        break;


                    case Wrestler.DamageType.NonAttack:
                        SingletonComponent<Simulation>.instance.currentRound.nonAttackPlayerDamage += msg.amount;
                        break;
                }
            }
            
        }
		    
		// This cast drops any fraction left by the ability multiplier.
		ApplyDamageWithoutDiscounting((int)msg.amount, msg);
	}

    /// <summary>
    /// Applies amount without any multipliers. With no message it borrows a pooled one and returns
    /// it at the end; a message that is passed in stays owned by the caller. Hit points drop by
    /// amount, while msg.amount picks the particles.
    /// </summary>
    public void ApplyDamageWithoutDiscounting(int amount, DamageMessage msg = null, bool fromReplay = false)
	{
        bool messageInitAndDestroy = false;
		if(msg == null)
		{
            msg = DamageMessage.GetFromPool();
		    msg.amount = amount;
            messageInitAndDestroy = true;
		}

        Vector2 damageIndicatorPos = (Vector2)transform.position + DAMAGE_INDICATOR_OFFSET;

        // Damage numbers show only for non-lethal hits and never for replayed calls.
        if(amount < _hitPoints  && !fromReplay)
        {
            Arena.instance.ShowDamageNumber(amount, false, false, damageIndicatorPos, (float)amount / (float)HPMax);
        }

        // Position of the attack... so we can spawn the particle effects
        if (!msg.attackPos.HasValue)
        {
            // Midpoint between target and attacker, or the target's own position when there is no
            // attacker.
            msg.attackPos = (bool) msg.attacker ? (wrestler.position3 + msg.attacker.position3) / 2f : wrestler.position3;
        }

        // Particles only for non-lethal hits with an attack. The severity passed to the attack is
        // a fraction: 30 damage on HPMax 120 is 0.25.
        if(msg != null && msg.attackIdx >= 0 && msg.amount < _hitPoints && msg.attack != null)
        {
            float dmgPercent = (float)msg.amount / (float)HPMax;

            ParticleSystem prefab;
            if((prefab = msg.attack.GetParticles(dmgPercent)) != null)
            {
                ParticleCache cache = ParticleCache.CacheForPrefab(prefab.gameObject, 3);
                cache.Spawn(msg.attackPos.Value, Quaternion.identity);
                
            }
        }
		
		if(msg != null && msg.impactAudio != null)
		{
            msg.impactAudio.Play(wrestler, null);
		}

        // Hit points change in normal play, or during a replay only for calls marked fromReplay.
        // Other calls during a replay produce only the audio and visuals above.
        if (fromReplay || !Match.instance.replayController.IsReplaying)
        {
            // Taking Damage
            int oldHitPoints = _hitPoints;
            // Clamped at zero, so the change can be smaller than amount: 30 damage on 20 hit
            // points gives a change of -20.
            _hitPoints = Mathf.Max(_hitPoints - amount, 0);
            if (_hitPoints <= 0)
            {
                dead = true;
            }

            int changeInHitPoints = _hitPoints - oldHitPoints;

            // Record damage dealt by the active wrestler's team.
            if (wrestler.match.activeWrestler && wrestler.match.activeWrestler.team != wrestler.team)
            {
                // Added as a positive number, and only when the active wrestler is on the other
                // team.
                Arena.instance.damageCount.AddDamage(-changeInHitPoints);
            }

            // Alert the view
            if (!dead)
            {
                wrestler.puck.TriggerHit(MathEx.Lerp(0f, 1f, amount, HPMax * 0.1f, HPMax * 0.4f));
            }

            // record the change
            if (onHealthChanged != null)
            {
                // Damage reports a negative change, or zero when hit points were already at zero.
                onHealthChanged(this, changeInHitPoints, msg);
            }

            if (dead)
            {
                Debug.Logf(this, "({0}): Wrestler Died!", this);

                // The KO counts for the active wrestler only when it is on the opposing team.
                Wrestler activeWrestler = Match.instance.activeWrestler;
                if(activeWrestler && activeWrestler.team != team)
                {
                    activeWrestler.RegisterKO();
                }
                
                if (onDeath != null)
                {
                    onDeath();
                }
            }
        }

		if (messageInitAndDestroy)
		{
            msg.ReturnToPool();
		}
	}

	/// <summary>
	/// A zero heal does nothing. Hit points rise only while below HPMax and are capped there, but
	/// the number shown, the particle choice and the simulation credit all use the requested
	/// amount, not the actual gain.
	/// </summary>
	public void ApplyHeal(int amount, Ability.Context abilityContext = null, bool showDamageNumber = true)
	{
		if (amount == 0)
		{
			return;
		}
		
		int oldHitPoints = _hitPoints;
		if(_hitPoints < HPMax)
		{
			_hitPoints = Mathf.Min(_hitPoints + amount, HPMax);
		}
        int changeInHitPoints = _hitPoints - oldHitPoints;
		
        if (onHealthChanged != null)
		{
            onHealthChanged(this, changeInHitPoints, null);
		}

        // Fraction of HPMax requested: 30 on HPMax 120 is 0.25.
        float healthPercent = (float)amount / (float)HPMax;

		if (showDamageNumber)
        {
		    Arena.instance.ShowDamageNumber(amount, true, false, (Vector2)transform.position, healthPercent);
		}

        // Determine which prefab to use
        int particlePrefabIndex = healResponseThresholds.Length;

        // Picks the first threshold the fraction is below. With thresholds {0.1, 0.3}, a 0.25 heal
        // uses prefab 1 and anything at 0.3 or above uses prefab 2.
        for (int i = 0; i < healResponseThresholds.Length; i++)
        {
            if (healthPercent < healResponseThresholds[i])
            {
                particlePrefabIndex = i;
                break;
            }
        }
        
        ParticleCache healResponseCache = ParticleCache.CacheForPrefab(healResponseParticlePrefabs[particlePrefabIndex], 8);
        ParticleSystem healResponse = healResponseCache.Spawn(wrestler.position3, Quaternion.identity);
        if (healResponse != null)
        {
            // Parented so the effect follows the wrestler.
            healResponse.transform.SetParent(transform);
        }

        // Heals from an ability are subtracted from that ability's recorded damage for the healed
        // side.
        if (SingletonComponent<Simulation>.Exists)
        {
            if (wrestler.isAI)
            {
                if (abilityContext != null)
                {
                    SingletonComponent<Simulation>.instance.currentRound.abilityAiDamage[abilityContext.ability.def.index] -= amount;
                }
            }
            else
            {
                if (abilityContext != null)
                {
                    SingletonComponent<Simulation>.instance.currentRound.abilityPlayerDamage[abilityContext.ability.def.index] -= amount;
                }
            }
        }


    }
    
	/// <summary>
	/// Sets hit points outright with no clamping, visuals or onDeath. It can mark the wrestler dead
	/// but never clears dead.
	/// </summary>
	public void SetHitPointsNoReadability(int value)
    {
        int changeInHitPoints = value - _hitPoints;
        _hitPoints = value;
        if (_hitPoints <= 0)
        {
            dead = true;
        }

        if (onHealthChanged != null)
        {
            onHealthChanged(this, changeInHitPoints, null);
        }
    }

    /// <summary>
    /// Kills without touching hit points and cancels any attack in progress; onHealthChanged is not
    /// raised.
    /// </summary>
    public void InstaKill()
    {
        Debug.Logf(this, "({0}): Wrestler Died (Instakill)!", this);
        dead = true;
        wrestler.CancelAttack();
        if (onDeath != null)
        {
            onDeath();
        }
    }

    public override string ToString()
    {
        return _wrestler.ToString();
    }
}
