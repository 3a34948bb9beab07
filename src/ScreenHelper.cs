/*
 * Sets up the shared screen manager's header each time its screen is enabled, and handles the
 * device back key for that screen. On enable it registers its back handler and pushes the title,
 * button and tab settings. On Escape it first gives way to input blocks, the tutorial, the static
 * disable counter and any manager dialogs. It then closes its own first active dismissable dialog,
 * or else runs the configured back action followed by the optional custom callback.
 */
using UnityEngine;

public class ScreenHelper : MonoBehaviour {

    public enum Action
    {
        Custom,
        Back,
        CloseScreen,
        GotoScreen,
        GotoTab,
        Exit,
    };

    public delegate void Callback();
    public Action backButtonAction = Action.Back;
    public string screenName = string.Empty;
    public string screenTitle = string.Empty;
    public bool showBackButton = true;
    public int rightButtonFontSize = 43;
    public bool showTitle = true;
    public bool showHeader = true;
    public GameObject[] dismissableDialogs;
    public bool disableScreenManagerCamera = false;
    public bool showRightButton = false;
    public bool showRightTitleText = false;
    public Sprite leftButtonImage = null;

    public Callback onBackButton = null;

    /// <summary>
    /// Static and shared by every instance, so any value above zero ignores Escape on all screens.
    /// </summary>
    public static int disableBackCount = 0;

    void OnEnable()
    {
        if (MetaGame.screens)
        {
            // The most recently enabled screen replaces the handler. The header's back button
            // takes this path directly and skips the dialog checks done for Escape.
            MetaGame.screens.backButtonCallback = ExecuteBackButtonActionAndPress;
           
            MetaGame.screens.SetTitle(screenTitle, showBackButton, showRightButton, showRightTitleText);
            MetaGame.screens.ShowTitle(showTitle);
            MetaGame.screens.ShowHeader(showHeader);
            MetaGame.screens.rightButtonText.fontSize = rightButtonFontSize;

            // The tab UI is shown unless this screen turns off the manager camera.
            MetaGame.screens.ShowTabUI (disableScreenManagerCamera == false);
            
            if (leftButtonImage != null)
            {
                MetaGame.screens.SetLeftButtonImage(leftButtonImage);
            } else
            {
                // Restores the default image when none is set, so an image set by an earlier
                // screen does not carry over.
                MetaGame.screens.RestoreLeftButtonImage();
            }
        }
    }

    void OnDisable()
    {
        // Only screens flagged to disable the manager camera switch the manager's Camera back on
        // and restore the left image when they are disabled.
        if (disableScreenManagerCamera && MetaGame.screens != null)
        {
            Camera cam = MetaGame.screens.gameObject.GetComponent<Camera>();
            cam.enabled = true;

            MetaGame.screens.RestoreLeftButtonImage();
        }
    }

    void Update()
    {
		if ( Input.GetKeyUp( KeyCode.Escape ) )
        {
            //if modal dialogs are locked, don't let the back button function.
            if (MetaGame.screens && MetaGame.screens.IsInputBlocked())
            {
                return;
            }

            // A true result means the tutorial has taken the key press.
            if (TutorialScreen.OnBack())
            {
                //handling by tutorial screen
                return;
            }

      
            if (disableBackCount > 0)
            {
                return;
            }

            //block back button if any of the dialog is active
            if (MetaGame.screens != null && MetaGame.screens.AreDialogsActive())
            {
                return;
            }

			// Open dismissable dialogs close one per key press before any back action runs.
			if ( HaveActiveDialogs() )
            {
                CloseDialog();
            }
            else
            {
                ExecuteBackButtonActionAndPress ();
            }
		}
	}

    bool HaveActiveDialogs()
    {
        if (dismissableDialogs == null)
        {
            return false;
        }

        for (int i = 0; i < dismissableDialogs.Length; ++i)
        {
            // The Unity null check skips destroyed entries, and activeSelf ignores whether the
            // parent is active.
            if (dismissableDialogs[i] && dismissableDialogs[i].activeSelf)
            {
                return true;
            }
        }

        return false;
    }

    void CloseDialog()
    {
        for (int i = 0; i < dismissableDialogs.Length; ++i)
        {
            if (dismissableDialogs[i] && dismissableDialogs[i].activeSelf)
            {
                // OnClose is broadcast to the dialog and its children before it is deactivated,
                // and only the first active dialog is closed.
                dismissableDialogs[i].BroadcastMessage("OnClose");
                dismissableDialogs[i].SetActive(false);
                Debug.Log("BackButton Pressed - Closed dialog: " + dismissableDialogs[i].name);
                return;
            }
        }
    }

    void ExecuteBackButtonAction()
    {

        // This stops only the built-in action; OnBackButtonPress is still called afterward by
        // ExecuteBackButtonActionAndPress.
        if (ScreenManager.blockAll)
        {
            Debug.Log ("BackButton Pressed - Action: Blocked by screenmanager");
            return;
        }

        Debug.Log("BackButton Pressed - Action: " + backButtonAction.ToString());
        switch (backButtonAction)
        {
            // Custom does nothing here, and the work is left to the onBackButton callback.
            case Action.Custom:
                break;
            case Action.Back:
                MetaGame.screens.LoadPreviousTab();
                break;
            case Action.CloseScreen:
                MetaGame.screens.CloseScreen();
                break;
            case Action.GotoScreen:
                MetaGame.screens.ShowScreen(screenName, null, true);
                break;
            case Action.GotoTab:
                MetaGame.screens.ShowTab(screenName, null, true, true);
                break;
            case Action.Exit:
                // Quitting is cancelled while a round is in progress; otherwise local
                // notifications are set before the app quits.
                if (MetaGame.round != null && MetaGame.round.inProgress)
                {//trying to quit in the middle of round
                    Debug.Log("canceled quit because minigame in progress...");
                    break;
                }
                if (MetaGame.meta != null)
                {
                    MetaGame.meta.SetLocalNotifications();
                }
                Debug.Log("quitting because back button...");
                Application.Quit();
                break;
            default:
                break;


        }

    }

    void OnBackButtonPress()
    {
        if (onBackButton != null)
        {
            // Only a warning is logged: the callback still runs after the built-in action.
            if (backButtonAction != Action.Custom)
            {
                Debug.LogWarning("ScreenHelper has 2 actions assigned: Custom Callback + " + backButtonAction.ToString());
            }

            onBackButton();
        }
    }

    void ExecuteBackButtonActionAndPress()
    {
        // The built-in action runs first, and the custom callback runs after it.
        ExecuteBackButtonAction();

        OnBackButtonPress();

        
    }
}
