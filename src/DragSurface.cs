/*
 * Turns pointer drags on a UI surface into fling input for the active wrestler. OnDrag scales each
 * screen-space delta into arena units and forwards it. OnEndDrag closes the drag and fires the
 * fling callbacks when the wrestler reports a completed fling. A pointer-up that was not part of a
 * drag flips pucks and opens ability tooltips instead. The screen-to-arena scale is recomputed
 * whenever the arena's play area changes, and the dragging flag tells the handlers whether a
 * release belongs to a drag.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Mouse input surface for player wrestler handling.
/// </summary>
public class DragSurface : MonoBehaviour, IDragHandler, IEndDragHandler, IPointerUpHandler
{
    public float fastTimeScale = 2.5f;

    public Match match;
    public Action<Wrestler> onFling, onFlingOneShot;
    public Action onShowAbilityTutorialOneShot;
    public GameObject startPointMarker;

    IMatchController matchController;
    Vector2 scaleScreenToArena;
    bool dragging;

    void Awake()
    {
        if (startPointMarker)
            startPointMarker.SetActive(false);
        Arena.instance.onRecalculatePlayArea += RecalculateScale;
        // The match is used only through its IMatchController interface, to read the active
        // wrestler.
        matchController = match;
        RecalculateScale();
    }

    void RecalculateScale()
    {
        Bounds bounds = Arena.instance.GetPlayArea();
        float width = bounds.max.x - bounds.min.x;
        float height = bounds.max.y - bounds.min.y;

        // Arena units per pixel on each axis; e.g. a 20-unit-wide play area on a 1000-pixel screen
        // gives 0.02, so a 50-pixel drag becomes 1 unit.
        scaleScreenToArena = new Vector2(width / Screen.width, height / Screen.height);
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        dragging = false;

        Wrestler w = matchController.activeWrestler;

        if (startPointMarker)
            startPointMarker.SetActive(false);

        // Branches are tried in order: a showing result stinger consumes the release to dismiss
        // itself, and a move in progress, an AI or remote turn, the AI turn stinger, or an active
        // spotlight all ignore it.
        if (Match.instance.stingers.ShowingResultStinger())
        {
            Match.instance.stingers.ResultStingerDismissed();
        }
        else if ((w != null && (w.moveInProgress || w.isAI || w.isRemote)) ||
            Match.instance.stingers.aiTurnStinger.gameObject.activeInHierarchy)
        {
        }
        else if (Arena.instance.spotlightController.gameObject.activeSelf)
        {
            // Do nothing.
        }
        else if (Time.timeScale == 0f)
        {
            w.CancelFling(true);
        }
        else if (w != null && w.isActive && !w.isAI && !w.isRemote && !w.team.AllDead && w.team.HitPoints > 0 && !w.flung && !Arena.instance.spotlightController.houseLightsDown && !w.MustSkipGo() && !TutorialScreen.instance.gameObject.activeInHierarchy)
        {
            // Eligibility is rechecked in full at release, and the fling callbacks run only when
            // the wrestler reports that the drag produced a fling.
            bool done = w.OnDragEnd(eventData.position);
            if (done)
            {
                if (onFling != null)
                    onFling(w);
                if (onFlingOneShot != null)
                {
                    onFlingOneShot(w);
                    // Cleared after firing so it applies to one fling only.
                    onFlingOneShot = null;
                }
            }
        }
    }

    public void OnDrag(PointerEventData eventData)
    {
        Wrestler w = matchController.activeWrestler;

        // The marker is placed once per drag, at the pointer position of the first drag event.
        if (!dragging)
        {
            if (startPointMarker)
            {
                Ray ray = Camera.main.ScreenPointToRay(eventData.position);
                startPointMarker.transform.position = ray.origin;
                startPointMarker.SetActive(true);
            }
        }

        dragging = true;

        if (w != null && w.isActive && !w.isAI && !w.isRemote && !w.team.AllDead && w.team.HitPoints > 0 && !TutorialScreen.instance.gameObject.activeInHierarchy)
        {
            // The per-event delta is used, not the absolute position, so the wrestler receives
            // incremental movement in arena units.
            Vector2 p = eventData.delta;
            p.Scale(scaleScreenToArena);
            w.OnDrag(p);
        }
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        Wrestler w = matchController.activeWrestler;

        // Only a release that ended no drag, before the active wrestler is flung, can flip pucks
        // or open a tooltip.
        if (!dragging && w != null && !w.flung)
        {
            Arena.instance.FlipAnyPuckAt(eventData.position);

            AbilitiesSpeechBubble bubble = Arena.instance.speechBubbleController.FindBubbleAtScreenPt(eventData.position);
            if (bubble != null)
            {
                if (onShowAbilityTutorialOneShot != null)
                {
                    onShowAbilityTutorialOneShot();
                    // The tutorial hook fires at most once, on the first tapped bubble.
                    onShowAbilityTutorialOneShot = null;
                }
                Match.instance.toolTips.ShowToolTip(bubble.ability, bubble.wrestler.def);
            }
        }
    }
}
