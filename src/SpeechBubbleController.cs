/*
 * Shows ability speech, thought and confirm bubbles over wrestlers. Each kind comes from its own
 * prefab pool, cleared and pre-filled in Awake, and has an open list so all bubbles can be closed
 * together. SpawnBubble tries each of the wrestler puck's attach points from the last index down.
 * It scores how much of the bubble falls outside the play area and how much it overlaps solid
 * colliders, then keeps the lowest score. Closing plays the bubble's close and returns it to its
 * pool when that finishes; a fling start closes every open bubble.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SpeechBubbleController : MonoBehaviour
{
    private const int SPEECH_BUBBLE_PRECREATE_COUNT = 6;
    private const int THOUGHT_BUBBLE_PRECREATE_COUNT = 2;
    private const int CONFIRM_BUBBLE_PRECREATE_COUNT = 2;

    public GameObject abilitiesSpeechBubbleTemplate;
    public GameObject abilitiesThoughtBubbleTemplate;
    public GameObject abilitiesConfirmBubbleTemplate;

    private IPoolHandler<AbilitiesSpeechBubble> confirmBubblePool;
    private IPoolHandler<AbilitiesSpeechBubble> speechBubblePool;
    private IPoolHandler<AbilitiesSpeechBubble> thoughtBubblePool;
    private List<AbilitiesSpeechBubble> openSpeechBubbles;
    private List<AbilitiesSpeechBubble> openThoughtBubbles;
    private List<AbilitiesSpeechBubble> openConfirmBubbles;

    /// <summary>
    /// Reusable buffer for the non-allocating overlap query, so at most 8 overlaps are scored per
    /// trial position and any extras are ignored.
    /// </summary>
    private const int MAX_COLLIDERS = 8;
    private Collider2D[] colliders;

    private void Awake()
    {
        this.openSpeechBubbles = new List<AbilitiesSpeechBubble>();
        this.openThoughtBubbles = new List<AbilitiesSpeechBubble>();
        this.openConfirmBubbles = new List<AbilitiesSpeechBubble>();
        // Pools come from a shared singleton manager keyed by template; each is cleared and then
        // pre-filled with its count.
        PrefabPoolManager<AbilitiesSpeechBubble> instance = SingletonClass<PrefabPoolManager<AbilitiesSpeechBubble>>.instance;

        this.speechBubblePool = instance.GetPool(this.abilitiesSpeechBubbleTemplate);
        this.speechBubblePool.Clear();
        this.speechBubblePool.PreCreate(SPEECH_BUBBLE_PRECREATE_COUNT);

        this.thoughtBubblePool = instance.GetPool(this.abilitiesThoughtBubbleTemplate);
        this.thoughtBubblePool.Clear();
        this.thoughtBubblePool.PreCreate(THOUGHT_BUBBLE_PRECREATE_COUNT);

        this.confirmBubblePool = instance.GetPool(this.abilitiesConfirmBubbleTemplate);
        this.confirmBubblePool.Clear();
        this.confirmBubblePool.PreCreate(CONFIRM_BUBBLE_PRECREATE_COUNT);

        // The fling handler is attached only when a Match exists at Awake.
        if (Match.instance != null)
        {
            Match.instance.onFlingStart += (Wrestler w, Vector2 v, bool isRemoteEcho) =>
            {
                this.CloseAllBubbles();
            };
        }

        this.colliders = new Collider2D[MAX_COLLIDERS];
    }

    public AbilitiesSpeechBubble SpawnSpeechBubble(Wrestler wrestler, AbilityDef def)
    {
        // Only speech bubbles are refused for wrestlers outside the ring.
        if (wrestler.IsOutOfRing)
            return null;
        return this.SpawnBubble(wrestler, this.speechBubblePool, this.openSpeechBubbles, def);
    }

    public AbilitiesSpeechBubble SpawnThoughtBubble(Wrestler wrestler, AbilityDef def)
    {
        return this.SpawnBubble(wrestler, this.thoughtBubblePool, this.openThoughtBubbles, def);
    }

    public AbilitiesSpeechBubble SpawnConfirmBubble(Wrestler wrestler, AbilityDef def)
    {
        return this.SpawnBubble(wrestler, this.confirmBubblePool, this.openConfirmBubbles, def);
    }

    public void CloseSpeechBubble(AbilitiesSpeechBubble bubble)
    {
        // The bubble leaves its open list right away, while its return to the pool waits for the
        // close callback.
        this.CloseBubble(bubble, this.speechBubblePool);
        this.openSpeechBubbles.Remove(bubble);
    }

    public void CloseThoughtBubble(AbilitiesSpeechBubble bubble)
    {
        this.CloseBubble(bubble, this.thoughtBubblePool);
        this.openThoughtBubbles.Remove(bubble);
    }

    public void CloseConfirmBubble(AbilitiesSpeechBubble bubble)
    {
        this.CloseBubble(bubble, this.confirmBubblePool);
        this.openConfirmBubbles.Remove(bubble);
    }

    private void CloseBubble(AbilitiesSpeechBubble bubble, IPoolHandler<AbilitiesSpeechBubble> pool)
    {
        bubble.CloseBubble(() => pool.ReleaseObject(bubble));
    }

    private void CloseBubbles(List<AbilitiesSpeechBubble> openBubbles, IPoolHandler<AbilitiesSpeechBubble> pool)
    {
        for (int i = 0; i < openBubbles.Count; ++i)
        {
            this.CloseBubble(openBubbles[i], pool);
        }
        // The list is cleared after every bubble has been told to close, and each returns to its
        // pool on its own callback.
        openBubbles.Clear();
    }

    public void CloseAllBubbles()
    {
        this.CloseBubbles(this.openSpeechBubbles, this.speechBubblePool);
        this.CloseBubbles(this.openThoughtBubbles, this.thoughtBubblePool);
        this.CloseBubbles(this.openConfirmBubbles, this.confirmBubblePool);
    }

    private AbilitiesSpeechBubble SpawnBubble(Wrestler wrestler, IPoolHandler<AbilitiesSpeechBubble> pool, List<AbilitiesSpeechBubble> openList, AbilityDef def)
    {
        // Dead wrestlers get no bubble, so callers must handle a null.
        if (wrestler.dead)
            return null;

        var speechBubble = pool.GetObject();
        // Kept inactive while trial positions are measured.
        speechBubble.gameObject.SetActive(false);

        speechBubble.transform.SetParent(Arena.instance.callouts, true);
        
        Bounds playArea = Arena.instance.GetPlayArea();
        // Encapsulating a point at the bounds' min x and y only widens z to include 0, so rect
        // corners with z of 0 pass the Contains check.
        playArea.Encapsulate(new Vector3(playArea.min.x, playArea.min.y, 0));

        int finalPosIndex = 0;
        float minError = float.MaxValue;
        // Indexes are tried from last to first, and strict less-than keeps the higher index on
        // ties. The first position with zero error ends the search.
        for (int i = speechBubble.bubbleData.Length - 1; i >= 0; --i)
        {
            speechBubble.transform.position = wrestler.puck.abilitiesSpeechBubbleAttachPoints[i].transform.position;
            Rect rect = speechBubble.GetPosition(i);

            float errorScore = 0;

            // The error is the bubble area outside the play area: a 100×40 rect with a 30×40 strip
            // outside adds 1200.
            if (!playArea.Contains(rect.min) || !playArea.Contains(rect.max))
            {
                Rect intersection;
                Geometry.Intersects(Geometry.ToRect(playArea), rect, out intersection);
                errorScore += Geometry.Area(rect) - Geometry.Area(intersection);
            }

            // check for collision with other stuff; give UI a lot of weight if we're clipping the HP UI
            int numOverlaps = Physics2D.OverlapAreaNonAlloc(rect.min, rect.max, this.colliders, (1 << LayerUtils.LayerUI) | (1 << LayerUtils.LayerDefault));
            for (int j = 0; j < numOverlaps; ++j)
            {
                if (this.colliders[j].isTrigger)
                    continue;

                if (this.colliders[j].gameObject == wrestler.gameObject)
                    continue;

                Rect overlapRect;
                Geometry.Intersects(Geometry.ToRect(this.colliders[j].bounds), rect, out overlapRect);

                // For example, a 10×5 overlap with a UI-layer collider adds 150.
                errorScore += overlapRect.width * overlapRect.height * (this.colliders[j].gameObject.layer == LayerUtils.LayerUI ? 3 : 1);
            }

            if (errorScore < minError)
            {
                minError = errorScore;
                finalPosIndex = i;
                if (minError == 0) // just pick the highest priority one with zero error
                    break;
            }
        }

        // The transform is set again because the loop left it at the last position tried.
        Transform poseNub = wrestler.puck.abilitiesSpeechBubbleAttachPoints[finalPosIndex];
        speechBubble.transform.position = poseNub.transform.position;
        if (!speechBubble.gameObject.activeInHierarchy)
        {
            speechBubble.ClearAbilities();
        }

        speechBubble.gameObject.SetActive(true);
        speechBubble.SetAbility(def, finalPosIndex);
        speechBubble.SetWrestler(wrestler);

        // make sure wrestler is rendered above all speech bubbles
        // this is not compatible with how we're using actual sorting layers for the wrestlers/ring
        // so I'm just rshuffling entries in the ui-level hierarchy
        wrestler.transform.SetAsLastSibling();
        

        openList.Add(speechBubble);
        return speechBubble;
    }

    /// <summary>
    /// The ray origin is used as a world point, and UI colliders are searched within ±1 unit of it.
    /// The bubble component is looked up two parents above the hit collider.
    /// </summary>
    public AbilitiesSpeechBubble FindBubbleAtScreenPt(Vector2 pt)
    {
        Ray ray = Camera.main.ScreenPointToRay(pt);
        Collider2D overlap = Physics2D.OverlapArea(ray.origin - Vector3.one, ray.origin + Vector3.one, 1 << LayerUtils.LayerUI);
        if (overlap == null)
            return null;

        return overlap.transform.parent.parent.GetComponent<AbilitiesSpeechBubble>();
    }
}
