/*
 * Runs the menu UI by loading each tab or screen scene additively on first use, moving its canvas
 * under tabObjects or screenObjects, and showing one at a time. ShowTab and ShowScreen block input
 * and start a coroutine that waits for any earlier load and for the canvas to appear. It then
 * hands off to OnTabLoaded or OnScreenLoaded, which switch visibility, run the caller's callback
 * and release the block. A stack of tab ids and callbacks drives back navigation, and static
 * fields carry that stack and a return target across full scene loads to and from the minigame.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.EventSystems;

public class ScreenManager
    : MonoBehaviour
{
    /// <summary>
    /// Receives the root of the tab or screen that was just shown; CloseScreen calls the top
    /// stacked callback with null instead.
    /// </summary>
    public delegate void LoadCallback(GameObject go);

    public delegate void OnBackButtonCallback();

    public delegate void OnRightTitleButtonCallback();

    public float dragThresholdCM = 0.5f;
    private const float inchToCm = 2.54f;

    static public bool blockAll = false;

    public static ScreenManager instance;
    public Text version;
    public GameObject tabObjects;
    public GameObject screenObjects;
    public GameObject titleObject;
    public GameObject topHeader;
    public Text titleText;
    public GameObject backButton;
    public Text rightButtonText;
    public Image leftButtonImage;
    public Sprite standardLeftButtonSprite;
    public Sprite yelowButton;
    public Sprite blackButton;
    public GameObject rightButton;
    public GameObject forwardArrow;
    public Canvas[] tabUI;
    /// <summary>
    /// loadingTab and loadingScreen are non-null while a load is running; the coroutines wait on
    /// them, and ShowScreen refuses to start while either is set.
    /// </summary>
    string loadingTab;
    string loadingScreen;
    public GameObject dialogsUI;
    public Text rightText;
    Sprite enabledButtonSprite;
    public Sprite disabledButtonSprite;

    /// <summary>
    /// Stored as 0 or 1 under the PlayerPrefs key "reverseFlow2"; nothing is cached, so every read
    /// goes to PlayerPrefs.
    /// </summary>
    static public bool reverseFlow
    {
        get
        {
            return PlayerPrefs.GetInt("reverseFlow2", 0) == 1;
        }

        set
        {
            PlayerPrefs.SetInt("reverseFlow2", value ? 1 : 0);
        }
    }

    private class Tab
    {
        public GameObject gameObject;
    }

    public string currentTabId { get; private set; }

    public string currentLoadingTabId { get { return loadingTab; } }
    public string currentScreenId { get; private set; }

    /// <summary>
    /// An entry's gameObject can become null when OnTabLoaded destroys an unloadOnHide tab; the
    /// entry itself is kept, and LoadTabCo calls RegisterTab to fill it again.
    /// </summary>
    Dictionary<string, Tab> tabs = new Dictionary<string, Tab>();
    private struct TabMeta
    {
        public TabMeta(string id, LoadCallback cb) { this.id = id; this.cb = cb; }
        public string id;
        public LoadCallback cb;
    }

    /// <summary>
    /// Static so they survive ShowMetaGame's LoadLevel of "main2"; the new instance reads them in
    /// Start.
    /// </summary>
    static string returnTabId = null, returnScreenId = null;

    /// <summary>
    /// The last entry is the current tab; LoadPreviousTab pops from the end.
    /// </summary>
    List<TabMeta> tabStack = new List<TabMeta>();
    public OnBackButtonCallback backButtonCallback = null;
    public OnRightTitleButtonCallback rightTitleButtonCallback = null;
    public GameObject[] dialogs;

    /// <summary>
    /// Handed to the next instance in Awake and then set to null. It starts as an empty list, so
    /// the first Awake picks up an empty stack.
    /// </summary>
    static List<TabMeta> savedStack = new List<TabMeta>();

    /// <summary>
    /// Each scene is loaded only when its marker object is missing. When running from an Arena
    /// scene, "Start" replaces the current scene (non-additive) and the start tab is added on top.
    /// </summary>
    static public void Create()
    {
        if (GameObject.Find("Startup") == null)
        {
            if (Application.loadedLevelName.Contains("Arena"))
            {
                Application.LoadLevel("Start");
                Application.LoadLevelAdditive("tabstartscreen");
                StartScreen.alreadyIniatialized = true;
            }
            else
                Application.LoadLevelAdditive("Start");
        }

        if (GameObject.Find("Screen Manager") == null)
        {
            Application.LoadLevelAdditive("main2");
            if (Application.loadedLevelName == "Start")
                Application.LoadLevelAdditive("tabstartscreen");
        }

        if (GameObject.Find("TutorialCanvas") == null)
        {
            Application.LoadLevelAdditive("tutorial");
        }
    }

    /// <summary>
    /// Only records where to return; Start of the ScreenManager in the reloaded "main2" scene
    /// consumes these values.
    /// </summary>
    static public void ShowMetaGame(string returnTab = null, string returnScreen = null)
    {
        returnTabId = returnTab;
        returnScreenId = returnScreen;
        Application.LoadLevel("main2");
    }

    static public void ShowMiniGame(Arena.Mode mode, string withUserId)
    {
        // For SPARAO with a Simulation, the stack is saved without its top entry and history is
        // then cleared. Without a Simulation, savedStack is left unchanged; after an Awake has
        // consumed it, it is null, and the next instance keeps its fresh empty stack.
        if (instance != null && mode == Arena.Mode.SPARAO)
        {
            if (Simulation.Exists)
            {
                // Dont save last element on the stack (raoscreen)
                savedStack = new List<TabMeta>(instance.tabStack);
                if (savedStack.Count > 0)
                {
                    savedStack.RemoveAt(savedStack.Count - 1);
                }
            }
            instance.ResetHistory();
        }
        else if (instance != null)
        {
            savedStack = new List<TabMeta>(instance.tabStack);
            // Remove sequence_arena because we are going to use the same sequence
            if (savedStack.Count > 0)
                savedStack.RemoveAt(savedStack.Count - 1);
        }
        else
        {
            savedStack = new List<TabMeta>();
        }

        MetaGame.minigameMode = mode;
        MetaGame.pvpWithUserId = withUserId;
        EventUtils.CallAfter(0.2f, false, delegate
        {
            Application.LoadLevel("SPArena2D");
        });
    }

    static public void LoadScene(string id)
    {
        Application.LoadLevel(id);
    }

    // Awake is called when the script instance is being loaded.
    void Awake()
    {
        // Disable the multi finger touch
        Input.multiTouchEnabled = false;

        // Restart stack in case is POST SP
        if (savedStack != null)
        {
            // The saved list is taken over as is, and nulling savedStack means only the first
            // instance after a minigame inherits it.
            tabStack = savedStack;
            savedStack = null;
        }

        // set reference
        if (instance != null)
        {
            Debug.LogError("TOO MANY SCREEN MANAGERS!");
        }

        Application.targetFrameRate = 30;

        // The instance is overwritten even when another one exists; OnDestroy clears it only if it
        // still points to this object.
        instance = this;
        MetaGame.screens = this;
        version.gameObject.SetActive(false);
        version.text = "c16274";
    }

    void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
            MetaGame.screens = null;
        }
    }

    void Start()
    {
        // set the drag threshold according to dragThresholdCM
        EventSystem.current.pixelDragThreshold = (int)(dragThresholdCM * Screen.dpi / inchToCm);

        // Captures the right button's initial sprite as the enabled look that
        // SetRightButtonCallback falls back on.
        enabledButtonSprite = rightButton.GetComponent<Image>().sprite;

        // ScreenManager.Create() had loaded a scene - register it
        if (Application.loadedLevelName.StartsWith("tab"))
        {
            // "tabstartscreen" gives the id "startscreen". This tab is shown without being pushed
            // onto tabStack.
            string name = Application.loadedLevelName.Substring(3);
            RegisterTab(name);
            OnTabLoaded(name, false, null);
        }

        // Priority order: the return tab, then the return screen, then the start screen, which is
        // used only when no tab is current.
        if (!string.IsNullOrEmpty(returnTabId))
        {
            ShowTab(returnTabId);

            // set varible to null after use it once
            returnTabId = null;
        }
        else if (!string.IsNullOrEmpty(returnScreenId))
        {
            ShowScreen(returnScreenId);
        }
        else if (string.IsNullOrEmpty(currentTabId))
        {
            RegisterTab("startscreen");
            ShowTab("startscreen");
        }
    }

    /// <summary>
    /// GameObject.Find returns only active objects, so an already registered tab whose canvas is
    /// hidden is looked up among the children of tabObjects instead. The tab's Camera goes either
    /// on the root Canvas or on a nested "Canvas(actual)". Reparenting with worldPositionStays
    /// false keeps the local layout.
    /// </summary>
    public void RegisterTab(string id)
    {
        if (!tabs.ContainsKey(id))
        {
            tabs[id] = new Tab();
            tabs[id].gameObject = GameObject.Find("Canvas(tab" + id + ")");
        }
        else
        {
            tabs[id].gameObject = GameObject.Find("Canvas(tab" + id + ")");
            if (tabs[id].gameObject == null)
            {
                tabs[id].gameObject = tabObjects.transform.FindChild("Canvas(tab" + id + ")").gameObject;
            }
        }

        if (tabs[id].gameObject.GetComponent<AutoTextTranslate>() == null)
        {
            tabs[id].gameObject.AddComponent<AutoTextTranslate>();
        }

        if (tabs[id].gameObject.GetComponent<Canvas>() != null)
        {
            tabs[id].gameObject.GetComponent<Canvas>().worldCamera = GetComponent<Camera>();
        }
        else
        {
            Canvas canvas = tabs[id].gameObject.transform.FindChild("Canvas(actual)").gameObject.GetComponent<Canvas>();
            canvas.worldCamera = GetComponent<Camera>();
        }

        tabs[id].gameObject.transform.SetParent(tabObjects.transform, false);
    }

    /// <summary>
    /// The tab is pushed onto the stack before it loads. The coroutine then polls every frame until
    /// the additively loaded canvas exists.
    /// </summary>
    IEnumerator LoadTabCo(string id, bool back, LoadCallback cb, bool stackIt = true)
    {
        // wait until we're done loading the previous tab, if necessary
        while (loadingTab != null)
            yield return null;

        BlockAll(true);
        loadingTab = id;
        if (stackIt)
            tabStack.Add(new TabMeta(id, cb));

        // Only tabObjects is searched, so a tab destroyed through unloadOnHide counts as not
        // loaded and its scene is loaded again.
        bool loaded = tabObjects.transform.FindChild("Canvas(tab" + id + ")") != null;
        if (!loaded)
        {

            Application.LoadLevelAdditiveAsync("tab" + id);
            while (GameObject.Find("Canvas(tab" + id + ")") == null)
                yield return null;

        }

        if (!tabs.ContainsKey(id) || tabs[id].gameObject == null)
            RegisterTab(id);

        OnTabLoaded(id, back, cb);
    }

    public bool HaveStack()
    {
        return tabStack.Count > 0;
    }

    public void PushStack(string id, LoadCallback cb = null)
    {
        tabStack.Add(new TabMeta(id, cb));
    }

    void OnTabLoaded(string id, bool back, LoadCallback cb)
    {
        // Every registered tab is hidden, including the target. Any other tab whose ScreenTab has
        // unloadOnHide set is destroyed and its entry nulled.
        foreach (var tab in tabs)
        {
            if (tab.Value.gameObject != null)
            {
                tab.Value.gameObject.SetActive(false);
                if (tab.Key != id)
                {
                    ScreenTab screenTab = tab.Value.gameObject.GetComponent<ScreenTab>();
                    if (screenTab != null && screenTab.unloadOnHide)
                    {
                        Destroy(tab.Value.gameObject);
                        tab.Value.gameObject = null;
                    }
                }
            }
        }

        // The callback runs while the new tab is still inactive; it is activated on the next line.
        if (cb != null)
            cb(tabs[id].gameObject);

        tabs[id].gameObject.SetActive(true);
        currentTabId = id;
        // Clearing loadingTab lets any LoadTabCo waiting in its loop continue.
        loadingTab = null;

        tabObjects.SetActive(true);
        screenObjects.SetActive(false);
        currentScreenId = null;

        if (UIAudio.instance)
            UIAudio.instance.GetAudioForScreenTransition(id).Play();

        BlockAll(false);
        tabs[id].gameObject.BroadcastMessage("OnTabLoaded", back, SendMessageOptions.DontRequireReceiver);

        if (Mixer.instance != null)
        {
            // UI music starts only when no round exists or the round is not in progress.
            if (MetaGame.round == null || (MetaGame.round != null && !MetaGame.round.inProgress))
            {
                Mixer.instance.PlayUIMusic();
            }
        }
    }

    /// <summary>
    /// A request for the current tab or the one already loading is ignored. Otherwise the caller's
    /// callback is wrapped to release the input block, and that wrapper is also what goes onto
    /// tabStack.
    /// </summary>
    public void ShowTab(string id, LoadCallback cb = null, bool back = false, bool stackIt = true)
    {
        if (id == currentTabId || id == loadingTab)
            return;

        BlockAll(true);

        MetaAnalytics.OnEnterScreen(id);

        StartCoroutine(LoadTabCo(id, back, delegate (GameObject go)
        {
            if (cb != null) cb(go);
            BlockAll(false);
        }, stackIt));
    }

    IEnumerator LoadScreenCo(string id, bool back, LoadCallback cb)
    {
        // wait until we're done loading the previous tab, if necessary
        while (loadingScreen != null)
            yield return null;

        loadingScreen = id;

        // A screen scene is named by its id alone, and its canvas is "Canvas(<id>)"; it counts as
        // loaded when it sits under screenObjects or is found active anywhere.
        bool loaded = screenObjects.transform.FindChild("Canvas(" + id + ")") != null ||
                    GameObject.Find("Canvas(" + id + ")") != null;

        if (!loaded)
        {
            Application.LoadLevelAdditiveAsync(id);
            while (GameObject.Find("Canvas(" + id + ")") == null)
                yield return null;
        }

        OnScreenLoaded(id, back, cb);
    }

    void OnScreenLoaded(string id, bool back, LoadCallback cb)
    {
        for (int i = 0; i < screenObjects.transform.childCount; i++)
        {
            var screen = screenObjects.transform.GetChild(i).gameObject;
            screen.SetActive(false);
        }

        // A canvas found active was just loaded and is moved under screenObjects. Otherwise it is
        // an earlier screen that is now inactive there.
        GameObject newScreen = GameObject.Find("Canvas(" + id + ")");
        if (newScreen == null)
        {
            newScreen = screenObjects.transform.FindChild("Canvas(" + id + ")").gameObject;
        }
        else
        {
            newScreen.transform.SetParent(screenObjects.transform, false);
        }
        newScreen.SetActive(true);
        if (newScreen.GetComponent<Canvas>() == null)
        {
            // From here newScreen may be the inner "Canvas(actual)", so the activation and
            // broadcast below target that object. Unlike the tab path, the callback runs after
            // activation and the broadcast.
            newScreen = newScreen.transform.FindChild("Canvas(actual)").gameObject;
        }
        newScreen.GetComponent<Canvas>().worldCamera = GetComponent<Camera>();

        if (newScreen.GetComponent<AutoTextTranslate>() == null)
        {
            newScreen.AddComponent<AutoTextTranslate>();
        }

        tabObjects.SetActive(false);
        screenObjects.SetActive(true);
        newScreen.SetActive(true);

        newScreen.BroadcastMessage("OnScreenLoaded", back, SendMessageOptions.DontRequireReceiver);

        currentScreenId = id;

        if (cb != null)
            cb(newScreen);

        loadingScreen = null;

        if (UIAudio.instance)
            UIAudio.instance.GetAudioForScreenTransition(id).Play();

        if (Mixer.instance != null)
        {
            if (MetaGame.round == null || (MetaGame.round != null && !MetaGame.round.inProgress))
            {
                Mixer.instance.PlayUIMusic();
            }
        }
    }

    /// <summary>
    /// Unlike ShowTab, which queues behind a pending load, this returns immediately while any tab
    /// or screen is loading.
    /// </summary>
    public void ShowScreen(string id, LoadCallback cb = null, bool back = false)
    {
        if (currentScreenId == id || loadingTab != null || loadingScreen != null)
            return;

        BlockAll(true);
        MetaAnalytics.OnEnterScreen(id);
        StartCoroutine(LoadScreenCo(id, back, delegate (GameObject go)
        {
            if (cb != null) cb(go);
            BlockAll(false);
        }));
    }

    /// <summary>
    /// Tells the current tab it is visible again by calling its stacked callback with null; that
    /// wrapper from ShowTab also releases the input block.
    /// </summary>
    public void CloseScreen()
    {
        if (currentScreenId != null)
        {
            if (tabStack.Count > 0)
            {
                LoadCallback callback = tabStack[tabStack.Count - 1].cb;
                if (callback != null)
                {
                    callback(null);
                }
            }

            tabObjects.SetActive(true);
            screenObjects.SetActive(false);
            currentScreenId = null;
        }
    }

    /// <summary>
    /// Example: with stack [A, B, C], C is dropped, B is read and dropped, and ShowTab pushes B
    /// again with back set to true, leaving [A, B].
    /// </summary>
    public void LoadPreviousTab()
    {
        if (tabStack.Count <= 1)
        {
            Debug.LogError("ScreenManager: no previous screens found");
            return;
        }

        // remove the current tab
        tabStack.RemoveAt(tabStack.Count - 1);
        // now get the previous one
        string id = tabStack[tabStack.Count - 1].id;
        LoadCallback cb = tabStack[tabStack.Count - 1].cb;
        // remove it, it will be added back in LoadTab
        tabStack.RemoveAt(tabStack.Count - 1);

        BlockAll(true);
        ShowTab(id, delegate (GameObject go)
        {
            if (cb != null) cb(go);
            BlockAll(false);
        }, true, true);
    }

    /// <summary>
    /// The tutorial screen receives the same block state; TutorialScreen.instance must exist, which
    /// Create arranges by loading the "tutorial" scene.
    /// </summary>
    public void BlockAll(bool val)
    {
        blockAll = val;
        TutorialScreen.instance.BlockAll(val, false);
    }

    /// <summary>
    /// Reports only the tutorial's state, not the static blockAll flag.
    /// </summary>
    public bool IsInputBlocked()
    {
        // We changed this because tutorial does not wait for animations in the loading token, it waits until the token is loaded
        // once it is loaded it cbalnt tap it
        return TutorialScreen.instance.IsInputBlocked();
    }

    /// <summary>
    /// Clearing currentTabId keeps ShowTab from skipping the same id as a repeat.
    /// </summary>
    public void ResetHistory()
    {
        tabStack.Clear();
        // force the page to reload
        currentTabId = null;
    }

    public void DisableBottomButtons()
    {
    }

    public void EnableBottomButtons()
    {
    }

    /// <summary>
    /// An empty or null title hides both the text and its parent. Every call resets the right
    /// button to yelowButton, which also becomes the enabled sprite.
    /// </summary>
    public void SetTitle(string title, bool backButton, bool rightButton, bool rightText)
    {
        titleText.text = title;
        titleText.transform.parent.gameObject.SetActive(!string.IsNullOrEmpty(title));
        titleText.gameObject.SetActive(!string.IsNullOrEmpty(title));
        this.backButton.SetActive(backButton);
        this.rightButton.SetActive(rightButton);

        SetRightButton(yelowButton);

        this.rightText.gameObject.SetActive(rightText);
    }

    public void SetRightButton(Sprite normal)
    {
        rightButton.GetComponent<Image>().sprite = normal;
        enabledButtonSprite = normal;
    }

    public void ShowTitle(bool enabled)
    {
        titleObject.SetActive(enabled);
    }

    public void ShowHeader(bool enabled)
    {
        topHeader.SetActive(enabled);
    }

    public void OnBackButton()
    {
        if (backButtonCallback != null)
            backButtonCallback();
    }

    public void ShowTabUI(bool enabled)
    {
        for (int i = 0; i < tabUI.Length; ++i)
        {
            tabUI[i].gameObject.SetActive(enabled);
        }
    }

    public void OnRightTitleButton()
    {
        if (rightTitleButtonCallback != null)
            rightTitleButtonCallback();
    }

    /// <summary>
    /// A disabled button gets gray text, no arrow, no interaction and disabledButtonSprite. An
    /// enabled one gets the sprite last set by SetRightButton or SetTitle, or the one captured in
    /// Start.
    /// </summary>
    public void SetRightButtonCallback(OnRightTitleButtonCallback cb, string buttonText, bool forwardArrow = false, bool enabled = true)
    {
        ShowRightButton();
        SetRightButtonText(buttonText);
        rightButtonText.gameObject.SetActive(true);
        rightButtonText.color = (enabled ? Color.white : Color.gray);

        this.forwardArrow.SetActive(forwardArrow && enabled);

        rightTitleButtonCallback = cb;

        rightButton.GetComponent<Button>().interactable = enabled;
        rightButton.GetComponent<Image>().sprite = enabled ? enabledButtonSprite : disabledButtonSprite;
    }

    public void SetRightButtonText(string text)
    {
        rightButtonText.text = text;
    }

    public void HideRightButton()
    {
        if (rightButton.activeSelf)
        {
            rightButton.SetActive(false);
        }
    }

    public void ShowRightButton()
    {
        if (!rightButton.activeSelf)
        {
            rightButton.SetActive(true);
        }
    }

    public void SetLeftButtonImage(Sprite sprite)
    {
        leftButtonImage.sprite = sprite;
    }

    public void RestoreLeftButtonImage()
    {
        SetLeftButtonImage(standardLeftButtonSprite);
    }

    /// <summary>
    /// Counts dialogs opened through ShowDialog and not yet hidden; dialogsUI stays active while
    /// this is above zero.
    /// </summary>
    int activeDialogCount = 0;

    /// <summary>
    /// Dialogs are matched by GameObject name, and the first match wins. A dialog that is already
    /// showing is returned without being counted again; null means no name matched.
    /// </summary>
    public GameObject ShowDialog(string id)
    {
        for (int i = 0; i < dialogs.Length; ++i)
        {
            GameObject dialog = dialogs[i];
            if (dialog.name != id)
                continue;

            if (dialog.activeSelf)
            {
                Debug.LogWarning("dialog already shown: " + id);
            }
            else
            {
                dialog.SetActive(true);
                dialogsUI.SetActive(true);
                ++activeDialogCount;
            }
            return dialog;
        }

        Debug.LogWarning("dialog not found: " + id);
        return null;
    }

    /// <summary>
    /// The counter is decremented only when the dialog was active, but the container is hidden
    /// whenever the count is zero, even after a redundant hide.
    /// </summary>
    public void HideDialog(string id)
    {
        for (int i = 0; i < dialogs.Length; ++i)
        {
            GameObject dialog = dialogs[i];
            if (dialog.name != id)
                continue;

            if (dialog.activeSelf)
            {
                dialog.SetActive(false);
                --activeDialogCount;
            }
            else
            {
                Debug.LogWarning("dialog already hidden: " + id);
            }

            if (activeDialogCount == 0)
            {
                dialogsUI.SetActive(false);
            }
            return;
        }

        Debug.LogWarning("dialog not found: " + id);
    }

    public void OnDialogDismissed(string id)
    {
        HideDialog(id);
    }

    /// <summary>
    /// Checks each dialog's activeSelf directly, apart from the counter, so dialogs activated
    /// elsewhere count too.
    /// </summary>
    public bool AreDialogsActive()
    {
        for (int i = 0; i < dialogs.Length; ++i)
        {
            GameObject dialog = dialogs[i];
            if (dialog.activeSelf)
            {
                return true;
            }

        }

        return false;
    }

    /// <summary>
    /// Deactivating and reactivating a frame later makes the UI's disable and enable handlers run
    /// again. Opening a screen leaves currentTabId set, so the screen branch runs only when no tab
    /// id is set; the delegate reads the id when it runs, not when it is queued.
    /// </summary>
    public void Refresh()
    {
        if (currentTabId != null)
        {
            tabs[currentTabId].gameObject.SetActive(false);

            EventUtils.CallNextFrame(delegate
            {
                tabs[currentTabId].gameObject.SetActive(true);
            });
        }
        else if (currentScreenId != null)
        {
            screenObjects.transform.FindChild("Canvas(" + currentScreenId + ")").gameObject.SetActive(false);

            EventUtils.CallNextFrame(delegate
            {
                screenObjects.transform.FindChild("Canvas(" + currentScreenId + ")").gameObject.SetActive(true);
            });
        }
    }
}
