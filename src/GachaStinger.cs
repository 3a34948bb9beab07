/*
 * Drives the reveal screen for wrestlers pulled from a gacha pack, reading the pulled cards from
 * the shared MetaGame.gachaWrestlers list. When enabled it waits for MetaGame to be ready, shows
 * the selection layout that matches the number of pulled cards, and binds each card to a
 * GachaWrestler slot with a selection callback and a confirm callback. Confirming a slot switches
 * to the reveal panel, sets the tier visuals and clears that slot; for a duplicate it also fills
 * the duplicate panel, which Update shows after a delay. Closing the reveal goes back to
 * selection, or, once every slot is cleared, empties the shared list and opens the player's
 * wrestler list.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GachaStinger : MonoBehaviour
{
    [Header("selection")]
    public RectTransform selectionPanel;
    public Animator agentAnimator;
    public RectTransform agentContainer;
    /// <summary>
    /// One layout per pulled-card count: SetupSelection activates index count - 1 and hides the
    /// rest, so a count of 3 shows selectionLayouts[2].
    /// </summary>
    public RectTransform[] selectionLayouts;
    /// <summary>
    /// Slot arrays for each layout; GetUnrevealedWrestlersForLayout picks one by count, and any
    /// count other than 1 to 4 uses the layout-5 array.
    /// </summary>
    public GachaWrestler[] unrevealedWrestlersLayout1;
    public GachaWrestler[] unrevealedWrestlersLayout2;
    public GachaWrestler[] unrevealedWrestlersLayout3;
    public GachaWrestler[] unrevealedWrestlersLayout4;
    public GachaWrestler[] unrevealedWrestlersLayout5;

    /// <summary>
    /// Slot array of the active layout, chosen in SetupSelection and later used to deselect other
    /// slots and to test whether all slots are revealed.
    /// </summary>
    GachaWrestler[] unrevealedWrestlers;

    [Header("reveal")]
    public GameObject[] backgrounds;
    public GachaStingerWrestlerInfo wrestlerInfo;
    public RectTransform revealPanel;
    public FullBodyWrestler fullBodyWrestler;

    /// <summary>
    /// Toggled by tier in SetTierEffects: front hands show for tier 1 and up, back hands for tier 3
    /// and up.
    /// </summary>
    public GameObject[] handsFront;
    public GameObject[] handsBack;

    [Header("duplicates")]
    public DuplicatedWrestler duplicatedWrestlerPanel;

    [Header("other")]
    public ScreenHelper screenHelper;

    //for testing:
    bool debugMode;
    /// <summary>
    /// Seconds after a confirm during which OnCloseReveal ignores taps.
    /// </summary>
    public float tapDelay = 1.5f;
    /// <summary>
    /// Seconds the reveal panel must be active before the duplicate panel appears.
    /// </summary>
    public float duplicatedPanelAnimationDelay = 1f;

    /// <summary>
    /// Countdowns that are active only while positive; -1 means idle, and Update decrements them
    /// toward zero.
    /// </summary>
    float currentTapDelay = -1f;
    float currentDupeAnimationDelay = -1f;

    void Start()
    {
        // Initialize later polls MetaGame.ready before using any game data.
        MetaGame.Create();
        return;
    }

    //this is for debug mode only
    void CreateDebugWrestlers()
    {
        WrestlerDef booker = WrestlerDef.FindById("109");
        WrestlerDef brock = WrestlerDef.FindById("153");
        WrestlerDef mankind = WrestlerDef.FindById("3");
        WrestlerDef rock = WrestlerDef.FindById("219");
        WrestlerDef jericho = WrestlerDef.FindById("302");

        WrestlerCard wBooker = new WrestlerCard(null, booker);
        WrestlerCard wBrock = new WrestlerCard(null, brock);
        WrestlerCard wMankind = new WrestlerCard(null, mankind);
        WrestlerCard wRock = new WrestlerCard(null, rock);
        WrestlerCard wJericho = new WrestlerCard(null, jericho);

        // The shared list is set to null after a finished reveal, so it may need recreating here.
        if (MetaGame.gachaWrestlers == null)
        {
            MetaGame.gachaWrestlers = new List<WrestlerCard>();
        }
        MetaGame.gachaWrestlers.Add(wBooker);
        MetaGame.gachaWrestlers.Add(wBrock);
        MetaGame.gachaWrestlers.Add(wMankind);
        MetaGame.gachaWrestlers.Add(wRock);
        MetaGame.gachaWrestlers.Add(wJericho);
    }

    void OnEnable()
    {
        // Runs as a coroutine so setup can wait frames for MetaGame; it restarts each time the
        // object is enabled.
        StartCoroutine(Initialize());
    }

    void OnDisable()
    {
        if (UIAudio.instance != null && UIAudio.instance.gachaSilence)
        {
            UIAudio.instance.gachaSilence.Play();
        }
    }

    /// <summary>
    /// Waits one frame and then until MetaGame.ready, fades in and hooks the back button before
    /// resetting the panels. The agent's showAgent flag is set only if it is not already set.
    /// </summary>
    IEnumerator<object> Initialize()
    {
        yield return null;
        while (!MetaGame.ready) yield return null;
        ScreenFader.instance.FadeFromBlack();
        screenHelper.onBackButton = OnBackButton;

        if (debugMode)
        {
            CreateDebugWrestlers();
        }

        //set all screens to default:
        revealPanel.gameObject.SetActive(false);
        duplicatedWrestlerPanel.gameObject.SetActive(false);

        selectionPanel.gameObject.SetActive(true);
        // A count of 0 activates no layout and yields the layout-5 array, whose slots
        // SetGachaWrestlers then hides.
        SetupSelection(MetaGame.gachaWrestlers.Count);

        if (UIAudio.instance != null && UIAudio.instance.gachaDrummRoll != null)
        {
            UIAudio.instance.gachaDrummRoll.Play();
        }

        agentContainer.gameObject.SetActive(true);
        if (!agentAnimator.GetBool("showAgent"))
        {
            agentAnimator.SetBool("showAgent", true);
        }
    }

    void SetupSelection(int gachaCount)
    {
        for (int i = 0; i < selectionLayouts.Length; i++)
        {
            // Exactly one layout stays active when the count lies between 1 and
            // selectionLayouts.Length.
            selectionLayouts[i].gameObject.SetActive(i == (gachaCount - 1));
        }

        unrevealedWrestlers = GetUnrevealedWrestlersForLayout(gachaCount);

        SetGachaWrestlers(unrevealedWrestlers);
    }

    GachaWrestler[] GetUnrevealedWrestlersForLayout(int gachaCount)
    {
        if (gachaCount == 1) { return unrevealedWrestlersLayout1; }
        if (gachaCount == 2) { return unrevealedWrestlersLayout2; }
        if (gachaCount == 3) { return unrevealedWrestlersLayout3; }
        if (gachaCount == 4) { return unrevealedWrestlersLayout4; }
        return unrevealedWrestlersLayout5;
    }

    /// <summary>
    /// Binds the i-th pulled card to the i-th slot and hides the unused slots. With more cards than
    /// slots it logs a warning and changes nothing. Example: 2 cards in a 3-slot array activate
    /// slots 0 and 1 and hide slot 2.
    /// </summary>
    void SetGachaWrestlers(GachaWrestler[] gwList)
    {
        if (MetaGame.gachaWrestlers.Count > gwList.Length)
        {
            Debug.LogWarning($"More gacha wrestlers ({MetaGame.gachaWrestlers.Count})then stinger supports({gwList.Length})");
            return;
        }

        for (int i = 0; i < gwList.Length; i++)
        {
            if (i < MetaGame.gachaWrestlers.Count)
            {
                gwList[i].gameObject.SetActive(true);
                gwList[i].SetWrestler(MetaGame.gachaWrestlers[i], OnWrestlerSelection, OnGachaConfirm);
            }
            else
            {
                gwList[i].gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Called by a slot on its first tap: hides the agent if it is shown, deselects every other
    /// active slot so only one stays selected, and plays the selection cue.
    /// </summary>
    void OnWrestlerSelection(GachaWrestler selected)
    {
        if (agentContainer.gameObject.activeSelf && agentAnimator.GetBool("showAgent"))
        {
            agentAnimator.SetBool("showAgent", false);
        }
        DeselectGachaWrestlers(unrevealedWrestlers, selected);
        if (UIAudio.instance != null && UIAudio.instance.gachaWrestlerSelection)
        {
            UIAudio.instance.gachaWrestlerSelection.Play();
        }
    }

    void DeselectGachaWrestlers(GachaWrestler[] gwList, GachaWrestler selectedGachaWrestler)
    {
        for (int i = 0; i < gwList.Length; i++)
        {
            if (gwList[i].gameObject.activeSelf && gwList[i] != selectedGachaWrestler)
            {
                gwList[i].Deselect();
            }
        }
    }

    /// <summary>
    /// Called by a slot on its second tap. It starts the close-tap delay, swaps the selection panel
    /// for the reveal panel, fills the info and full-body views, and clears the slot so AllRevealed
    /// counts it.
    /// </summary>
    void OnGachaConfirm(GachaWrestler gw, WrestlerCard selectedWrestler)
    {
        currentTapDelay = tapDelay;

        revealPanel.gameObject.SetActive(true);

        SetTierEffects(selectedWrestler.def.tier);

        selectionPanel.gameObject.SetActive(false);
        wrestlerInfo.SetWrestler(selectedWrestler);

        fullBodyWrestler.SetWrestler(selectedWrestler);

        gw.ClearWrestler();
        if (debugMode)
        {
            currentDupeAnimationDelay = duplicatedPanelAnimationDelay;
            WrestlerCard dupeOriginalCard = new WrestlerCard(selectedWrestler);
            dupeOriginalCard.dupes = 1;
            dupeOriginalCard.xp = 70;
            duplicatedWrestlerPanel.SetWrestler(selectedWrestler, dupeOriginalCard);
        }
        else
        {
            // A dupeNumber above -1 schedules the duplicate panel; otherwise the countdown stays
            // at -1 and the panel never shows.
            MetaGame.GachaWrestlerCard card = MetaGame.meta.GetNextGachaWrestler(selectedWrestler);
            currentDupeAnimationDelay = -1;
            if (card.dupeNumber > -1)
            {
                currentDupeAnimationDelay = duplicatedPanelAnimationDelay;
                // Example: with dupes = 3 and dupeNumber = 1, allDupes is 2, so the panel compares
                // the card rewound to 1 dupe with the card rewound to 2.
                int allDupes = selectedWrestler.dupes - card.dupeNumber;
                WrestlerCard previousCard = MetaGame.meta.GetRewindedDuplicatedWrestler(selectedWrestler, allDupes - 1);
                WrestlerCard newCard = MetaGame.meta.GetRewindedDuplicatedWrestler(selectedWrestler, allDupes);
                duplicatedWrestlerPanel.SetWrestler(previousCard, newCard);
            }
        }

        // Reveal cues are indexed by tier minus one; a tier beyond the array plays nothing.
        if (UIAudio.instance != null && selectedWrestler.def.tier - 1 < UIAudio.instance.gachaReveal.Length)
        {
            UIAudio.instance.gachaReveal[selectedWrestler.def.tier - 1].Play();
        }
    }

    /// <summary>
    /// The duplicate countdown only advances while the reveal panel is active. It calls
    /// ShowDuplicatedPanel once, when it drops below zero, and then stops because the value is no
    /// longer positive.
    /// </summary>
    void Update()
    {
        if (currentTapDelay > 0f)
        {
            currentTapDelay -= Time.deltaTime;
        }

        if (currentDupeAnimationDelay > 0f)
        {
            if (revealPanel.gameObject.activeSelf)
            {
                currentDupeAnimationDelay -= Time.deltaTime;
                if (currentDupeAnimationDelay < 0)
                {
                    ShowDuplicatedPanel();
                }
            }
        }
    }

    void ShowDuplicatedPanel()
    {
        duplicatedWrestlerPanel.gameObject.SetActive(true);
    }

    /// <summary>
    /// Example: tier 2 activates backgrounds[1] and only the front hands, and tier 3 adds the back
    /// hands. All hands are hidden first, so a lower tier shown after a higher one does not keep
    /// the extra hands.
    /// </summary>
    void SetTierEffects(int tier)
    {
        for (int i = 0; i < backgrounds.Length; i++)
        {
            backgrounds[i].SetActive(tier == (i + 1));
        }

        for (int i = 0; i < handsFront.Length; i++)
        {
            handsFront[i].SetActive(false);
        }

        for (int i = 0; i < handsBack.Length; i++)
        {
            handsBack[i].SetActive(false);
        }

        if (tier >= 1)
        {
            for (int i = 0; i < handsFront.Length; i++)
            {
                handsFront[i].SetActive(true);
            }
        }

        if (tier >= 3)
        {
            for (int i = 0; i < handsBack.Length; i++)
            {
                handsBack[i].SetActive(true);
            }
        }
    }

    void OnBackButton()
    {
        // Until the Bout3Played tutorial gate is cleared, back goes to squad selection instead of
        // the wrestler list.
        if (!MetaGame.tutorial.IsGateCleared(TutorialGate.Bout3Played))
        {
            MetaGame.screens.ShowTab("squadselection", null, false, true);
        }
        else
        {
            OpenMyWrestlers();
        }
    }

    public void OnCloseReveal()
    {
        // Closing is ignored until tapDelay has elapsed since the confirm.
        if (currentTapDelay > 0f) return;

        if (!MetaGame.tutorial.IsGateCleared(TutorialGate.Bout3Played))
        {
            MetaGame.screens.ShowTab("squadselection", null, false, true);
        }
        else
        {
            // Everything after this runs in the callback passed to ShareWrestler; the second
            // argument is true when the card has no dupes.
            ShareToFacebook.ShareWrestler(fullBodyWrestler.wrestlerDef, fullBodyWrestler.wrestler.dupes == 0, () =>
            {
                // Once all slots are revealed the shared pull list is nulled and the wrestler list
                // opens; otherwise the panels return to selection with the agent hidden.
                if (AllRevealed(unrevealedWrestlers))
                {
                    if (UIAudio.instance != null && UIAudio.instance.gachaSilence)
                    {
                        UIAudio.instance.gachaSilence.Play();
                    }
                    MetaGame.gachaWrestlers = null;
                    OpenMyWrestlers();
                }
                else
                {
                    duplicatedWrestlerPanel.gameObject.SetActive(false);
                    revealPanel.gameObject.SetActive(false);
                    selectionPanel.gameObject.SetActive(true);
                    agentContainer.gameObject.SetActive(false);
                    if (UIAudio.instance != null && UIAudio.instance.gachaDrummRoll != null)
                    {
                        UIAudio.instance.gachaDrummRoll.Play();
                    }
                }
            });
        }
    }

    /// <summary>
    /// Closes the current screen and opens the wrestler picker, setting its static options in the
    /// show callback. Evo-type cards are filtered out, picking a wrestler opens its info card over
    /// a copy of the player's roster, and filter changes are saved to the player's filter
    /// selection.
    /// </summary>
    public void OpenMyWrestlers()
    {
        MetaGame.screens.CloseScreen();
        MetaGame.screens.ShowTab("dlg_pickwrestler", delegate (GameObject go) {
            PickWrestler.disabledFilterCallback = null;
            PickWrestler.selectionCallback = delegate (WrestlerCard w) {
                MetaGame.screens.ShowTab("infocard", delegate (GameObject go2) {
                    InfoCardTabController.SetWrestlers(new List<WrestlerCard>(MetaGame.player.wrestlers), w, (PickWrestlerFilter.Filter)MetaGame.player.filterSelection.inspectionFilter, MetaGame.player.filterSelection.inspectionFilterInverted);
                });
            };
            PickWrestler.filterCallback = delegate (WrestlerCard w) {
                return w.def.type != "evo";
            };
            PickWrestler.headerText = "MY WRESTLERS";
            PickWrestler.cautionAboutTeams = false;
            PickWrestler.compareWrestler = null;
            PickWrestler.showExpand = true;
            PickWrestler.showLockers = true;
            PickWrestler.lockerCallback = null;
            PickWrestler.defaultFilter = (PickWrestlerFilter.Filter)MetaGame.player.filterSelection.inspectionFilter;
            PickWrestler.defaultInvertedFilter = MetaGame.player.filterSelection.inspectionFilterInverted;
            PickWrestler.filterChangedCallback = delegate (PickWrestlerFilter.Filter newFilter, bool inverted) {
                MetaGame.player.filterSelection.inspectionFilter = (int)newFilter;
                MetaGame.player.filterSelection.inspectionFilterInverted = inverted;
                MetaGame.player.filterSelection.Save();
            };
        });
    }

    /// <summary>
    /// Returns true when no slot in the array holds a wrestler; slots that were never bound also
    /// count as revealed.
    /// </summary>
    bool AllRevealed(GachaWrestler[] gwList)
    {
        for (int i = 0; i < gwList.Length; i++)
        {
            if (!gwList[i].isRevealed)
            {
                return false;
            }
        }
        return true;
    }
}
