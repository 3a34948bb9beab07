/*
 * Drives the on-screen token for one wrestler. It sizes the token's UI rect and its shadow from
 * per-tier rim widths, swaps mask and outline sprites by tier and team, and turns game events into
 * animator triggers and indicator visibility. The events are health changes, charge countdown,
 * turns to miss and death. Start subscribes to the WrestlerHealth and Wrestler events, so those
 * fields must be assigned before Start runs. A HOTween tween moves the public height property, and
 * LateUpdate uses it every frame to offset the shadow and the non-shadow content from twodee
 * relative to the arena's ring centre.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using Holoville.HOTween;
using UnityEngine.UI;
using UnityEngine.Serialization;

public class Puck : MonoBehaviour
{
    [Header("Shake")]
    public float puckShakeScale = 0.5f;
    public float puckShakeTimeScale = 0.5f;

    [Header("Shadow")]
    public float shadowOffset = 0.04f;
    /// <summary>
    /// Multiplies height in LateUpdate: at aerialHeight 30 the content shifts outward by 0.12 times
    /// the puck's offset from the ring centre.
    /// </summary>
    public const float HEIGHT_TO_OFFSET = 0.004f;

    [Header("Subobjects")]
    public RectTransform highlightRing;
    public RectTransform highlightRingAI;
    public Image mugImage;
    public GameObject buffIndicator;
    public RectTransform rectTransform;
    public Image buffImage;
    public Animator remainingChargeIndicator;
    public Text remainingChargeText;
    public Animator turnsToMissAnimator;
    public Text turnsToMissText;
    public Image puckMaskImage;
    public Image puckOutlineImage;
    public Image puckBackgroundImage;
    public Sprite puckBackgroundPlayer;
    public Sprite puckBackgroundEnemy;
    public Image[] puckAbilitySpotImages;
    public Transform twodee;
    public HealthBar healthBar;
    public ObjectShaker puckShaker;
    public float puckShakeOrthogonalScale;
    public Image puckShadowImage;
    public Transform notShadow;
    //This RectTransform is unrelated to rectTransform, and the two shouldn't be merged
    public RectTransform shadow;

    [Header("Animation")]
    public string stateNameIdle = "Idle";
    [FormerlySerializedAs("deathAnimator")]
    public Animator puckAnimator;
    public float normalHeight;
    public float aerialHeight = 30f;
    public float climbTime = 0.2f;
    public float dismountTime = 0.2f;

    public Transform[] abilitiesSpeechBubbleAttachPoints;

    [Header("Pucks")]
    public Sprite[] puckShapeMasks;
    public Sprite[] puckShapeOutlines;
    const float UI_ELEMENT_TO_INSIDE_RIM = 1.65f;//relates to size of individual puck sprites, squares within circles within hexagons within polygons
    const float RIM_WIDTH_T1 = 22f;
    const float SIZE_T1 = 103.5f;
    const float RIM_THICKNESS_DIFFERENCE_PER_TIER = 5f;
    const float PUCK_ART_SIZE = 256f;
    const float PUCK_ART_HEALTH_INNER_RIM_RADIUS = 106f;//this is out of 256, not 100, so don't set it less than 50
    const float HEALTH_RIM_GAP_FACTOR = 1.10f;//gap between puck outside and healthbar, so for t5:  (103.5 + 41) * 1.10
    /// <summary>
    /// Backing field for Size; it is only written through the Size setter, which also resizes the
    /// rects and the health bar.
    /// </summary>
    float size;
    public float Size
    {
        get
        {
            return size;
        }
        set
        {
            size = value;
            // Fetched here when not assigned in the inspector, so the setter works even if it runs
            // before anything else has filled the field.
            if(rectTransform == null)
            {
                rectTransform = GetComponent<RectTransform>();
            }
            RectTransform[] rectTransforms = { rectTransform, shadow };
            foreach(RectTransform temp in rectTransforms)
            {
                // Scales size so that it spans the inside of the rim: for tier 1 the divisor is
                // 1/1.65 + 48/256 ≈ 0.794, so size 100 gives a rect of about 126; for tier 5 the
                // divisor is ≈ 0.926, giving about 108.
                temp.sizeDelta = Vector2.one * (size / (1 / UI_ELEMENT_TO_INSIDE_RIM + RimWidth * 2 / PUCK_ART_SIZE));
            }
            // Health bar scale grows with the tier's outer rim radius relative to tier 1: tier 1
            // gives 103.5 × 1.10 / 106 ≈ 1.07; tier 5 multiplies that by 118.6 / 101.6 ≈ 1.17,
            // giving about 1.25. def must be non-null here because its tier is read.
            healthBar.rectTransform.localScale = Vector2.one * SIZE_T1 * HEALTH_RIM_GAP_FACTOR * GetOutsideRimRadiusInArt(def.tier) / GetOutsideRimRadiusInArt(1) / PUCK_ART_HEALTH_INNER_RIM_RADIUS;
        }
    }
    /// <summary>
    /// Half the art size (128) divided by 1.65 is the inner rim radius in art units (≈ 77.6), and
    /// adding the tier's rim width gives the outer radius, e.g. ≈ 101.6 for tier 1.
    /// </summary>
    public static float GetOutsideRimRadiusInArt(int tier)
    {
        return PUCK_ART_SIZE / 2 / UI_ELEMENT_TO_INSIDE_RIM + GetRimWidth(tier);
    }
    /// <summary>
    /// Tiers 4 and 5 share the same width, and any tier outside 1–5 falls back to the tier 1 value.
    /// </summary>
    public static float GetRimWidth(int tier)
    {
        switch(tier)
        {
            case 1:
                return 24f;
            case 2:
                return 31f;
            case 3:
                return 39f;
            case 4:
            case 5:
                return 41f;//this is baked into the puck masks, so it influences the outer rim scale
            default:
                return 24f;
        }
    }
    public float RimWidth
    {
        get
        {
            return GetRimWidth(def.tier);
        }
    }
    /// <summary>
    /// Extra rim thickness over tier 1, e.g. tier 3 gives 39 − 24 = 15 and tier 1 gives 0.
    /// </summary>
    public static float GetRimAdjustment(int tier)
    {
        return GetRimWidth(tier) - GetRimWidth(1);
    }
    public float RimAdjustment
    {
        get
        {
            return GetRimAdjustment(def.tier);
        }
    }

    [Header("Particles")]
    public GameObject countdownActive;
    public GameObject charmedActive;
    
    ParticleSystem countdownActiveParticle;
    ParticleCache countdownActiveParticleCache;

    [HideInInspector]
    public Wrestler wrestler;
    public WrestlerDeath wrestlerDeath;
    public WrestlerHealth health;

    PhysicsMaterial2D wrestlerMaterial;

    public Action<bool> showActiveChanged;
    public bool disposedOf
    {
        get;
        private set;
    }
    public Action onResurrected;
    public Action onReentered;
    public Action onReenteredOneShot;
    
    float _height;
    public float height
    {
        get
        {
            return _height;
        }
        set
        {
            _height = value;
        }
    }
    /// <summary>
    /// While this puck's wrestler is the active one and is flinging, the key drops to
    /// float.MinValue so it orders past every puck at any height; otherwise the key is the current
    /// height.
    /// </summary>
    public float sortKey
    {
        get
        {
            if(Match.instance && Match.instance.activeWrestler && Match.instance.activeWrestler.IsFlinging && Match.instance.activeWrestler == wrestler)
            {
                return float.MinValue;
            }
            else
            {
                return height;
            }
        }
    }
    /// <summary>
    /// The shadow is moved under the arena's shadow container with its world position kept and its
    /// scale reset. From then on it sits outside this object's hierarchy, which is why OnEnable,
    /// OnDisable and OnDestroy handle it by hand.
    /// </summary>
    void Awake()
    {
        wrestlerDeath = GetComponent<WrestlerDeath>();
        height = normalHeight;

        if (Arena.instance != null)
        {
            shadow.transform.SetParent(Arena.instance.shadows, true);
            shadow.transform.localScale = Vector3.one;
        }
    }
    /// <summary>
    /// Subscriptions run once per instance; any health change recomputes the bar fill. AI or remote
    /// wrestlers get the enemy background sprite.
    /// </summary>
    void Start()
    {
        wrestlerDeath.onDisappearAnimationComplete += OnDisappearAnimationComplete;

        puckAnimator.SetFloat("healthFraction", 1);
        CheckHighlightActive();
        ShowCharmedActive(false);
        HideCountdownActive();
        CheckVisualElements();
        if(health)
        {
            health.onDeath += OnDeath;
            health.onHealthChanged += (h, val, msg) => SetHealthFraction();
        }
        if(wrestler)
        {
            wrestlerMaterial = wrestler.physicsCollider.sharedMaterial;
            wrestler.chargeChanged += OnChargeChanged;
            wrestler.turnsToMissChanged += OnTurnsToMissChanged;
            puckBackgroundImage.sprite = wrestler.isAI || wrestler.isRemote ? puckBackgroundEnemy : puckBackgroundPlayer;
        }
        wrestlerDeath.wrestler = wrestler;
        // The charge counter appears only for non-boss wrestlers with a countdown attack;
        // CheckVisualElements applies the same rule again.
        remainingChargeIndicator.gameObject.SetActive(wrestler != null && wrestler.hasCountdownAttack && !wrestler.isBoss);
        if(def != null)
        {
            mugImage.sprite = def.GetSprite(WrestlerSpriteType.Puck);
        }
    }
    public void ReenterLeft()
    {
        puckAnimator.Play("PuckReentryLeft");
    }
    //DEBUG
    [Button("ReenterLeft", null, null)]
    public bool debugReenterLeft;
    [Button("ShowSpeechBubbleForDebug", null, null)]
    public bool debugShowSpeechBubbleForDebug;
    [Button("ShowThoughtBubbleForDebug", null, null)]
    public bool debugShowThoughtBubbleForDebug;
    [Button("ShowConfirmBubbleForDebug", null, null)]
    public bool debugShowConfirmBubbleForDebug;

    public void ShowSpeechBubbleForDebug()
    {
        Arena.instance.speechBubbleController.SpawnSpeechBubble(wrestler, wrestler.def.abilities.RandomElement());
    }
    public void ShowThoughtBubbleForDebug()
    {
        Arena.instance.speechBubbleController.SpawnThoughtBubble(wrestler, wrestler.def.abilities.RandomElement());
    }
    public void ShowConfirmBubbleForDebug()
    {
        Arena.instance.speechBubbleController.SpawnConfirmBubble(wrestler, wrestler.def.abilities.RandomElement());
    }

    /// <summary>
    /// Raises showActiveChanged only when the value actually changes. The rings are not touched
    /// here, so CheckHighlightActive has to be called to update them.
    /// </summary>
    public bool showActive {
        get
        {
            return _showActive;
        }
        set
        {
            if(_showActive != value)
            {
                _showActive = value;
                if (showActiveChanged != null)
                {
                    showActiveChanged(_showActive);
                    
                }
            }
        }
    }
    bool _showActive;
    /// <summary>
    /// Only the ring that matches the wrestler's kind (AI or not) is updated, and it is hidden
    /// while a bump is in progress. With no wrestler, only the player ring is switched off.
    /// </summary>
    public void CheckHighlightActive()
    {
        if (wrestler)
        {
            if (wrestler.isAI)
            {
                highlightRingAI.gameObject.SetActive(showActive && !wrestler.bumpInProgress);
            }
            else
            {
                highlightRing.gameObject.SetActive(showActive && !wrestler.bumpInProgress);
            }
        }
        else
        {
            highlightRing.gameObject.SetActive(false);
        }
    }
    public void AerialActivated()
    {

    }
    public void TagActivated()
    {
    }

    public void StartAttacking()
    {
        if (remainingChargeIndicator != null && remainingChargeIndicator.gameObject.activeInHierarchy)
        {
            remainingChargeIndicator.SetTrigger("Attacking");
        }
    }
    public void StopAttacking()
    {
        if (remainingChargeIndicator != null && remainingChargeIndicator.gameObject.activeInHierarchy)
        {
            remainingChargeIndicator.SetTrigger("StopAttacking");
        }
    }
    public void StartVictoryLeap()
    {
        if (puckAnimator)
        {
            puckAnimator.SetTrigger("victoryLeap");
        }
    }
    public void StopVictoryLeap()
    {
        if (puckAnimator)
        {
            puckAnimator.SetTrigger("leaveVictoryLeap");
        }
    }
    public void TriggerShakeScaleGrad()
    {
        if (puckAnimator)
        {
            puckAnimator.SetTrigger("shakeScale");
        }
    }
    public void TriggerRotShake()
    {
        if (puckAnimator)
        {
            puckAnimator.SetTrigger("rotShake");
        }
    }
    public void TriggerExplosion()
    {
        if (puckAnimator)
        {
            puckAnimator.SetTrigger("explosion");
        }
    }
    /// <summary>
    /// damageFraction is set before the trigger so the transition the trigger starts can read the
    /// new value.
    /// </summary>
    public void TriggerHit(float damageFraction)
    {
        if (puckAnimator)
        {
            puckAnimator.SetFloat("damageFraction", damageFraction);
            puckAnimator.SetTrigger("hit");
        }
    }
    public void PlayIdle(bool val)
    {
        if (puckAnimator && gameObject.activeInHierarchy)
        {
            puckAnimator.SetTrigger(val ? "startIdle" : "stopIdle");
        }
    }
    public void Flip(bool xAxis)
    {
        puckAnimator.Play(xAxis ? "PuckFlipHor" : "PuckFlipVert");
    }

    /// <summary>
    /// Picks one of the two flip triggers at random, then hides every overlay: health, buff,
    /// ability spots, countdown particles and the detached shadow. CeaseToHaveEverExisted goes
    /// through the same path.
    /// </summary>
    void OnDeath()
    {
        remainingChargeIndicator.gameObject.SetActive(false);
        if (puckAnimator && gameObject.activeInHierarchy)
        {
            puckAnimator.SetTrigger(UnityEngine.Random.value > 0.5f ? "puckFlipHor" : "puckFlipVert");
        }
        ShowHealthBar(false);
        ShowMoveReady(false);
        ShowDamageBuff(null);
        CheckHighlightActive();
        HideAllAbilitySpots();
        HideCountdownActive();
        shadow.gameObject.SetActive(false);
    }

    public void CeaseToHaveEverExisted()
    {
        OnDeath();
    }

    /// <summary>
    /// The counter text is only written while the indicator is visible; CheckVisualElements later
    /// resyncs it from wrestler.charge.
    /// </summary>
    void OnChargeChanged(int remainingCharge)
    {
        if (remainingChargeIndicator.gameObject.activeInHierarchy)
        {
            remainingChargeIndicator.SetTrigger("Pulse");

            remainingChargeText.text = remainingCharge.ToString();
        }
        CheckHighlightActive();
        ShowMoveReady(remainingCharge <= 0);
    }
    /// <summary>
    /// Zero hides the indicator; any other value shows it, pulses it and writes the count.
    /// </summary>
    void OnTurnsToMissChanged(int turnsToMiss)
    {
        if(turnsToMiss == 0)
        {
            turnsToMissAnimator.gameObject.SetActive(false);
        }
        else
        {
            turnsToMissAnimator.gameObject.SetActive(true);
            turnsToMissAnimator.SetTrigger("Pulse");
            turnsToMissText.text = turnsToMiss.ToString();
        }
    }

    /// <summary>
    /// Sets disposedOf before triggering the disappear animation.
    /// </summary>
    public void DisposeOfBody()
    {
        Debug.Logf(this, "({0}): Wrestler layer disposal for death", this);

        disposedOf = true;
        puckAnimator.SetTrigger("disappear");
    }

    /// <summary>
    /// Both handlers are one-shot subscriptions on WrestlerDeath, added before Play. onThrow fires
    /// when that component raises its object-throw event, and the animator returns to Idle when it
    /// raises animation-complete.
    /// </summary>
    public void ThrowAnimation(Action onThrow)
    {
        wrestlerDeath.onAnimationCompleteOneShot += (w) => puckAnimator.Play("Idle");
        wrestlerDeath.onObjectThrowOneShot += (w) => onThrow();
        puckAnimator.Play("ThrowObject");
    }

    /// <summary>
    /// Polls through CallWhile until layer 0 reports the named state, then waits that state's
    /// length before restoring the health bar and calling onComplete. If the state is not seen
    /// within 3 seconds of accumulated frame time, it completes anyway. If the animator is gone,
    /// onComplete runs without the health bar being restored.
    /// </summary>
    public void PlayAnimation(string name, bool hideHealth, Action onComplete)
    {
        puckAnimator.Play(name);
        // Remembered so the bar is only re-shown if it was visible before the animation hid it.
        bool healthWasActive = healthBar.gameObject.activeSelf;
        ShowHealthBar(false);
        float elapsed = 0;
        EventUtils.CallWhile(() =>
        {
            if(!puckAnimator)
            {
                onComplete();
                return false;
            }
            var i = puckAnimator.GetCurrentAnimatorStateInfo(0);
            if (i.IsName(name))
            {
                EventUtils.CallAfter(i.length, false, () =>
                {
                    if(healthWasActive)
                    {
                        ShowHealthBar(true);
                    }
                    onComplete();
                });
                return false;
            }
            else
            {
                elapsed += Time.deltaTime;
                if(elapsed > 3)
                {
                    if (healthWasActive)
                    {
                        ShowHealthBar(true);
                    }
                    onComplete();
                    return false;
                }
            }
            return true;
        });
    }
    
    /// <summary>
    /// Moves the wrestler to twodee's world position, then snaps both this transform and twodee to
    /// the wrestler's position3, so the two transforms agree again.
    /// </summary>
    public void AssumeTwoDeePosition()
    {
        if(wrestler)
        {
            wrestler.SetPosition(twodee.transform.position);

            transform.position = wrestler.position3;
            twodee.transform.position = wrestler.position3;
        }
    }
    #region Shadow

    /// <summary>
    /// Runs after Update so it uses this frame's positions. With shadowOffset 0.04 and a puck 2
    /// units right of centre, the shadow sits 0.08 toward the centre from twodee; at height 30 the
    /// content sits 0.24 outward.
    /// </summary>
    void LateUpdate()
    {
        if (Arena.instance != null) 
        {
            shadow.position = twodee.position - (transform.position - Arena.instance.ringCentre) * shadowOffset;
            shadow.rotation = notShadow.rotation;
            shadow.localScale = Vector3.Scale(transform.localScale, twodee.localScale);
            notShadow.position = twodee.position + (transform.position - Arena.instance.ringCentre) * _height * HEIGHT_TO_OFFSET;
        }
    }

    /// <summary>
    /// Because Awake re-parents the shadow, destroying the puck does not take it along, so it is
    /// destroyed here explicitly.
    /// </summary>
    public void OnDestroy()
    {
        if(shadow)
        {
            UnityEngine.Object.Destroy(shadow.gameObject);
        }
    }

    #endregion
    void OnEnable()
    {
        //in cases where the puck or arena are disabled separately, the shadow stays on, so have it turn on whenever the puck does
        if (shadow)
        {
            shadow.gameObject.SetActive(true);
        }
    }
    void OnDisable()
    {
        //so we don't have shadows when the puck isn't around
        if (shadow)
        {
            shadow.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Undoes what OnDeath hid: plays the idle state directly, re-evaluates the overlays and
    /// re-shows the shadow.
    /// </summary>
    public void MakeNotDead()
    {
        puckAnimator.Play(stateNameIdle);
        CheckVisualElements();
        shadow.gameObject.SetActive(true);
    }
    /// <summary>
    /// Restores the default layer, the collider and the physics material cached in Start; health
    /// must be assigned. onResurrected runs only if health still reports dead. The one-shot
    /// callback is cleared after it runs, so each registration fires once.
    /// </summary>
    public void OnReentryComplete()
    {
        wrestler.SetLayer(LayerUtils.LayerDefault);
        wrestler.physicsCollider.enabled = true;
        wrestler.physicsCollider.sharedMaterial = wrestlerMaterial;
        if(health.dead && onResurrected != null)
        {
            onResurrected();
        }
        if(onReentered != null)
        {
            onReentered();
        }
        if(onReenteredOneShot != null)
        {
            onReenteredOneShot();
            onReenteredOneShot = null;
        }
        CheckVisualElements();
    }
    /// <summary>
    /// The health bar is shown only for a living wrestler that has a team. Any damage-buff icon is
    /// cleared, and the spot, miss and charge indicators are rebuilt from the wrestler's current
    /// state.
    /// </summary>
    public void CheckVisualElements()
    {
        ShowHealthBar(wrestler && wrestler.team && health && !health.dead);
        SetHealthFraction();
        ShowDamageBuff(null);
        ShowAbilitySpot();
        if (wrestler)
        {
            turnsToMissAnimator.gameObject.SetActive(wrestler.turnsToMiss > 0);
        }
        remainingChargeIndicator.gameObject.SetActive(wrestler != null && wrestler.hasCountdownAttack && !wrestler.isBoss);
        if (wrestler)
        {
            remainingChargeText.text = wrestler.charge.ToString();
        }
    }
    public void ShowMoveReady(bool val)
    {
    }
    /// <summary>
    /// A null sprite hides the buff indicator; any sprite shows it with that image.
    /// </summary>
    public void ShowDamageBuff(Sprite sprite)
    {
        if (sprite == null)
        {
            buffIndicator.SetActive(false);
        }
        else
        {
            buffIndicator.SetActive(true);
            buffImage.sprite = sprite;
        }
    }
    public void HideAllAbilitySpots()
    {
        for(int i = 0; i<puckAbilitySpotImages.Length; i++)
        {
            puckAbilitySpotImages[i].gameObject.SetActive(false);
        }
    }
    /// <summary>
    /// Image i shows spotAbilities[i]; extra images, and boss-only spots on a non-boss, are hidden.
    /// For example, angle 90 and width 0.25 give rotation 90 + 45 = 135 and a quarter fill.
    /// </summary>
    public void ShowAbilitySpot()
    {
        for(int i = 0; i<puckAbilitySpotImages.Length; i++)
        {
            if(wrestler == null || wrestler.def == null || i >= wrestler.def.spotAbilities.Count)
            {
                puckAbilitySpotImages[i].gameObject.SetActive(false);
            }
            else
            {
                var spotInfo = wrestler.def.spotAbilities[i];
                if (spotInfo.def.bossOnly && !wrestler.isBoss)
                {
                    puckAbilitySpotImages[i].gameObject.SetActive(false);
                }
                else
                {
                    puckAbilitySpotImages[i].gameObject.SetActive(true);
                    puckAbilitySpotImages[i].gameObject.transform.localEulerAngles = new Vector3(0, 0, spotInfo.spotAngle + spotInfo.spotWidth * 180);
                    puckAbilitySpotImages[i].fillAmount = spotInfo.spotWidth;
                    puckAbilitySpotImages[i].color = spotInfo.spotColor;
                }
            }
        }
    }
    /// <summary>
    /// Index is tier − 1, plus 5 for team 2: tier 3 on team 2 selects entry 7. So both sprite
    /// arrays need ten entries to cover tiers 1–5 on both teams.
    /// </summary>
    public void SetPuckShape(bool team2)
    {
        puckShape = def.tier - 1 + (team2 ? 5 : 0);
        healthBar.SetTeam(team2);
    }

    int _puckShape;
    /// <summary>
    /// The shadow image reuses the outline sprite, so the shadow follows the puck's shape for each
    /// tier.
    /// </summary>
    public int puckShape {
        get
        {
            return _puckShape;
        }
        set
        {
            _puckShape = value;
            puckMaskImage.sprite = puckShapeMasks[value];
            puckOutlineImage.sprite = puckShapeOutlines[value];
            puckShadowImage.sprite = puckShapeOutlines[value];
        }
    }
    WrestlerDef _def;
    /// <summary>
    /// Reads the wrestler's def whenever a wrestler is attached. The setter still stores the value
    /// and resizes, but Size then reads the tier from the wrestler's def. Size is set from
    /// value.playerSize, so value is expected to be non-null.
    /// </summary>
    public WrestlerDef def {
        get
        {
            if(wrestler != null)
            {
                return wrestler.def;
            }
            else
            {
                return _def;
            }
        }
        set
        {
            if(wrestler != null)
            {
                Debug.LogWarning("Can't set def for a Puck with an associated Wrestler");
            }
            _def = value;
            Size = _def.playerSize;
            if(def != null)
            {
                mugImage.sprite = def.GetSprite(WrestlerSpriteType.Puck);
            }
        }
    }
    /// <summary>
    /// Remembers the cache so HideCountdownActive can return the particle to the same cache. The
    /// spawned particle is parented under countdownActive.
    /// </summary>
    public void ShowCountdownActive(ParticleCache particleCache)
    {
        if (countdownActive)
        {
            countdownActiveParticleCache = particleCache;
            countdownActive.SetActive(true);
            countdownActiveParticle = particleCache.Spawn(countdownActive.transform.position, Quaternion.identity, false);
            countdownActiveParticle.transform.SetParent(countdownActive.transform);
        }
    }
    /// <summary>
    /// Recycles only when both the particle and its cache are known, then clears both references so
    /// a second hide does nothing more.
    /// </summary>
    public void HideCountdownActive()
    {
        if(countdownActive)
        {
            if (countdownActiveParticle && countdownActiveParticleCache != null)
            {
                countdownActiveParticleCache.Recycle(countdownActiveParticle);
                countdownActiveParticle = null;
                countdownActiveParticleCache = null;
            }
            countdownActive.SetActive(false);
        }
    }

    public void ShowCharmedActive(bool val)
    {
        if(charmedActive)
        {
            charmedActive.SetActive(val);
        }
    }

    /// <summary>
    /// Does nothing when the bar is not hideable.
    /// </summary>
    public void ShowHealthBar(bool val)
    {
        if (healthBar && healthBar.isHideable)
        {
            healthBar.gameObject.SetActive(val);
        }
    }
    public void SetHealthFraction(float val, bool boosted)
    {
        if(healthBar)
        {
            healthBar.SetValue(val, boosted);
        }
    }
    /// <summary>
    /// Health above the unboosted maximum fills a separate boosted segment. With max 100 unboosted
    /// and 150 boosted, 120 HP gives 20/50 = 0.4 boosted, and 80 HP gives 0.8 normal. The animator
    /// value always uses HPMax: 120/150 = 0.8.
    /// </summary>
    public void SetHealthFraction()
    {
        if(health != null)
        {
            if (healthBar.gameObject)
            {
                if (health.hitPoints > health.HPMaxUnboosted)
                {
                    SetHealthFraction((health.hitPoints - health.HPMaxUnboosted) / (float)(health.HPMax - health.HPMaxUnboosted), true);
                }
                else
                {
                    SetHealthFraction(health.hitPoints / (float)health.HPMaxUnboosted, false);
                }
            }
            puckAnimator.SetFloat("healthFraction", health.hitPoints / (float)health.HPMax);
        }
    }

    /// <summary>
    /// onThrow is optional; when given, it fires once on WrestlerDeath's next player-throw event.
    /// </summary>
    public void ThrowChildWrestler(string animationStateName, Action onThrow)
    {
        if (onThrow != null)
        {
            wrestlerDeath.onPlayerThrowOneShot += (w) => onThrow();
        }
        puckAnimator.Play(animationStateName);
    }

    public void OnDisappearAnimationComplete(Wrestler w)
    {
        return;
    }

    public void ClearSpecialsUsed()
    {

    }
    #region aerial
    /// <summary>
    /// Raising height pushes the puck content outward from the ring centre through LateUpdate.
    /// </summary>
    public void ClimbTurnbuckle()
    {
        TweenHeightTo(aerialHeight, climbTime, EaseType.EaseInOutQuint, null);
    }

    public void DismountTurnbuckle()
    {
        TweenHeightTo(normalHeight, dismountTime, EaseType.EaseInQuint, null);
    }

    /// <summary>
    /// HOTween finds the property by its name, "height", so it must stay public and keep that name.
    /// The height parameter shadows the property and is the target value.
    /// </summary>
    public void TweenHeightTo(float height, float duration, EaseType easeType, Action onComplete = null)
    {
        HOTweenUtils.ChainAppend(HOTweenUtils.Sequence(null), 
            HOTween.To(this, duration, new TweenParms().Prop("height", height).Ease(easeType).OnComplete(()=>
            {
                if (onComplete != null)
                {
                    onComplete();
                }
            }))).Play();
    }
    #endregion
}
