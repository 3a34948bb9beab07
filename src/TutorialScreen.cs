using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TutorialScreen : MonoBehaviour
{
    /// <summary>
    /// Set in Awake and cleared in OnDestroy. Only Show, Hide and TutorialBlockingBackButton check
    /// it for null; the other static members dereference it directly.
    /// </summary>
    public static TutorialScreen instance;

    public GameObject pointer;

    public RectTransform spinner;
    public RectTransform blockAll;
    public RectTransform blockLeft;
    public RectTransform blockRight;
    public RectTransform blockTop;
    public RectTransform blockBottom;
    /// <summary>
    /// Set by a tap on the area or on the helper's button, and consumed by RunSequence.
    /// </summary>
    bool userTappedArea;

    Canvas tutorialCanvas;

    /// <summary>
    /// Net changes made by the tutorial, kept so RestoreEnabledDisabledObjects can reverse them.
    /// </summary>
    List<GameObject> disabledObjects = new List<GameObject>();
    List<GameObject> enabledObjects = new List<GameObject>();

    /// <summary>
    /// Starting at the threshold makes the first periodic log appear on the second debug frame
    /// rather than after ten seconds.
    /// </summary>
    float timeSinceLastDebugLog = 10f;	// make sure this is bigger than the ui debug log period

    public static bool IsRunningScreen()
    {
        return instance.runningSequence != null;
    }

    public static TutorialEvent CurrentEvent()
    {
        return (instance.runningSequence != null) ? instance.runningSequence.tutorialEvent : TutorialEvent.NONE;
    }

    public static TutorialHelper CurrentHelper() {
        return instance.runningSequence;
    }

    public PopupDialog skipTutorial;
    public AudioSequence tutorialAppearAudio;
    public System.Action onSkipTutorial;

    void Awake()
    {
        instance = this;
    }

    HashSet<string> flags;
    IEnumerator Start()
    {
        // Wait for all of the assets to be ready
        while (!MetaGame.ready)
        {
            yield return null;
        }

        // Created only once MetaGame is ready; until then IsFlagSet, SetFlag and ClearAllFlags
        // would hit a null set.
        flags = new HashSet<string>();

        // Self regulate - the UI for the tutorial is on the canvas tutorial - the script lives
        // on it, however its not initially configured, so this code will find the canvas, hide it
        // and record it for reference later.
        GameObject canvasGO = GameObject.Find("TutorialCanvas");
        // Keeps the tutorial canvas alive across scene loads.
        DontDestroyOnLoad(canvasGO);
        // Deactivation stops this coroutine at its next yield. The rest of Start has no yield, so
        // it still runs to the end.
        this.gameObject.SetActive(false); // hide the tutorial / block menu
        tutorialCanvas = canvasGO.GetComponent<Canvas>();
        tutorialCanvas.worldCamera = ScreenManager.instance.GetComponent<Camera>();

        // Widens the blocker parent by aspect / (9/16). On a 1080x2340 portrait screen the factor
        // is 0.4615 / 0.5625 ≈ 0.82; on 1080x1920 it is 1. This runs only once.
        float aspectRatio = (float)Screen.width / (float)Screen.height;
        RectTransform blockers = blockLeft.parent.GetComponent<RectTransform>();
        UnityGuiUtils.SetSize(blockers, 
            new Vector2(UnityGuiUtils.GetSize(blockers).x * aspectRatio / (9f/16f), 
                        UnityGuiUtils.GetSize(blockers).y));


        if(DebugSettings.instance.debugTutorial){
            blockAll.GetChild(0).gameObject.SetActive(true);
        }

        // Self regulation completed.
    }

    // Called by update whilst waiting for input 
    // Position the 'blockers'
    void Update()
    {
        // The blockers are rebuilt every frame so they follow targets that move or animate.
        if (runningSequence != null) {
            ShowTapAreaOver (runningSequence.tapArea, runningSequence.indicatorArea);
        }
    }
        
    // Cleanup
    void OnDestroy()
    {
        instance = null;
    }

    public static bool Show(TutorialHelper helper)
    {

        if (instance == null)
        {
            Debug.LogError("Tutorial: cannot find tutorial canvas object");
            return false;
        }

        // The screen is activated even when the call is then rejected below.
        instance.gameObject.SetActive(true);

        // The tutorial is already running this sequence
        if (instance.runningSequence == helper)
        {
            return false;
        }

        // Only the helper that is currently running is rejected. A helper that is still waiting in
        // another RunSequence can be queued a second time.
        instance.StartCoroutine(instance.RunSequence(helper));
        return true;
    }

    public static void Hide()
    {
        if (instance != null)
            instance.gameObject.SetActive(false);
    }

    public static bool TutorialBlockingBackButton()
    {
        return (instance != null) && instance.gameObject.activeSelf;
    }

    public static bool OnBack()
    {
        if (MetaGame.screens != null && MetaGame.screens.currentTabId == "startscreen") {
            return false;
        }

        if (!TutorialBlockingBackButton())
            return false;

        if (ScreenHelper.disableBackCount > 0)
            return false;

        // Back is consumed here, but no skip dialog is shown.
        if (instance.runningSequence != null && instance.runningSequence.cannotSkipTutorial)
            return true;
        
        ShowSkipTutorialDialog(delegate() {}, delegate() {});
        return true;
    }

    public static void ShowSkipTutorialDialog(Action onAccept, Action onDeny) {
        instance.skipTutorial.Show("SKIP TUTORIAL", null,
            delegate()
            {
                MetaGame.meta.messenger.autoreconnect = true;
                instance.skipTutorial.Hide();
                instance.OnSkip();
                onAccept();
            },
            delegate()
            {
                instance.skipTutorial.Hide();
                onDeny();
            }
        );
    } 



    public void OnBackTap()
    {
    }

    public void OnAreaTap() {
        // This call back seems to occur after the character has been hidden at the end of
        // the sequence. As such its setting userTappedArea after the tutorial has been
        // run, which should be innoculous
        userTappedArea = true;
        // ShowTapAreaOver turns the pointer back on during the next Update while a sequence with
        // an indicator area is running.
        pointer.SetActive (false);
    }

    // Called from the skip tutorial button 
    public void OnSkip(bool redirectMap=true, Action onComplete=null)
    {
        // clear the gate first. We have to do that in case the player
        // logins out before the server gets a chance to adjust it
        MetaGame.tutorial.ClearGate(TutorialGate.Skip, delegate(bool ok) {
            // On failure nothing is undone and the tutorial carries on.
            if (!ok) {
                Debug.LogErrorf(this, "/({0}): OnSkip clear skip gate failed", this);
                return;
            }

            pendingSequence = false;
            // This stops every RunSequence on this object, including helpers still waiting for
            // their turn.
            instance.StopAllCoroutines(); // abandon the rest of the tutorial sequence

            // patch the scene back to usable
            RestoreEnabledDisabledObjects();
            // Because this runs after the restore, these objects are recorded in disabledObjects,
            // so a later restore would switch them back on.
            if (runningSequence) {
                SetObjectListEnabled(runningSequence.enableObjects, false);
                SetObjectListEnabled(runningSequence.enableObjectNames, false);
                if (runningSequence.tapButton) {
                    // Removed so a later press of the same button does not set userTappedArea.
                    runningSequence.tapButton.onClick.RemoveListener(ButtonTapHandler);
                }
                runningSequence = null;
            }

            Hide(); // hide the tutorial / block menu

            if (ScreenManager.instance && redirectMap) {
                ScreenManager.instance.Refresh(); // release the 'blocker' overlay images
            }

            if (onSkipTutorial != null) {
                onSkipTutorial();
            }

            // Goes to the map only when no round is in progress.
            if (MetaGame.round == null || !MetaGame.round.inProgress) {
                if (MetaGame.screens && redirectMap) {
                    MetaGame.screens.ShowTab("map");
                }
            }

            if (onComplete != null) {
                onComplete();
            }
        });
    }
        
    //  Aim the blocker graphics so they surround the specified 'Tap area' (the region that the 
    //  tutorial wants the player to interact with. This also requires the blocker to be sized
    //  for the centre of this view, and in Canvas relative coordinates (even though the blockers
    //  are outside the canvas)
    void ShowTapAreaOver(RectTransform tapAreaTarget, RectTransform indicatorAreaTarget)
    {
        bool periodLog = false;
        if (DebugSettings.instance.debugTutorial) {
            periodLog = timeSinceLastDebugLog > 10f;

            timeSinceLastDebugLog += Time.deltaTime;
            if (periodLog) {
                timeSinceLastDebugLog = 0f;
            }
        }

        // A single array is reused so the per-frame call does not allocate.
        if (tempV3Array == null) {
            tempV3Array = new Vector3[4];
        }

        // World corners come in the order bottom-left, top-left, top-right, bottom-right, so
        // indices 0 and 2 give the rect's extent.
        tapAreaTarget.GetWorldCorners(tempV3Array);

        // The engine sometimes sets the world camera to null during transitions, 
        // so fall back to the main camera in that case
        if (!tutorialCanvas.worldCamera) {
            tutorialCanvas.worldCamera = Camera.main;
        }
        // Viewport coordinates run from 0 to 1 across the camera.
        Vector3 tapBotLeft = tutorialCanvas.worldCamera.WorldToViewportPoint(tempV3Array[0]);
        Vector3 tapTopRight = tutorialCanvas.worldCamera.WorldToViewportPoint(tempV3Array[2]);

        float blockWidth = blockBottom.rect.width;
        float blockHeight = blockLeft.rect.height;
        
        // Blockers fill the space around the tap area. With blockWidth 1000 and a tap area from x
        // 0.3 to 0.6, the left blocker is 300 wide and the right one 400.
        UnityGuiUtils.SetWidth(blockLeft, blockWidth * tapBotLeft.x);
        UnityGuiUtils.SetWidth(blockRight, blockWidth - (blockWidth * tapTopRight.x));

        UnityGuiUtils.SetHeight(blockBottom, blockHeight * tapBotLeft.y);
        UnityGuiUtils.SetHeight(blockTop, blockHeight - (blockHeight * tapTopRight.y));


        // Position and orient the indicator
        tapAreaTarget.GetWorldCorners(tempV3Array);
        if (indicatorAreaTarget)
        {
            indicatorAreaTarget.GetWorldCorners(tempV3Array);
            Vector3 indicatorBotLeft = tutorialCanvas.worldCamera.WorldToViewportPoint(tempV3Array[0]);
            Vector3 indicatorTopRight = tutorialCanvas.worldCamera.WorldToViewportPoint(tempV3Array[2]);
            Vector3 indicatorCenter = (indicatorBotLeft + indicatorTopRight) / 2f;
            // The pointer is placed at the centre of the indicator area, in screen pixels, and
            // takes that area's rotation.
            pointer.transform.position = tutorialCanvas.worldCamera.ViewportToScreenPoint(indicatorCenter);
            pointer.SetActive(true);
            pointer.transform.rotation = indicatorAreaTarget.transform.rotation;
        }


        if (DebugSettings.instance.debugTutorial && periodLog) {
            Debug.Logf (this, "({0}): TutorialScreen tapAreaTarget.rect={1}", this, tapAreaTarget.rect);
            Debug.Logf(this, "({0}): blockLeft: {1}:{2}:{3}", this, blockLeft.transform.position, blockLeft.rect.width, blockLeft.rect.height);
            Debug.Logf(this, "({0}): blockRight: {1}:{2}:{3}", this, blockRight.transform.position, blockRight.rect.width, blockRight.rect.height);
            Debug.Logf(this, "({0}): blockTop: {1}:{2}:{3}", this, blockTop.transform.position, blockTop.rect.width, blockTop.rect.height);
            Debug.Logf(this, "({0}): blockBottom: {1}:{2}:{3}", this, blockBottom.transform.position, blockBottom.rect.width, blockBottom.rect.height);
            Debug.Logf (this, "({0}): tapAreaTarget: {1}:{2}:{3}", this, tapAreaTarget.transform.position, tapAreaTarget.rect.width, tapAreaTarget.rect.height);
            Debug.Logf(this, "({0}): tutorialCanvas.worldCamera={1}, width={2}, height={3}, bottomLeft={4}, topRight={5}", 
                this, tutorialCanvas.worldCamera, blockWidth, blockHeight, tapBotLeft, tapTopRight);
        }
    }

    void ButtonTapHandler()
    {
        userTappedArea = true;
    }

    void EnableObject(GameObject obj)
    {
        obj.SetActive(true);

        // Enabling something this tutorial had disabled cancels the record instead of adding a new
        // one. Disabling A and then enabling A leaves both lists empty and A active.
        if (disabledObjects.Contains(obj))
        {
            disabledObjects.Remove(obj);
        }
        else
        {
            enabledObjects.Add(obj);
        }
    }

    void DisableObject(GameObject obj)
    {
        obj.SetActive(false);

        // Mirror of EnableObject.
        if (enabledObjects.Contains(obj))
        {
            enabledObjects.Remove(obj);
        }
        else
        {
            disabledObjects.Add(obj);
        }
    }

    void RestoreEnabledDisabledObjects()
    {
        for (int i = 0; i < disabledObjects.Count; ++i)
        {
            // Unity's null check skips objects that were destroyed in the meantime.
            if (disabledObjects[i]) disabledObjects[i].SetActive(true);
        }
        for (int i = 0; i < enabledObjects.Count; ++i)
        {
            if (enabledObjects[i]) enabledObjects[i].SetActive(false);
        }
        disabledObjects.Clear();
        enabledObjects.Clear();
    }

    void SetObjectListEnabled(GameObject[] objects, bool enabled)
    {
        for (int i = 0; i < objects.Length; ++i)
        {
            if (enabled) EnableObject(objects[i]);
            else DisableObject(objects[i]);
        }
    }

    void SetObjectListEnabled(string[] objects, bool enabled)
    {
        for (int i = 0; i < objects.Length; ++i)
        {
            // Each name must exist under the ScreenManager at this moment; a missing one throws.
            GameObject obj = ScreenManager.instance.gameObject.transform.FindRecursively(objects[i]).gameObject;
            if (enabled) EnableObject(obj);
            else DisableObject(obj);
        }
    }


    TutorialHelper runningSequence;
    bool pendingSequence;
    Vector3 [] tempV3Array;

    IEnumerator RunSequence(TutorialHelper helper)
    {
        if (DebugSettings.instance.debugTutorial)
        {
            blockLeft.GetChild(0).gameObject.SetActive(true);
            blockRight.GetChild(0).gameObject.SetActive(true);
            blockTop.GetChild(0).gameObject.SetActive(true);
            blockBottom.GetChild(0).gameObject.SetActive(true);
        }

        // Turn on header in case
        if (MetaGame.screens != null)
            MetaGame.screens.ShowHeader(helper.showHeader);

        // Wait for any dynamic lookup by the helper to be discovered. Its not always imperative that this
        // is succesful, so the helper can fall through in the expected cases. Wait here until its ready though,
        // otherwise something quite bad may happen.
        while (!helper.FindButton())
        {
            yield return null;
        }

        // While the tutorial is being skipped, only PartingWords and AlwaysTrigger helpers run;
        // any other helper does nothing.
        if (!MetaGame.tutorial.skipTutorial || helper.gate == TutorialGate.PartingWords ||
            helper.gate == TutorialGate.AlwaysTrigger) 
        {
            //  Update the camera in case the scene has been changed, thus changing which camera should be used
            //  by this part of the system
            if (ScreenManager.instance) {
                tutorialCanvas.worldCamera = ScreenManager.instance.GetComponent<Camera>();
            }


            // Wait until the currently running sequence stops running (or we know its stopped running)
            pendingSequence = true;
            // pendingSequence tells the sequence that is finishing not to hide the screen. When
            // several are waiting, the first one to resume takes over.
            while (runningSequence != null)
            {
                yield return null;
            }
            pendingSequence = false;
            runningSequence = helper;

#region Logging
            MetaAnalytics.OnTutorialHelperStart(helper.name);
#endregion


            // Configure the scene and its associated blockers as required
            SetObjectListEnabled(helper.enableObjects, true);
            // This runs after the enable list, so an object listed in both ends up disabled.
            SetObjectListEnabled(helper.disableObjects, false);
            SetObjectListEnabled(helper.enableObjectNames, true);
            SetObjectListEnabled(helper.disableObjectNames, false);

            tutorialAppearAudio.Play();


            // Now configure the tutorial. If theres a tap button, provide a callback
            // and wait until the helper has pushed that button
            if (helper.tapButton)
            {
                helper.tapButton.onClick.AddListener(ButtonTapHandler);
                helper.tapButton.interactable = true;
                // Reset so a tap left over from before this helper does not count. The pointer
                // stays hidden until Update positions it on the next frame.
                userTappedArea = false;
                pointer.SetActive(false);

                // Wait until the player pushes the button
                while (!userTappedArea)
                {
                    yield return null;
                }

                userTappedArea = false;
                helper.tapButton.onClick.RemoveListener(ButtonTapHandler);
            }

            // The next helper waits in its own RunSequence until this one clears runningSequence
            // at the end.
            if (helper.nextHelper != null)
            {
                Show(helper.nextHelper);
            }

            // The on-complete object changes are held back until the block is released.
            if (helper.retainBlockersUntilNextHelperOrSceneLoad || helper.blockInputUntilNextHelper)
            {
                BlockAll(true);
                _waitingForNextHelper = true;

                EventUtils.CallUntil(delegate()
                {
                    if (helper.blockInputUntilNextHelper)
                    {
                        // The block is kept while nothing runs or this helper is still the running
                        // one. It ends once a different helper is running.
                        if (runningSequence == null || runningSequence == helper) // the late check checks for a continuous sequence
                        {
                            BlockAll(true);
                            return false; // keep running the EventUtils.CallUntil(
                        }
                    }
                    else if (helper && helper.gameObject.activeInHierarchy && runningSequence == null)
                    {
                        BlockAll(true);
                        return false; // keep running the EventUtils.CallUntil(
                    }


                    // This single flag is shared by all helpers, so whichever helper releases it
                    // lifts BlockAll for all of them.
                    _waitingForNextHelper = false;
                    BlockAll(false);
                    OnCompleteActions(helper);
                    return true; // end the EventUtils.CallUntil(
                });
            }
            else
            {
                OnCompleteActions(helper);
            }

            // The screen stays up if another helper is queued.
            if (!pendingSequence)
            {
                instance.gameObject.SetActive(false);
            }

            // Flags are set before OnTap, so conditions see them when the gate clears and when
            // events fire. Helpers started from those events queue behind this one, because
            // runningSequence is still set.
            for (int f = 0; f < helper.setFlags.Length; ++f)
            {
                SetFlag(helper.setFlags[f], true);
            }

            helper.OnTap();

#region Logging
            MetaAnalytics.OnTutorialHelperEnd(helper.name);
#endregion
        }
        runningSequence = null;
    }

    void OnCompleteActions(TutorialHelper helper)
    {
        SetObjectListEnabled(helper.enableObjectsOnComplete, true);
        SetObjectListEnabled(helper.disableObjectsOnComplete, false);
        SetObjectListEnabled(helper.enableObjectNamesOnComplete, true);
        SetObjectListEnabled(helper.disableObjectNamesOnComplete, false);
    }

    public bool IsFlagSet(string flag)
    {
        return flags.Contains(flag);
    }

    public void SetFlag(string flag, bool val)
    {
        if (val)
        {
            flags.Add(flag);
        }
        else
        {
            flags.Remove(flag);
        }
    }

    public void ClearAllFlags()
    {
        flags.Clear();
    }

    public bool AllowLongPresses()
    {
        // Long presses are only allowed while the tutorial screen is inactive.
        return !this.gameObject.activeSelf;
    }

    private bool _waitingForNextHelper = false;
    public void BlockAll(bool val, bool showSpinner=false)
    {
        // While waiting for a next helper, the blocker stays on even if val is false. The spinner
        // is hidden unless it is asked for.
        blockAll.gameObject.SetActive(val || _waitingForNextHelper); 
        spinner.gameObject.SetActive (showSpinner);
    }

    public bool IsInputBlocked()
    {
        // Reports false while the tutorial screen itself is inactive, even if blockAll is flagged
        // active.
        return blockAll.gameObject.activeInHierarchy;
    }

}
