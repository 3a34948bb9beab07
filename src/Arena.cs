/*
 * Runs the wrestling ring scene and serves as its shared point of contact through the static
 * instance set in Awake. Start builds pools and particle caches, measures the ring from the corner
 * bumpers, then fires onArenaReady and marks the arena ready. Other code asks it for positions
 * such as random points in or off the ropes, offscreen spawn spots, start points and free spots
 * for a wrestler, all derived from the bounds cached by CalculatePlayArea. ConfigureForBoutType
 * picks art, rope sprites, audio levels and camera-flash rates per bout type. LateUpdate keeps the
 * rope sprites in line with the chosen set, and RevertAudioAdjustments undoes the audio changes.
 */
using System.Collections.Generic;
using Holoville.HOTween;
using UnityEngine;
using UnityEngine.UI;

public class Arena : MonoBehaviour
{
    /// <summary>
    /// Inset applied on every side of the play area by RandomPointOffTheRopes, in world units.
    /// </summary>
    private const float ROPES_WIDTH = 80f;
    /// <summary>
    /// Number of damage-number objects created up front in CreateAndPrewarmPools.
    /// </summary>
    private const int DAMAGE_NUMBER_PRECREATE_COUNT = 8;
    /// <summary>
    /// Fixes the length of the lootedWrestlers array allocated in Awake.
    /// </summary>
    private const int MAX_LOOTED_WRESTLERS = 20;
    private const int LOOTED_WRESTLER_SIZE = 44;
    /// <summary>
    /// Time scale used in simulation runs and by the Tab toggle; it is also written into
    /// standardTimeRate, so StopBulletTime returns to it.
    /// </summary>
    public const float SIMULATION_HIGH_SPEED = 30f;

    public PhysicsMaterial2D ropesMaterial;

    [Header("Scene")]
    public Image ring;
    public Image outsideRing;
    public Image ringBackground;
    public Image logo;
    public Image logoTop;
    public Image logoBottom;
    public Image trayBackground;
    public Image[]      turnbuckles;
    public Image[]      ropeImages;
    public HealthBar    playerHealthBar;
    public Text         healthText;
    public GameObject         configurationPrefabs;
    public HitCount           hitCount;
    public DamageCount        damageCount;
    public GameObject            barriers;
    public RectTransform      shadows;
    public RectTransform      callouts;
    public WrestlerStats      wrestlerStats;
    public Ropes[]            ropes;
    public Collider2D         topRopeTrigger;
    public GameObject         topRopeArrows;
    public GameObject         vhsGlitch;
    public RectTransform      wrestlers;
    public RectTransform      outOfRingWrestlers;
    public RectTransform      beyondRopesLeft;
    public RectTransform      beyondRopesRight;
    public RectTransform      underRopesLeft;
    public RectTransform      underRopesRight;
    public Collider2D         topWallCollider;
    public AbilityTutorialHelper abilityTutorialHelper;

    [Header("Components")]
    public SpeechBubbleController speechBubbleController;
    public SpotlightController spotlightController;

    [Header("Templates")]
	public GameObject         damageNumberTemplate;
    public ParticleSystem     ropeBounceParticlePrefab;
    public GameObject         barrierTemplate;
    public string[]           damageZoneTemplateNames;
    public GameObject[]       damageZoneTemplates;
    public GameObject         hardBarrierTemplate;
    public GameObject         ropeTemplate;
    public GameObject         tieTemplate;
    public GameObject         interfererTemplate;
    public GameObject         moneyTemplate;
    public GameObject         referee;
    public GameObject         pickupLayer;
    public GameObject         localisedFansTemplate;

    [Header("Bout Types")]
    public BoutTypeConfiguration bossConfig;
    public BoutTypeConfiguration eventConfig;
    public BoutTypeConfiguration restrictedConfig;
    public BoutTypeConfiguration trainingConfig;
    public BoutTypeConfiguration tutorialConfig;
    public BoutTypeConfiguration ladderConfig;

    [Header("State")]
    public Mode mode = Mode.Normal;

    [Header("Camera Shakers")]
    public CameraShaker bumpImpactCameraShaker;

    [Header("Camera Flashes")]
    public ParticleSystem[] cameraFlashes;
    public ParticleSystem[] cameraSpots;
    public float cameraFlashRateHigh = 40f;
    public float cameraFlashRateLow = 1f;
    public float cameraSpotRateHigh = 70f;
    public float cameraSpotRateLow = 3f;

    /// <summary>
    /// Set in Awake and cleared in OnDestroy only when it still points at this arena.
    /// </summary>
    public static Arena   instance;
    public System.Action  onRecalculatePlayArea; ///< when the bounds of the ring are redefined
    public System.Action  onArenaReady;
    public System.Action  onDestroy;
    public System.Action  onRevertAudioAdjustments;
    /// <summary>
    /// Time.timeScale applied by StartBulletTime; for example, 0.1 makes the game run at one tenth
    /// of normal speed.
    /// </summary>
    public float          bulletTimeScale = 0.1f;

    /// <summary>
    /// Built in Awake; it hands out circle colliders on the disposal layer.
    /// </summary>
    public GenericPool<CircleCollider2D> placeReservingColliderPool;

    // Properties
    public Vector3  ringCentre { get; private set; }

    public Wrestler[] LootedWrestlers { get { return lootedWrestlers; } }

    public int LootedWrestlerCount { get { return lootedWrestlerCount; } } // how many wrestlers have been looted, for arenas that keep track

    /// <summary>
    /// Becomes true at the end of Start; CallWhenReady uses it to decide between running an action
    /// at once and queuing it on onArenaReady.
    /// </summary>
    private bool _ready;
    private ParticleCache _ropeBounceParticleCache;
    private ParticleSystem _fireworks;
    private Bounds _playAreaBounds;
    private Bounds _ringImageBounds;
    private Bounds _offScreenBounds;
    private ParticleSystem _fireworksPrefab;
    /// <summary>
    /// Canvas scale recorded by the last CalculatePlayArea; Update compares against it to detect a
    /// rescale.
    /// </summary>
    private Vector3 boundsCalculatedBasedOnScale;
    /// <summary>
    /// Lazily filled and name-sorted by GetCorners; CalculatePlayArea reads it as a set of points.
    /// </summary>
    private CornerBumper[] corners;
    private Wrestler[]     lootedWrestlers;
    /// <summary>
    /// Sprite set chosen by ConfigureForBoutType; LateUpdate swaps rope images to same-named
    /// sprites from it.
    /// </summary>
    private Sprite[]       spritesForRopes;
    /// <summary>
    /// Scratch list reused every frame by SortWrestlersByHeight to avoid allocating a new list.
    /// </summary>
    private List<Wrestler> orderedWrestlers;
    private int            lootedWrestlerCount;
    private IPoolHandler<SimplePooledObject> damageNumberPool;

    [Button("TrainingArt")] public bool debugTrainingArt;
    [Button("ChampionshipArt")] public bool debugChampionshipArt;
    [Button("RestrictionArt")] public bool debugRestrictionArt;
    [Button("EventArt")] public bool debugEventArt;

    [Button("ReportFanAcquisition")] public bool debugReportFanAcquisition;
    /// <summary>
    /// Fan counts sampled by the parameterless ReportFanAcquisition; the defaults are filled in on
    /// first use when the array is null.
    /// </summary>
    public int[] validFanCounts;

    /// <summary>
    /// These four methods apply a bout type's art using the random state as it currently is, unlike
    /// the BoutDef overload, which seeds from the bout.
    /// </summary>
    public void TrainingArt()
    {
        ConfigureForBoutType(BoutType.Training);
    }

    public void ChampionshipArt()
    {
        ConfigureForBoutType(BoutType.Boss);
    }

    public void RestrictionArt()
    {
        ConfigureForBoutType(BoutType.Restricted);
    }

    public void EventArt()
    {
        ConfigureForBoutType(BoutType.Event);
    }

    //-------------------------------------------------------------------------
    void Awake()
    {
        // With callouts disabled in the debug settings, the whole callouts container is hidden for
        // the scene.
        if (SingletonClass<DebugSettings>.instance.noCallouts)
        {
            callouts.gameObject.SetActive(false);
        }

        // The health bar starts hidden.
        if (playerHealthBar != null)
        {
            playerHealthBar.gameObject.SetActive(false);
        }

        // Assigned in Awake so that other objects' Start methods can already reach Arena.instance.
        instance = this;
        lootedWrestlers = new Wrestler[MAX_LOOTED_WRESTLERS];
        // The pool is given three delegates: the first and last toggle the collider's GameObject
        // on or off, and the middle one creates a new collider object on the disposal layer.
        placeReservingColliderPool = new GenericPool<CircleCollider2D>(
            col => col.gameObject.SetActive(true),
            () => {
                var col = GameObjectUtils.InstantiateWithComponent<CircleCollider2D>("reserved_position");
                col.gameObject.layer = LayerUtils.LayerDisposal;
                return col;
            },
            col => col.gameObject.SetActive(false));
    }

    //-------------------------------------------------------------------------
    void Start()
    {
        // Playback speeds vary randomly between 0.9 and 1.1 so the flash emitters do not pulse in
        // sync.
        for (var i = 0; i < cameraFlashes.Length; i++)
        {
            cameraFlashes[i].playbackSpeed = UnityEngine.Random.Range(0.9f, 1.1f);
        }

        // HOTween tweens default to fixed updates.
        HOTween.defUpdateType = UpdateType.FixedUpdate;

        // The steps in Start run in order: pools first, then camera cleanup, then play-area
        // measurement, and only after that the ready callbacks, so listeners see valid bounds.
        CreateAndPrewarmPools();

        if (ropesMaterial == null)
        {
            Debug.LogError("Ropes material not configured!");
        }

        // Leaves only orthographic cameras active before the bounds are measured.
        CheckCamera();
        CalculatePlayArea();

        UpdateEarnedCash();

        // _ready is still false while these handlers run, so a CallWhenReady made from inside one
        // is only added to the delegate and is not run by this invocation.
        if(onArenaReady != null)
        {
            onArenaReady();
        }

        _ready = true;

        // In simulation, autoplay is forced on and both the live and the standard time rate are
        // set to the high speed.
        if (Simulation.Exists)
        {
            SingletonClass<DebugSettings>.instance.autoPlay = true;
            Time.timeScale = SingletonClass<DebugSettings>.instance.standardTimeRate = SIMULATION_HIGH_SPEED;
        }

        // Parameterless reporting runs whenever the match raises onFansAcquired.
        Match.instance.onFansAcquired += this.ReportFanAcquisition;
        orderedWrestlers = new List<Wrestler>();
    }

    //-------------------------------------------------------------------------
    void Update()
    {
        //Check if the scale of the arena has changed, and the dimensions need updating.
        if (ring.canvas.transform.localScale != boundsCalculatedBasedOnScale)
        {
            // The bounds are in world space, so any change in canvas scale moves the corners and
            // requires a new measurement.
            CalculatePlayArea();
        }

        if (Input.GetKeyDown(KeyCode.Tab))
        {
            // Tab flips autoplay and swaps the time rate: if the standard rate is above 1 it drops
            // to 1, otherwise it goes to 30. Setting standardTimeRate as well keeps StopBulletTime
            // consistent with the toggle.
            SingletonClass<DebugSettings>.instance.autoPlay = !SingletonClass<DebugSettings>.instance.autoPlay;
            Time.timeScale = SingletonClass<DebugSettings>.instance.standardTimeRate = SingletonClass<DebugSettings>.instance.standardTimeRate > 1 ? 1 : SIMULATION_HIGH_SPEED;
        }
        
        // Runs every frame so that draw order follows movement.
        SortWrestlersByHeight();
    }

    /// <summary>
    /// Reorders wrestler transforms so that ones with a smaller puck sortKey take lower sibling
    /// indices; UI draws later siblings on top, so higher keys appear in front.
    /// </summary>
    public void SortWrestlersByHeight()
    {
        orderedWrestlers.Clear();
        Match.instance.EachWrestler(true, w =>
        {
            orderedWrestlers.Add(w);
        });
        // Ascending sortKey order: wrestler i is moved to sibling index i, counting from 0 under
        // its parent.
        orderedWrestlers.Sort((w1, w2) => w1.puck.sortKey.CompareTo(w2.puck.sortKey));
        for (int i = 0; i < orderedWrestlers.Count; i++)
        {
            // Only writes the index when it differs, which avoids touching the hierarchy on frames
            // when the order is already right.
            if (orderedWrestlers[i].transform.GetSiblingIndex() != i)
            {
                orderedWrestlers[i].transform.SetSiblingIndex(i);
            }
        }
    }

    //-------------------------------------------------------------------------
    void CreateAndPrewarmPools()
    {
        damageNumberPool = SingletonClass<PrefabPoolManager>.instance.GetPool(damageNumberTemplate);
        // Clears the shared pool before pre-creating 8 objects, so objects from an earlier arena
        // are not carried over.
        damageNumberPool.Clear();
		damageNumberPool.PreCreate(DAMAGE_NUMBER_PRECREATE_COUNT);

        if (Match.instance)
        {
            // Caches 3 instances of every particle prefab used by every attack, but only when a
            // match exists.
            Attacks.instance.EachAttack(attack =>
            {
                ParticleSystem[] particles = attack.GetAllParticles();
                if (particles != null)
                {
                    for (int i = 0; i < particles.Length; i++)
                    {
                        ParticleCache.CacheForPrefab(particles[i].gameObject, 3);
                    }
                }
            });
        }

        // The rope bounce cache exists only when a prefab is set; SpawnRopeBounce checks the same
        // condition before using it.
        if (ropeBounceParticlePrefab != null)
        {
            _ropeBounceParticleCache = new ParticleCache(ropeBounceParticlePrefab.gameObject, null, 5, 5, false);
        }
    }

    /// <summary>
    /// callback to run after the arena has properly registered it's scale
    /// </summary>
    public void CallWhenReady(System.Action action)
    {
        // Once ready, the action runs synchronously; before that, it waits for the single
        // onArenaReady call made in Start.
        if(_ready)
        {
            action();
        }
        else
        {
            onArenaReady += action;
        }
    }

    public void UpdateEarnedCash()
    {

    }

    public void ShowDamageNumber(int amount, bool isHeal, bool isBonus, Vector2 location, float damageFraction)
    {
        if (SingletonClass<DebugSettings>.instance.showDamageNumbers)
        {
            // Only runs when damage numbers are enabled in the debug settings; otherwise nothing
            // is taken from the pool.
            var obj = damageNumberPool.GetObject();
            var dmg = obj.GetComponentInChildren<DamageNumber>();
            dmg.SetDamage(amount, isHeal, isBonus, damageFraction);

            // Reparents to the arena while keeping world position, then places the object at the
            // given world location.
            obj.transform.SetParent(transform,true);
            obj.transform.position = location;
        }
    }

    public void SpawnRopeBounce(Vector3 position)
    {
        if (ropeBounceParticlePrefab != null)
        {
            _ropeBounceParticleCache.Spawn(position, Quaternion.identity, true, true, null);
        }
    }

    /// <summary>
    /// Returns the worldspace bounds of the play area.
    /// </summary>
    public Bounds GetPlayArea()
    {
        return _playAreaBounds;
    }

    public CornerBumper[] GetCorners()
    {
        // These currently assume only the four corners are in the scene ever
        if (corners == null)
        {
            corners = FindObjectsOfType<CornerBumper>();
            System.Array.Sort(corners, (c1, c2) => c1.name.CompareTo(c2.name));
        }

        return corners;

    }

    /// <summary>
    /// Uniform random point over the whole play area, edges included.
    /// </summary>
    public Vector2 RandomPointInBounds
    {
        get { return new Vector2(
                    UnityEngine.Random.Range(_playAreaBounds.min.x, _playAreaBounds.max.x),
                    UnityEngine.Random.Range(_playAreaBounds.min.y, _playAreaBounds.max.y)
                );
            }
    }

    /// <summary>
    /// Like RandomPointInBounds but shrunk by 80 on every side; for example, x bounds from -400 to
    /// 400 give x from -320 to 320.
    /// </summary>
    public Vector2 RandomPointOffTheRopes
    {
        get
        {
            return new Vector2
            (
                UnityEngine.Random.Range(_playAreaBounds.min.x + ROPES_WIDTH, _playAreaBounds.max.x - ROPES_WIDTH),
                UnityEngine.Random.Range(_playAreaBounds.min.y + ROPES_WIDTH, _playAreaBounds.max.y - ROPES_WIDTH)
            );
        }
    }

    /// <summary>
    /// Edges count as inside, so points exactly on the play-area boundary pass.
    /// </summary>
    public bool IsInBounds(Vector2 pt)
    {
        return _playAreaBounds.min.x <= pt.x && pt.x <= _playAreaBounds.max.x 
            && _playAreaBounds.min.y <= pt.y && pt.y <= _playAreaBounds.max.y;
    }

    /// <summary>
    /// The edge that Geometry picks is discarded; only the point is returned.
    /// </summary>
    public Vector2 RandomPointOnTheRopes
    {
        get {
            Geometry.Edge edge;
            return Geometry.RandomPointOnEdge(_playAreaBounds, out edge); 
        }
    }

    /// <summary>
    /// Picks a point on the top edge of the offscreen bounds, which lie 100 units beyond the ring
    /// image on each side.
    /// </summary>
    public Vector2 RandomOffscreenPoint()
    {
        return Geometry.RandomPointOnEdge(_offScreenBounds,Geometry.Edge.Top);
    }

    /// <summary>
    /// Random.value from 0 to 1 interpolates between the two marker positions, giving a point on
    /// the segment between them; z is dropped by the conversion to Vector2.
    /// </summary>
    public Vector2 RandomOffscreenBeyondRopes()
    {
        return beyondRopesLeft.transform.position + (beyondRopesRight.transform.position - beyondRopesLeft.transform.position) * Random.value;
    }

    /// <summary>
    /// Same interpolation as above, raised by the wrestler's radius so that the circle's bottom
    /// sits on the marker line.
    /// </summary>
    public Vector2 RandomOffscreenUnderRopes(Wrestler w)
    {
        return underRopesLeft.transform.position + (underRopesRight.transform.position - underRopesLeft.transform.position) * Random.value + w.radius * Vector3.up;
    }

    /// <summary>
    /// Fixed point 150 units left of the left under-ropes marker, raised by the radius.
    /// </summary>
    public Vector2 PlayerWrestlerStartPoint(Wrestler w)
    {
        return underRopesLeft.transform.position + Vector3.left * 150f + w.radius * Vector3.up;
    }

    /// <summary>
    /// Bosses start 150 left of the left marker; other AI wrestlers start 150 right of the right
    /// marker. Both are raised by the radius.
    /// </summary>
    public Vector2 AIWrestlerStartPoint(Wrestler w)
    {
        return (w.isBoss ? underRopesLeft : underRopesRight).transform.position + 150f * (w.isBoss ? -Vector3.right : Vector3.right) + w.radius * Vector3.up;
    }

    /// <summary>
    /// Midpoint of the two under-ropes markers, raised by the radius.
    /// </summary>
    public Vector2 WrestlerLeapPoint(Wrestler w)
    {
        return (underRopesRight.transform.position + underRopesLeft.transform.position) / 2f + w.radius * Vector3.up;
    }

    /// <summary>
    /// The out parameter is assigned Top inside the call, so callers always receive Edge.Top.
    /// </summary>
    public Vector2 RandomInterferencePoint(out Geometry.Edge edge)
    {
        return Geometry.RandomPointOnEdge(_offScreenBounds, edge = Geometry.Edge.Top);
    }

    public Bounds GetInterferenceBounds()
    {
        return _ringImageBounds;
    }

    /// <summary>
    /// The rectangle uses bounds.max.y for both y values, so it spans the ring image's width along
    /// its top edge only; the input z is kept.
    /// </summary>
    public Vector3 NearestInterferencePoint(Vector3 pt)
    {
        var bounds = _ringImageBounds;
        var pt2 = Geometry.ClosestPointOnRect(Rect.MinMaxRect(bounds.min.x, bounds.max.y, bounds.max.x, bounds.max.y), pt);
        return new Vector3(pt2.x, pt2.y, pt.z);
    }


    /// <summary>
    /// Deactivates the GameObject of every non-orthographic camera among Camera.allCameras.
    /// </summary>
    void CheckCamera()
    {
        ArrayEx.Each(Camera.allCameras, camera =>
        {
            if (!camera.orthographic)
            {
                camera.gameObject.SetActive(false);
            }
        });
    }

    /// <summary>
    /// Records the scale first so that Update stops re-triggering; it then rebuilds all three
    /// cached bounds and notifies listeners.
    /// </summary>
    void CalculatePlayArea()
    {
        boundsCalculatedBasedOnScale = ring.canvas.transform.localScale;
        // Corners are treated as a point set; their order does not affect the result.
        var corners = GetCorners();
        var maxCorner = Vector3.Max(corners[0].transform.position, corners[1].transform.position);
        maxCorner = Vector3.Max(maxCorner, corners[2].transform.position);

        // Starting from a zero-size box at the first corner and encapsulating the rest gives the
        // axis-aligned box of all corners. For example, corners at (±300, ±200) give centre (0, 0)
        // and size 600 by 400.
        _playAreaBounds = new Bounds(corners[0].transform.position, Vector3.zero);

        for (int i = 1; i < corners.Length; i++)
        {
            _playAreaBounds.Encapsulate(corners[i].transform.position);
        }

        ringCentre = _playAreaBounds.center;

        _ringImageBounds = UnityGuiUtils.WorldBounds(ring.rectTransform);
        // Offscreen bounds start as a copy of the ring image's bounds.
        _offScreenBounds = new Bounds(_ringImageBounds.center, _ringImageBounds.size);
        // Bounds.Expand adds 200 to the size on each axis, which means 100 per side; an 800-wide
        // ring image gives 1000-wide offscreen bounds.
        _offScreenBounds.Expand(200);

        if (onRecalculatePlayArea != null)
        {
            onRecalculatePlayArea();
        }
    }

    public void StartBulletTime()
    {
        Time.timeScale = bulletTimeScale;
    }

    /// <summary>
    /// Restores the debug standard rate rather than 1, so in simulation or after Tab it returns to
    /// 30.
    /// </summary>
    public void StopBulletTime()
    {
        Time.timeScale = SingletonClass<DebugSettings>.instance.standardTimeRate;
    }

    public void ShowVHSGlitch(bool value)
    {
        vhsGlitch.SetActive(value);
    }

    public GameObject GetDamageZoneTemplate(string templateName)
    {
        return GetTemplate(templateName, damageZoneTemplates, damageZoneTemplateNames);
    }

    public void ShowWrestlerStats(Wrestler w)
    {
        wrestlerStats.ShowStats(w);
    }

    public void HideWrestlerStats ()
    {
        wrestlerStats.HideStats();
    }

    /// <summary>
    /// The prefab is kept so that OnDestroy can find the same cache and recycle the spawned
    /// instance into it.
    /// </summary>
    public void StartFireworks(ParticleSystem prefab)
    {
        _fireworksPrefab = prefab;
        _fireworks = ParticleCache
        .CacheForPrefab(_fireworksPrefab, 1)
        .Spawn
        (
            ringCentre, Quaternion.identity, false, true, null
        );
    }

    public void FlipAnyPuckAt(Vector2 pos)
    {
        const float SIZE = 1f;
        // Builds a ray from the screen position and uses its origin's x and y as the world point
        // to test.
        var ray = Camera.main.ScreenPointToRay(pos);
        // Tests a 2 by 2 area centred on that point and takes a single overlapping collider.
        var collider = Physics2D.OverlapArea((Vector2)ray.origin + Vector2.one * -SIZE, (Vector2)ray.origin + Vector2.one * SIZE);

        if (collider != null)
        {
            Wrestler w = collider.gameObject.GetComponent<Wrestler>();
            if (w != null)
            {
                Puck puck = w.puck;
                // Stats show only for a wrestler that has a puck, and not while the match is
                // awaiting continue.
                if (puck != null && !Match.instance.IsAwaitingContinue())
                {
                    ShowWrestlerStats(w);
                }
            }
        }
    }

    public void SetCameraFlashRateLow()
    {
        SetCameraFlashRate(cameraFlashRateLow, cameraSpotRateLow);
    }

    public void SetCameraFlashRateHigh()
    {
        SetCameraFlashRate(cameraFlashRateHigh, cameraSpotRateHigh);
    }

    public void SetCameraFlashRate(float flashRate, float spotRate)
    {
        for (int i = 0; i < cameraFlashes.Length; i++)
        {
            cameraFlashes[i].emissionRate = flashRate;
        }
        for (int i = 0; i < cameraSpots.Length; i++)
        {
            cameraSpots[i].emissionRate = spotRate;
        }
    }

    /// <summary>
    /// Looks a name up in parallel arrays; the search stops at the shorter array, the first match
    /// wins, and it returns null when nothing matches.
    /// </summary>
    GameObject GetTemplate(string templateName, GameObject[] templates, string[] templateNames)
    {
        GameObject template = null;
        for (int i = 0; i < templates.Length && i < templateNames.Length; i++)
        {
            if (templateNames[i] == templateName)
            {
                template = templates[i];
                break;
            }
        }

        return template;
    }

    /// <summary>
    /// Listeners run first, then the fireworks instance goes back to the cache for its prefab.
    /// </summary>
    void OnDestroy()
    {
        if(onDestroy != null)
        {
            onDestroy();
        }

        if (_fireworks)
        {
            ParticleCache
            .CacheForPrefab(_fireworksPrefab, 1)
            .Recycle(_fireworks);

            _fireworks = null;
            _fireworksPrefab = null;
        }

        // Clears the static reference only if it still points here, so a newer arena's
        // registration survives.
        if (this == instance)
        {
            instance = null;
        }
    }

    /// <summary>
    /// Returns an in-bounds spot near 'near' where a circle of the wrestler's radius overlaps no
    /// collider. It stops trying after maxIterations; the last in-bounds candidate is then returned
    /// even if it overlaps.
    /// </summary>
    public Vector2 FindPositionFor(Wrestler w, Vector2 near, float maxDistance, int maxIterations=20, float approachMaxDistanceSpeed=0.1f)
    {
        Vector2 position = near;

        var overlap = Physics2D.OverlapCircle(position, w.radius);
        float speed = 0;
        // Continues while the spot overlaps and tries remain, or while it lies out of bounds; an
        // out-of-bounds 'near' therefore enters the loop even with no overlap.
        for (int it = 0; overlap != null && it < maxIterations || !Arena.instance.IsInBounds(position); overlap = Physics2D.OverlapCircle(position, w.radius), it++)
        {
            speed += approachMaxDistanceSpeed;
            // The far-off value is out of bounds, which forces the inner loop to draw at least one
            // new sample on every pass.
            position = new Vector2(1e6f, 1e6f);

            // After 10 failed samples, the fallback point is in bounds by construction, which ends
            // the inner loop.
            int sanity = 10;
            while (!Arena.instance.IsInBounds(position))
            {
                // The search radius is maxDistance times max(speed, 1). With the defaults, speed
                // stays below 1 for the first nine passes and then grows; for example, pass 15
                // gives 1.5 times maxDistance.
                position = near + Random.insideUnitCircle * maxDistance * Mathf.Max(speed, 1f);
                sanity--;
                if (sanity == 0)
                {
                    position = Arena.instance.RandomPointInBounds;
                }
            }
        }
        return position;
    }

    /// <summary>
    /// Sends a random count from validFanCounts for the player team's first wrestler with a
    /// multiplier of 1.
    /// </summary>
    public void ReportFanAcquisition()
    {
        if (validFanCounts == null)
        {
            validFanCounts = new int[] {10, 20, 30, 40, 50, 100, 150, 200, 300, 500};
        }
        ReportFanAcquisition(SingletonComponent<BoutProgress>.instance.playerTeam.GetWrestler(0, false), validFanCounts.RandomElement(), "Just because", 1f);
    }

    /// <summary>
    /// Spawns a fan-count particle at the wrestler from a cache of 6 and passes it the count and
    /// multiplier.
    /// </summary>
    public void ReportFanAcquisition(Wrestler wrestler, int numFans, string reason, float multiplier)
    {
        var pc = ParticleCache.CacheForPrefab(localisedFansTemplate, 6);
        var particle = pc.Spawn(wrestler.position3, Quaternion.identity, true, true, null);
        // The spawn can return null; in that case nothing is shown.
        if (particle != null)
        {
            // Reparents to the arena while keeping world position so that it follows arena
            // rendering.
            particle.transform.SetParent(Arena.instance.transform, true);
            var fansParticle = particle.GetComponent<FansParticle>();
            fansParticle.SetFanCount(numFans, multiplier);
        }
    }

    public void ReturnWrestlerToRing(Wrestler w)
    {
        w.ReturnToRing();
    }

    /// <summary>
    /// Maps a bout type to its inspector configuration.
    /// </summary>
    public BoutTypeConfiguration GetBoutTypeConfiguration(BoutType boutType)
    {
        switch (boutType)
        {
            case BoutType.Boss:
                return bossConfig;
            case BoutType.Event:
                return eventConfig;
            case BoutType.Ladder:
                return ladderConfig;
            case BoutType.Restricted:
                return restrictedConfig;
            case BoutType.Tutorial:
                return tutorialConfig;
            // Training and any value without its own case fall back to trainingConfig.
            case BoutType.Training:
            default:
                return trainingConfig;
        }
    }

    /// <summary>
    /// Runs after other updates each frame, so any rope image that has been set to a sprite name
    /// found in the chosen collection shows that collection's version when rendered.
    /// </summary>
    void LateUpdate()
    {
        if ( spritesForRopes != null && spritesForRopes.Length > 0)
        {
            //Normally ropeImages[0] is the top rope.
            for (int i = 0; i < ropeImages.Length; i++)
            {
                Image ropeImage = ropeImages[i];
                string spriteName = ropeImage.sprite.name;
                // Matches by sprite name; an image whose current sprite has no counterpart in the
                // collection is left as it is.
                Sprite ropeSprite = spritesForRopes.Find(item => item.name == spriteName);
                if (ropeSprite)
                {
                    ropeImage.sprite = ropeSprite;
                }
            }
        }
    }

    public void RevertAudioAdjustments()
    {
        if (onRevertAudioAdjustments != null)
        {
            onRevertAudioAdjustments();
        }
    }

    /// <summary>
    /// The seed packs the match id shifted left by 16 plus the bout id shifted left by 8. For
    /// example, match 2 and bout 3 give 131072 + 768 = 131840, so RandomElement picks repeat for
    /// that bout.
    /// </summary>
    public void ConfigureForBoutType(BoutDef bout)
    {
        // Seed from the bout so the same bout always gets the same art.
        int previousSeed = Random.seed;
        Random.seed = (bout.matchId << 16) + (bout.boutId << 8);
        ConfigureForBoutType(bout.type);
        // Puts back the seed value read before the change so random draws elsewhere follow the
        // prior seed.
        Random.seed = previousSeed;
    }

    /// <summary>
    /// Applies a configuration's art, audio and flash rates; each art slot changes only when the
    /// configuration supplies sprites for it.
    /// </summary>
    public void ConfigureForBoutType(BoutType type)
    {
        BoutTypeConfiguration config = GetBoutTypeConfiguration(type);
        // With no configuration for the type, nothing in the scene changes.
        if (config == null)
        {
            return;
        }

        // Ring, outside-ring, background and tray sprites each take a random element of their own
        // array.
        if (config.ringSprites != null && config.ringSprites.Length > 0)
        {
            ring.sprite = config.ringSprites.RandomElement();
        }

        if (config.logoSprites != null && config.logoSprites.Length > 0)
        {
            // The first logo sprite always goes to the main logo, which is sized to that sprite.
            logo.sprite = config.logoSprites[0];
            logo.SetNativeSize();
        }

        // A second logo sprite, when present, is shared by the top and bottom logos; with fewer
        // than two sprites, both are hidden.
        if (config.logoSprites != null && config.logoSprites.Length > 1)
        {
            logoTop.sprite = logoBottom.sprite = config.logoSprites[1];
            logoTop.gameObject.SetActive(true);
            logoBottom.gameObject.SetActive(true);
            logoTop.SetNativeSize();
            logoBottom.SetNativeSize();
        }
        else
        {
            logoTop.gameObject.SetActive(false);
            logoBottom.gameObject.SetActive(false);
        }

        if (config.outsideRingSprites != null && config.outsideRingSprites.Length > 0)
        {
            outsideRing.sprite = config.outsideRingSprites.RandomElement();
        }

        if (config.ringBackgroundSprites != null && config.ringBackgroundSprites.Length > 0)
        {
            ringBackground.sprite = config.ringBackgroundSprites.RandomElement();
        }

        if (config.traySprites != null && config.traySprites.Length > 0)
        {
            trayBackground.sprite = config.traySprites.RandomElement();
        }

        // A single random sprite is shared by every turnbuckle.
        if (config.turnbuckleSprites != null && config.turnbuckleSprites.Length > 0)
        {
            Sprite turnbuckleSprite = config.turnbuckleSprites.RandomElement();
            for (int i = 0; i < turnbuckles.Length; i++)
            {
                turnbuckles[i].sprite = turnbuckleSprite;
            }
        }

        // One random collection is chosen; every rope image starts on its first sprite, and the
        // collection is kept for LateUpdate.
        if (config.ropeSprites != null && config.ropeSprites.Length > 0)
        {
            BoutTypeConfiguration.SpiteCollection ropeCollection = config.ropeSprites.RandomElement();
            spritesForRopes = ropeCollection.sprites;
            for (int i = 0; i < ropeImages.Length; i++)
            {
                ropeImages[i].sprite = ropeCollection.sprites[0];
            }
        }

        // For each channel, the current level is read before the new one is set, and a closure
        // that restores that earlier level is added to onRevertAudioAdjustments.
        for (int i = 0; i < config.audioLevelAdjustments.Length; i++)
        {
            BoutTypeConfiguration.ChannelLevel channelLevel = config.audioLevelAdjustments[i];
            float currentLevel = Mixer.instance.GetLevelForTag(channelLevel.channel);
            Mixer.instance.SetLevelForTag(channelLevel.channel, channelLevel.level, true, false);
            onRevertAudioAdjustments += () =>
            {
                Mixer.instance.SetLevelForTag(channelLevel.channel, currentLevel, true, false);
            };
        }

        // These rates are only stored here; they take effect on the next SetCameraFlashRateLow or
        // SetCameraFlashRateHigh call.
        cameraFlashRateHigh = config.cameraFlashRateHigh;
        cameraFlashRateLow = config.cameraFlashRateLow;
        cameraSpotRateHigh = config.cameraSpotRateHigh;
        cameraSpotRateLow = config.cameraSpotRateLow;
    }

    /// <summary>
    /// Serializable set of art, celebration, music and audio-mix data for one bout type, edited in
    /// the inspector.
    /// </summary>
    [System.Serializable]
    public class BoutTypeConfiguration
    {
        [System.Serializable]
        public class SpiteCollection
        {
            public Sprite[] sprites;
        }

        [System.Serializable]
        public class ChannelLevel
        {
            public string channel;
            public float level;
        }

        /// <summary>
        /// Array slots that are empty or null leave the matching scene image unchanged in
        /// ConfigureForBoutType.
        /// </summary>
        public Sprite[] ringSprites;
        public Sprite[] logoSprites;
        public Sprite[] outsideRingSprites;
        public Sprite[] ringBackgroundSprites;
        public Sprite[] traySprites;
        public SpiteCollection[] ropeSprites;
        public Sprite[] turnbuckleSprites;
        public ParticleSystem interRoundCelebration;
        public ParticleSystem endOfBoutCelebration;
        public AudioSequence interRoundCelebrationAudio;
        public AudioSequence endOfBoutCelebrationAudio;
        public bool killFireworks;
        public string mixerModeName;
        public AudioClip[] musicTracks;
        public ChannelLevel[] audioLevelAdjustments;
        /// <summary>
        /// The flash rate defaults equal the Arena field defaults, so a configuration left at its
        /// defaults keeps the starting rates.
        /// </summary>
        public bool showSpotlights = true;
        // The camera flash.
        public float cameraFlashRateHigh = 40f;
        public float cameraFlashRateLow = 1f;
        public float cameraSpotRateHigh = 70f;
        public float cameraSpotRateLow = 3f;
        public float musicLevelAdjustment = 1f;
    }

    public enum Mode
    {
        Normal,
        SPARAO,
    }
}
