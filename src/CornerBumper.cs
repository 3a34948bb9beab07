/*
 * Holds a wrestler on a corner trigger. While a player fling is in progress, a moving wrestler
 * inside the circle is reported through onEnterDuringTurn, and Accept moves a wrestler onto the
 * corner and switches it to the disposal layer. Update drops the occupant once it strays more than
 * one unit away. ReleaseOccupant waits for the occupant to finish arriving before restoring its
 * layer and calling back. In default arena mode it also shows the turnbuckle indicator when the
 * active wrestler is a human whose team has another wrestler with a turnbuckle attack.
 */
using System;
using UnityEngine;

public class CornerBumper : MonoBehaviour
{
    public float moveSpeed = 0.5f;
    public GameObject turnbuckleIndicator;
    /// <summary>
    /// Invoked for living, non-reentering wrestlers that enter, or keep moving within, the trigger
    /// during a player fling while the corner is empty.
    /// </summary>
    public Action<Wrestler> onEnterDuringTurn;
    /// <summary>
    /// Optional one-shot hook that ReleaseOccupant runs in place of the immediate release, passing
    /// the release step as its continuation, then clears.
    /// </summary>
    public Action<Action> onReleaseOneShot;

    [ButtonAttribute("DumpInfo", "Dump Info")]
    public bool debugDumpInfo;

    [NonSerialized]
    public Wrestler occupant;
    [NonSerialized]
    public bool occupantInPosition;

    CircleCollider2D _collider;
    float _startRadius;

    private void DumpInfo()
    {
        Debug.Logf(this, "/({0}): occupant={1}, occupantInPosition={2}, occupant.rigidbody2D={3}", this, occupant, occupantInPosition, occupantInPosition ? occupant.GetComponent<Rigidbody2D>() : null);
    }

    void Start()
    {
        turnbuckleIndicator.SetActive(false);
        if (Arena.instance.mode == ArenaMode.Default && Match.instance)
        {
            Match.instance.onActiveWrestlerChanged += (newActive, oldActive) =>
                {
                    turnbuckleIndicator.SetActive(!newActive.isAI && newActive.team.AnyWrestler(true, w => w != newActive && w.hasTurnbuckleAttack) && !newActive.MustSkipGo());
                };
        }

        _collider = GetComponent<CircleCollider2D>();
        _startRadius = _collider.radius;
        // _startRadius must be captured before this call because SetRadius divides by it.
        SetRadius(SingletonClass<DebugSettings>.instance.aerialRadius);
    }

    void Update()
    {
        if (occupantInPosition)
        {
            if (occupant &&
                (occupant.position3 - transform.position).sqrMagnitude > 1f)
            {
                // Squared distance above 1 means more than one unit from the corner; e.g. an
                // occupant 1.2 units away (1.44) is dropped and returned to the default layer.
                occupantInPosition = false;
                occupant.SetLayer(LayerUtils.LayerDefault);
                occupant = null;
            }
        }
    }

    public void Accept(Wrestler w)
    {
        occupant = w;
        occupant.SetLayer(LayerUtils.LayerDisposal);
        occupantInPosition = false;
        // Leftover motion is cleared before the snap or tween, and occupantInPosition stays false
        // until arrival.
        occupant.velocity = Vector2.zero;

        // High speed skips the tween and marks the occupant in position at once.
        if (SingletonClass<DebugSettings>.instance.HighSpeed)
        {
            occupant.SetPosition(transform.position);
            occupant.velocity = Vector2.zero;
            occupantInPosition = true;
        }
        else
        {
            HOTweenUtils.TweenTo(occupant.transform, transform.position, moveSpeed, delegate
            {
                occupant.puck.ClimbTurnbuckle();
                occupant.velocity = Vector2.zero;
                occupantInPosition = true;
            });
        }
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        // Entries are ignored while a wrestler is already held, outside default mode, or when no
        // player fling is running.
        if (!occupant && Arena.instance.mode == ArenaMode.Default && Match.instance && Match.instance.isPlayerFlingInProgress)
        {
            Wrestler.IfWrestler(other, delegate(Wrestler w)
            {
                if (!w.dead && !w.reentering && onEnterDuringTurn != null)
                    onEnterDuringTurn(w);
            });
        }
    }

    // Needed in case another wrestler was already in this area when they start their move.
    void OnTriggerStay2D(Collider2D other)
    {
        // Only non-trigger colliders whose body is moving (speed squared above 0.01) are passed
        // on, so resting wrestlers do not repeat the enter logic each frame.
        if (other.isTrigger)
            return;

        var myBody = other.GetComponent<Rigidbody2D>();
        if (myBody.velocity.sqrMagnitude > 0.01f)
            OnTriggerEnter2D(other);
    }

    public void ReleaseOccupant(Action onComplete)
    {
        if (occupant)
        {
            const float timeout = 2f;
            // The check below runs repeatedly until it returns true: either the occupant is in
            // position, or two seconds have passed.
            float endTime = Time.time + timeout;

            EventUtils.CallUntil(
                () =>
                {
                    if (occupantInPosition)
                    {
                        // Cleared first so Update and later releases no longer treat the occupant
                        // as placed.
                        occupantInPosition = false;
                        if (onReleaseOneShot != null)
                        {
                            onReleaseOneShot(
                                () =>
                                {
                                    if (occupant)
                                    {
                                        occupant.SetLayer(LayerUtils.LayerDefault);
                                        occupant = null;
                                    }
                                    onComplete();
                                });
                            onReleaseOneShot = null;
                        }
                        else
                        {
                            if (occupant)
                            {
                                occupant.SetLayer(LayerUtils.LayerDefault);
                                occupant = null;
                            }
                            onComplete();
                        }
                        return true;
                    }

                    if (Time.time > endTime)
                    {
                        // Something went wrong? Just release anyway.
                        onComplete();
                        // On timeout the pending one-shot hook is discarded without being called.
                        onReleaseOneShot = null;
                        return true;
                    }

                    return false;
                });
        }
        else
        {
            // With no occupant the callback runs at once and any pending one-shot hook is
            // discarded.
            onComplete();
            onReleaseOneShot = null;
        }
    }

    public void SetRadius(float aerialRadius)
    {
        // Scale is relative to the collider's original radius; e.g. start radius 0.5 and aerial
        // radius 1.5 give a uniform scale of 3.
        transform.localScale = Vector3.one * (aerialRadius / _startRadius);
    }
}
