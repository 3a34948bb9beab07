using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

//  When present on a game object, indicates that the object is part of the tutorial (in some
//  way). It is expected that this script/object will be evaluated when the object it is on
//  becomes enabled (which happens typically because of a screen changing). When such a change
//  is done, this script requests the tutorial a process to examine and generally get to know
//  the view. In most cases, it then indicates to the tutorial controller that it is now ready
//  for the view and so the view should be visible (or, indeed, it may already be visible, in
//  which case it doesn't need to be shown by the tutorial controller, but it still needs to be
//  initialized).
//
//  A TutorialHelper and TutorialCondition are similar in that both derive from the More
//  unity base, and indicate tutorial stuff to the tutorial controller. However...
// 
//  TutorialHelper is for UI stuff - typically choices and dialog windows. 
//  TutorialCondition is for non UI stuff - animation, elapsed time, other events, things a
//      match may do etc. Effects and causes.
//
public class TutorialHelper : MonoBehaviour
{
    [Header("Triggering")]
    [Tooltip("The tutorial gate for the helper. This helper will not be triggered by an event if the " +
             "player has passed the specified gate. If \'clearWhenComplete\' is set, this is the gate " +
             "that will be cleared")]
    public TutorialGate gate;
    [Tooltip("The event (may be NONE) which can trigger this helper.")]
    public TutorialEvent tutorialEvent;
    [Tooltip("If set, this helper will not fire for the same event that another helper has fired.")]
    public bool disallowFireWithOthers;

    [Header("Button")]
    [Tooltip("How should the button for this helper be determined? " +
             "Indicated - use the button specified by 'tapButton'. " +
             "Other value - special cases for dynamic buttons / buttons outside the scene that cannot be directly referenced.")]
    public ButtonType buttonType;
    [Tooltip("The button that must be pressed to go further (if buttonType == Indicated). May be a " +
             "button in the helper\'s own UI, or one outside the UI. May also be null")]
    public UnityEngine.UI.Button tapButton;
    [Tooltip("The area in which the player must tap. Not used if takeTapAndIndicatorFromButton is set.")]
    public RectTransform tapArea;
    [Tooltip("Determines where the hand pointer will be placed and oriented. Not used if takeTapAndIndicatorFromButton is set.")]
    public RectTransform indicatorArea;
    [Tooltip("If true, the tapArea and indicatorArea will be ignored, and their position & orientation will be based on the " +
             "button determined byt he buttonType.")]
    public bool takeTapAndIndicatorFromButton;

    [Tooltip("If true, the dismiss button in the helper's UI (identified by name dismissButton) will be enabled, otherwise disabled.")]
    public bool dismissWithButton;
    [Tooltip("Indicates whether to prevent showing the Skip Tutorial dialog when hitting the back button")]
	public bool cannotSkipTutorial;

	[Tooltip("Objects to enable when helper is shown")]
	[Header("Scene modifications")]
    public GameObject[] enableObjects;
    [Tooltip("Objects to disable when helper is shown")]
	public GameObject[] disableObjects;
    [Tooltip("Objects to enable when helper is hidden")]
	public GameObject[] disableObjectsOnComplete;
    [Tooltip("Objects to disable when helper is hidden")]
	public GameObject[] enableObjectsOnComplete;
    [Tooltip("Objects to enable when helper is shown (identified by name - used for objects not in the scene of the helper)")]
    public string[] enableObjectNames;
    [Tooltip("Objects to disable when helper is shown (identified by name - used for objects not in the scene of the helper)")]
    public string[] disableObjectNames;
    [Tooltip("Objects to enable when helper is hidden (identified by name - used for objects not in the scene of the helper)")]
    public string[] disableObjectNamesOnComplete;
    [Tooltip("Objects to disable when helper is hidden (identified by name - used for objects not in the scene of the helper)")]
    public string[] enableObjectNamesOnComplete;
        
    [Tooltip("Text content (entries are 'keys' in the Texts tab of the design data). Element 0 - header. Element 1 - content. Element 2 - button.")]
    [Header("Content")]
    public string[] texts;
    const string tutorialTextTab = "tutorial";

	[Tooltip("Tutorial flags to set when the helper is finished (may be used by tutorial conditions)")]
	[Header("Consequences")]
    public string[] setFlags;
    [Tooltip("DEPRECATED. Event to fire when the helper completes. The intention was to trigger a follow up helper, but nextHelper provides this " +
             "more easily (without having to define a new event each time). ")]
    public TutorialEvent fireTutorialEvent;
    [Tooltip("A helper to show when this one completes.")]
    public TutorialHelper nextHelper;
    [Tooltip("An event that will be fired when this helper completes")]
    public UnityEngine.Events.UnityEvent onComplete;
    [Tooltip("If true, the 'blockers' (which prevent input to unwanted areas of the screen) will not be hidden until the helper is disabled " +
             "(typically when changing scene). " +
             "Generally not required, but was for an edge case.")]
    [UnityEngine.Serialization.FormerlySerializedAs("retainBlockersUntilHelperDisabled")]
    public bool retainBlockersUntilNextHelperOrSceneLoad;
    [Tooltip("If true, no input will be accepted until another helper is shown.")]
    public bool blockInputUntilNextHelper;

    [Button("Show", null, null)]
    public bool debugShow;


    // Maintain a direct list of references to the TutorialCondition derived scripts that are on this helper (or its children)
    TutorialCondition[] _conditions;
    /// <summary>
    /// Filled on first read and then kept, so TutorialCondition components added under this object
    /// later are never included.
    /// </summary>
    public TutorialCondition[] conditions
    {  get {  // map it (lazy) 
            if (_conditions == null) {
                _conditions = GetComponentsInChildren<TutorialCondition> ();
            }
            return _conditions;
        }
    }

    [Tooltip("Offset from the button position for the indicator area (only used for ButtonType.UnselectedWrestler)")]
    public Vector3 indicatorAreaOffset = new Vector3(0f, 130f, 0f);

    [Tooltip("If false, no header will be shown.")]
    public bool showHeader = true;
    [Tooltip("Rich text to use to begin emphasis (identified via <emph></emph> in the text)")]
    public string emphasisBegin = "<color=#ff0000><i>";
    [Tooltip("Rich text to use to end emphasis (identified via <emph></emph> in the text)")]
    public string emphasisEnd = "</i></color>";


    //  Which button should we use for the tap & indicator area?
    public enum ButtonType
    {
        Indicated,              // Use this the tapButton property
        ScreenManagerRight,     // Default button for screen manager
        UnselectedWrestler,     // Tap an unselected button
        FirstGacha              // Tap a gacha
    }

    // You cannot call any callbacks in Awake, so use Start
    Animator _panelAnimator;
    [Tooltip("If true, the gate indicated by 'gate' will be cleared when this helper finishes.")]
    public bool clearWhenComplete = true;
        
    /// <summary>
    /// Unity calls OnEnable before Start, so on first activation Init is started from both places;
    /// every later re-enable starts it again.
    /// </summary>
    void Start()
    {
        // Look for a panel with the Animator component on it. This needs to be under
        // this gameobject (either directly or in a child)
        _panelAnimator = GetComponentInChildren<Animator> ();  // animate the object below this one
            
        //  Not sure whether needed to defer this .. it was OnEnable before, 
        //  but that sent the tutorial helper to the tutorial screen before its Start...
        StartCoroutine(Init());
    }

    IEnumerator Init()
    {
        // ScreenManager is only needed for the dynamic button types, because FindButton reads
        // ScreenManager.instance for them. The loop polls once per frame.
        while(MetaGame.tutorial == null || TutorialScreen.instance == null || (buttonType != ButtonType.Indicated && ScreenManager.instance == null))
        {
            yield return null;
        }

        //  Objects (including this one) are instantiated by the initial screen, which occurs early in 
        //  the startup process. In particular it is likely to be happening BEFORE the tutorial file
        //  has been loaded (I am assuming that the MetaGame has not made it to 'ready' at this point -
        //  it is certainly too early to load tutorial data then).
        //
        //  This thus creates an ordering problem; the tutorial calls this components Init() which wants
        //  to do up things which are told by the tutorial file. It is possible that the tutorial file has not loaded
        //  at this point (yet another optimization opportunity - async loading). So, this code will wait
        //  until the MetaGame is ready before doing its initialization. Not great because each helper will
        //  block waiting for the MetaGame, even when its ready, but a reasonable approximation that works for now.
        MetaGame.tutorial.RegisterHelper(this);

		//  Set the text content
		if(texts.Length > 0)
        {
            // Each text slot is guarded by the array length, so a shorter array leaves the later
            // labels as authored in the prefab.
            Transform header = gameObject.transform.FindRecursively("HeaderText");
            if (header != null)
            {
                Text headerText = header.GetComponent<UnityEngine.UI.Text>();
                headerText.text = TextDef.Get(tutorialTextTab, texts[0]);
            }
		}
		if(texts.Length > 1)
        {
            // Emphasis markers are only replaced in the body. With the defaults,
            // "<emph>Tap</emph>" becomes "<color=#ff0000><i>Tap</i></color>".
            Transform body = gameObject.transform.FindRecursively("description");
            if (body != null)
            {
                Text bodyText = body.GetComponent<UnityEngine.UI.Text>();
                bodyText.text = TextDef.Get(tutorialTextTab, texts[1]).Replace("<emph>", emphasisBegin).Replace("</emph>", emphasisEnd);
            }
		}
		if(texts.Length > 2)
        {
            Transform button = gameObject.transform.FindRecursively("dismissButton");
            if (button != null)
            {
                // The button label is expected on the first child of dismissButton.
                Text buttonText = button.GetChild(0).GetComponent<UnityEngine.UI.Text>();
                buttonText.text = TextDef.Get(tutorialTextTab, texts[2]);
            }
        }
        // The label is set before this check, so a hidden dismiss button still gets its text.
        // Nothing here turns the button back on later.
        if (!dismissWithButton)
        {
            Transform dismissButton = gameObject.transform.FindRecursively("dismissButton");
            if(dismissButton)
            {
                dismissButton.gameObject.SetActive(false);
            }
        }

        // Runs each time Init completes, so every re-enable replays the open animation.
        if (_panelAnimator != null)
        {
            _panelAnimator.Play ("TutorialOpen");  // start the animate in the panel (we could just do this in Awake?)
        }
    }
        
    
    void OnDestroy() 
    {
        // The tutorial may already be gone when objects are torn down, hence the check.
        if (MetaGame.tutorial != null)
            MetaGame.tutorial.UnregisterHelper (this);
    }

    void OnDisable() {
        // Stops a pending Init so a disabled helper does not register; OnEnable starts it again.
        StopAllCoroutines ();
    }

    void OnEnable() {
        StartCoroutine (Init ());
    }

    // Override this in derived functions if there is some dynamic way of deciding the button or we lazy initialize
    // during debugging
    public virtual bool FindButton()
    {
        // Returning false makes RunSequence call this again on the next frame until it succeeds.
        bool foundButton = false;

        switch (buttonType)
        {
            // Unknown values behave like Indicated: tapButton is used as assigned, and the result
            // is true even when it is null.
            default:
            case ButtonType.Indicated:
                foundButton = true;
                // already provided, so its fine
                break;
            case ButtonType.ScreenManagerRight:
                tapButton = ScreenManager.instance.rightButton.GetComponent<UnityEngine.UI.Button> ();
                foundButton = true;
                break;
            case ButtonType.UnselectedWrestler:
                // Picks the first avatar button whose wrestler is not in a tag team and is not the
                // Facebook reward wrestler. indicatorArea must be assigned, because it is moved to
                // the button plus indicatorAreaOffset; a button at (200, 400, 0) with the default
                // offset puts it at (200, 530, 0).
                PickWrestlerAvatarButton [] wrestlerButtons = ScreenManager.instance.gameObject.GetComponentsInChildren<PickWrestlerAvatarButton> ();
                for (int i = 0; i < wrestlerButtons.Length; ++i) {
                    // we really need to select a wrestler and not a tag team, so make sure wrestler != null
                    // select the wrestler that will get rewarded from the welcome back for fb player 
                    if (wrestlerButtons [i].wrestler.tagTeam == null && 
                        wrestlerButtons[i].wrestler.def.id != MetaGame.meta.FacebookRewardWrestlerID) {
                        tapButton = wrestlerButtons [i].GetComponentInChildren<UnityEngine.UI.Button> ();
                        tapArea = tapButton.GetComponent<RectTransform> ();

                        indicatorArea.transform.position = tapButton.transform.position + indicatorAreaOffset;
                        break;
                    } 
                }
                // If nothing matches, tapButton keeps whatever it held before, so this can report
                // true from an earlier assignment.
                foundButton = (tapButton != null);
                break;
            case ButtonType.FirstGacha:
                GachaItem item = ScreenManager.instance.gameObject.GetComponentInChildren<GachaItem> ();
                tapButton = (item != null) ? item.transform.GetComponentInChildren<UnityEngine.UI.Button>() : null;
                foundButton = (tapButton != null);
                break;
        }

        // Runs for every button type and replaces both areas with the button's own rect.
        if(takeTapAndIndicatorFromButton)
        {
            if (tapButton == null)
            {
                return false;
            }
            tapArea = indicatorArea = tapButton.GetComponent<RectTransform>();
        }

        // The button is forced active so it can be tapped and its rect gives valid corners for the
        // blockers.
        if(tapButton)
        {
            tapButton.gameObject.SetActive(true);
        }

        return foundButton;
    }

    // Look to find the sibling helper that is associated with the specified gate
    public static TutorialHelper FindHelper(GameObject go, TutorialGate gate)
    {
        // Only looks at components on the same GameObject, not children. When several share a
        // gate, the first one wins.
        TutorialHelper[] helpers = go.GetComponents<TutorialHelper> ();
        for (int h = 0; h < helpers.Length; ++h) {
            if (helpers [h].gate == gate) {
                return helpers [h];
            }
        }
        return null;
    }


    // Called by the TutorialScreen when the helper's button has been pushed. We may take some other
    // action dependent upon the event to which this helper is associated though.
    public virtual void OnTap () 
    {
        Debug.Logf (this, "({0}): TutorialHelper OnTap clearWhenComplete={1}, fireTutorialEvent={2}", this, clearWhenComplete, fireTutorialEvent);

        // Clear the associated gate in the tutorial unless its one of the special ones
        // that doesn't correspond to a gate (TutorialGate.NONE...)
        if (clearWhenComplete) {
            // When clearing, the follow-up event only fires from inside the ClearGate callback,
            // and it fires whether or not ok is true.
            MetaGame.tutorial.ClearGate (gate, delegate(bool ok) {
                Debug.Logf (this, "({0}): Cleared gate={1}", this, gate);
                    
                if (fireTutorialEvent != TutorialEvent.NONE) {
                    MetaGame.tutorial.OnTutorialEvent (fireTutorialEvent);
                }
            });
        }
			
				
        // Finally, and wherever, there is something to do as a result of overcoming this gate,
        // it is here. Match on something about the helper to discover what to do.
		else {
            // BESPOKE FUNCTIONS APPEAR IN THIS REGION OF CODING INEVITABLY
            if (fireTutorialEvent != TutorialEvent.NONE) {
                // Without a gate to clear, the event fires straight away.
                MetaGame.tutorial.OnTutorialEvent (fireTutorialEvent);
            }
        }

		//  Exit animate begin
        if (_panelAnimator != null)
        {
            // The close animation and onComplete do not wait for the ClearGate callback above.
            _panelAnimator.Play ("TutorialClose");
        }

        if (onComplete != null)
        {
            onComplete.Invoke();
        }
	}

    public void Show() {
        // Routed through TutorialScreen, so calling this for the helper that is already running
        // does not restart it.
        TutorialScreen.Show (this);
    }

    // Override function to say that this helper shouldn't be fired.
    public virtual bool MayFire() {
        return true;
    }

}
