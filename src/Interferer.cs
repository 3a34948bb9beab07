/*
 * Drives a ringside figure that moves between interference points around the arena and strikes
 * wrestlers of the other team. Awake builds a child Puck, and InitialiseFromMarker sets its team,
 * flags, stats and position. It also subscribes to match events. On each active-wrestler change it
 * moves to a random interference point unless it is tussling. When a fling ends, it tussles with
 * each opposing wrestler inside its collider and deals scaled damage. If duringTurnInterference is
 * set, a bumping opponent that enters its trigger is grabbed and stopped. Routes follow the arena
 * bounds through corner points rather than cutting across.
 */
using System.Collections.Generic;
using MoPuck.Util;
using UnityEngine;

public class Interferer : NonAttackDamager, IAttack {
    // sets from marker itself
    public bool postTurnInterference;
    public bool duringTurnInterference;
    public Team team;
    public bool playerTeam;

    // runtime changes
    public Geometry.Edge edge;

    public bool canMove = true;
    public float moveSpeed = 1200f;
    public float tussleSpeed = 600f;
    public float tussleDelay = 0.5f;
    public float atkMultiplier = 2f;
    public GameObject grabParticle;
    public GameObject puckTemplate;
    public AudioSequence impactAudio;

    public RectTransform[] indicators;

    /// <summary>
    /// Set for the whole tussle sequence and cleared only after the return tween finishes; while it
    /// is set, active-wrestler changes do not trigger a move.
    /// </summary>
    private bool _tussling = false;
    private Puck puck;

    private float _colliderRadius;
    private CircleCollider2D _circleCollider;

    /// <summary>
    /// Setting the radius also resizes the indicators, so the visual and the catchment stay in
    /// step.
    /// </summary>
    public float CatchmentRadius {
        get { return _circleCollider.radius; }
        set {
            _circleCollider.radius = value;
            SetIndicatorSize();
        }
    }

    void Awake() {
        // The puck is created in Awake so that Start and InitialiseFromMarker can use it.
        puck = GameObjectUtils.InstantiateGetComponent<Puck>(puckTemplate, transform);
        puck.transform.localPosition = Vector3.zero;
        _circleCollider = GetComponent<CircleCollider2D>();
    }

    void Start() {
        SetIndicatorSize();
        puck.SetPuckShape(!playerTeam);
        puck.CheckVisualElements();
        // onFlingEnd is subscribed in InitialiseFromMarker instead; OnDestroy removes both
        // handlers.
        Match.instance.onActiveWrestlerChanged += OnActiveWrestlerChanged;
    }

    void Update() {
    }

    void OnDestroy() {
        if (Match.instance) {
            Match.instance.onFlingEnd -= FlingEnded;
            Match.instance.onActiveWrestlerChanged -= OnActiveWrestlerChanged;
        }
        // The puck's shadow object is destroyed explicitly when the interferer goes.
        UnityEngine.Object.Destroy(puck.shadow.gameObject);
    }

    void OnActiveWrestlerChanged(Wrestler newW, Wrestler oldW) {
        if (!_tussling) {
            MoveToRandomLocation();
        }
    }

    public void InitialiseFromMarker(InterfererMarker marker, Dictionary<string, string> gimmickArgs) {
        Match.instance.onFlingEnd += FlingEnded;
        // Player markers map to team 1 and all others to team 2.
        this.team = Match.instance.GetTeam(marker.playerTeam ? 1 : 2);
        this.playerTeam = marker.playerTeam;
        this.postTurnInterference = marker.postTurnInterference;
        this.duringTurnInterference = marker.duringTurnInterference;
        // gimmickArgs must contain an "id" key; the Dictionary indexer throws KeyNotFoundException
        // if it does not.
        this.puck.def = MetaGame.meta.wrestlers[gimmickArgs["id"]];
        this.puck.Size = puck.def.playerSize;
        // worldPositionStays is true, so reparenting keeps the world position until it is set to
        // the marker's on the next line.
        this.transform.SetParent(Arena.instance.transform, true);
        this.transform.position = marker.transform.position;
    }

    void FlingEnded(Wrestler w) {
        // Turns the local radius into world units by multiplying (radius, 0, 0) by the transform
        // matrix. The vector becomes a Vector4 with w = 0, so translation is ignored. With a
        // uniform world scale of 2, a radius of 50 becomes 100.
        _colliderRadius = (_circleCollider.transform.localToWorldMatrix * new Vector3(_circleCollider.radius, 0, 0)).magnitude;
        // Only colliders on the Default layer are considered.
        Collider2D[] cols = Physics2D.OverlapCircleAll(transform.position, _colliderRadius, 1 << LayerUtils.LayerDefault);
        cols.Each(c => {
            if (c.GetComponent<Rigidbody2D>() &&
                c.GetComponent<Rigidbody2D>().gameObject) {
                var wh = c.GetComponent<Rigidbody2D>().gameObject.GetComponent<WrestlerHealth>();
                // Each opposing wrestler found starts its own tussle. Each one deals the puck's
                // attack times atkMultiplier, so an attack of 30 with the default 2 deals 60.
                if (wh && wh.wrestler.team.team != team.team) {
                    // The interferer first tweens to the midpoint between itself and the wrestler;
                    // the damage is applied on arrival.
                    Tussle((transform.position + wh.wrestler.position3) * 0.5f, () => {
                        Damage(wh, puck.def.attack * atkMultiplier, impactAudio, transform.position);
                    });
                }
            }
        });
    }

    [Button("MoveToRandomLocation", null, null)]
    public bool debugMoveToRandomLocation;

    public void MoveToRandomLocation() {
        Geometry.Edge randomEdge;
        // RandomInterferencePoint returns the point and hands back its edge through the out
        // parameter.
        var destination = Arena.instance.RandomInterferencePoint(out randomEdge);
        MoveToNewLocation(destination, randomEdge, null);
    }

    /// <summary>
    /// Picks a route by comparing destinationEdge with the current edge. The same edge gives one
    /// eased tween. Two parallel edges give three legs through the arena bounds. Perpendicular
    /// edges give two legs through one corner point. onComplete runs only after the final leg.
    /// </summary>
    public void MoveToNewLocation(Vector2 destination, Geometry.Edge destinationEdge, System.Action onComplete) {
        if (destinationEdge == edge) {  // move straight across
            TweenTo(destination, moveSpeed, Holoville.HOTween.EaseType.EaseInOutCubic, onComplete);
        } else if (Geometry.IsVertical(destinationEdge) == Geometry.IsVertical(edge)) { // same plane
            Vector2 intermediatePoint, midwayPoint;
            Bounds arenaBounds = Arena.instance.GetInterferenceBounds();
            if (Geometry.IsVertical(destinationEdge)) { // along horizontal plane
                // Moves to the top or bottom bound, chosen by the sign of y (below 0 picks min.y),
                // then crosses to the destination's side bound, then runs along that side to the
                // destination.
                intermediatePoint = new Vector2(transform.position.x, transform.position.y < 0 ? arenaBounds.min.y : arenaBounds.max.y);
                midwayPoint = new Vector2(destinationEdge == Geometry.Edge.Right ? arenaBounds.max.x : arenaBounds.min.x, intermediatePoint.y);
            } else {    // along vertical plane
                // Same pattern turned 90 degrees: to the left or right bound chosen by the sign of
                // x, across to the destination's top or bottom bound, then on to the destination.
                intermediatePoint = new Vector2(transform.position.x < 0 ? arenaBounds.min.x : arenaBounds.max.x, transform.position.y);
                midwayPoint = new Vector2(intermediatePoint.x, destinationEdge == Geometry.Edge.Top ? arenaBounds.max.y : arenaBounds.min.y);
            }

            TweenTo(intermediatePoint, moveSpeed, Holoville.HOTween.EaseType.EaseInCubic, () => {
                TweenTo(midwayPoint, moveSpeed, Holoville.HOTween.EaseType.Linear, () => {
                    TweenTo(destination, moveSpeed, Holoville.HOTween.EaseType.EaseOutCubic, onComplete);
                });
            });
        } else {    // change planes
            // Builds the corner that keeps the coordinate held fixed along the current edge and
            // takes the one fixed along the destination edge. From the bottom at (100, -300) to
            // the left at (-400, 50), the corner is (-400, -300).
            Vector2 intermediatePoint = Vector2.zero;
            switch (edge) {
                case Geometry.Edge.Bottom:
                    intermediatePoint.y = transform.position.y;
                    break;
                case Geometry.Edge.Top:
                    intermediatePoint.y = transform.position.y;
                    break;
                case Geometry.Edge.Left:
                    intermediatePoint.x = transform.position.x;
                    break;
                case Geometry.Edge.Right:
                    intermediatePoint.x = transform.position.x;
                    break;
            }
            switch (destinationEdge) {
                case Geometry.Edge.Bottom:
                    intermediatePoint.y = destination.y;
                    break;
                case Geometry.Edge.Top:
                    intermediatePoint.y = destination.y;
                    break;
                case Geometry.Edge.Left:
                    intermediatePoint.x = destination.x;
                    break;
                case Geometry.Edge.Right:
                    intermediatePoint.x = destination.x;
                    break;
            }

            TweenTo(intermediatePoint, moveSpeed, Holoville.HOTween.EaseType.EaseInCubic, () => {
                TweenTo(destination, moveSpeed, Holoville.HOTween.EaseType.EaseOutCubic, onComplete);
            });
        }

        // edge is updated as soon as the route starts, before any tween finishes, so a later call
        // routes as though the move has already arrived.
        edge = destinationEdge;
    }

    /// <summary>
    /// The duration is distance divided by speed, so speed is in units per second: 600 units at the
    /// default moveSpeed of 1200 take 0.5 s. Only x and y are tweened; z is kept.
    /// </summary>
    Holoville.HOTween.Tweener TweenTo(Vector2 destination, float moveSpeed, Holoville.HOTween.EaseType easeType, System.Action onComplete) {
        return Holoville.HOTween.HOTween.To(transform, ((destination - (Vector2)transform.position).magnitude) / moveSpeed,
            new Holoville.HOTween.TweenParms()
            .Prop("position", new Vector3(destination.x, destination.y, transform.position.z))
            .Ease(easeType)
            .OnComplete(() => {
                if (onComplete != null)
                    onComplete();
            }));
    }

    void Tussle(Vector3 where, System.Action tussleAction) {
        _tussling = true;
        // The start and end registrations enclose the whole tussle; the end is registered only
        // after the return tween completes.
        Match.instance.RegisterAutomatedAttackStart(null);
        TweenTo(where, tussleSpeed, Holoville.HOTween.EaseType.EaseInOutCubic, () => {
            // The action runs on arrival. After tussleDelay the interferer returns to the nearest
            // interference point at tussleSpeed.
            tussleAction();
            EventUtils.CallAfter(tussleDelay, false, () => {
                TweenTo(Arena.instance.NearestInterferencePoint(transform.position), tussleSpeed, Holoville.HOTween.EaseType.EaseInOutCubic, () => {
                    Match.instance.RegisterAutomatedAttackEnd(null);
                    _tussling = false;
                });
            });
        });
    }

    void OnTriggerEnter2D(Collider2D other) {
        // Acts only on opposing wrestlers that are mid-bump. The tween target is the wrestler's
        // position at entry, while the particle spawn, attack cancel and velocity reset happen on
        // arrival.
        if (duringTurnInterference) {
            Wrestler.IfWrestler(other, w => {
                if (w.bumpInProgress && w.team.team != team.team) {
                    Tussle(w.position3, () => {
                        ParticleCache c = ParticleCache.CacheForPrefab(grabParticle, 3);
                        c.Spawn((w.position3 + transform.position) / 2, Quaternion.identity);
                        w.CancelAttack();
                        w.velocity = Vector3.zero;
                    });
                }
            });
        }
    }

    public void SetIndicatorSize() {
        indicators.Each(i => {
            // Width and height are both set to the collider's local radius.
            i.sizeDelta = new Vector2(_circleCollider.radius, _circleCollider.radius);
        });
    }

    public override string AttackName {
        get {
            return "Interference";
        }
    }
}
