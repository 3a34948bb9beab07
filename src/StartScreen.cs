/*
 * Runs the start screen. On the first entry, Init creates MetaGame, waits until it is ready, then
 * preloads the map and squad-selection tab scenes one after the other before showing the play,
 * settings and legal buttons. The static alreadyIniatialized flag makes later entries skip
 * straight to the buttons. Refresh, called from Init, OnEnable and each login event, updates the
 * login, survey, build and A/B test displays once initialized, and starts the wrestler intro once
 * MetaGame is ready. Each frame Update offers at most one unseen, active house ad, and OnPlay
 * either opens the next screen or starts the first bout.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using Brameren;

public class StartScreen : MonoBehaviour
{
    /// <summary>
    /// Static, so it carries across screen instances; set at the end of Init and checked by
    /// Refresh, CheckHouseAds and Init.
    /// </summary>
    public static bool alreadyIniatialized = false;

    public Text buildNr;
    public Text userId;
    public Text abTest;
    public GameObject play;
    public GameObject settings;
    public GameObject devTools;
    public GameObject surveyButton;
    public GameObject surveyPopup;
    public GameObject surveyPopupPrompt;
    public GameObject surveyPopupThanks;
    public Text surveyPopupRewards;
    public Text status;
    public Text substatus;
    public GameObject fbLogin;
    public GameObject accept;
    public GameObject terms;
    public GameObject privacy;
    public GameObject wrestlers;
    public GameObject particles;
    public GameObject extraBG;
    public Animator wrestlersAnimator;
    public HouseAdDialog houseAdDialog;
    /// <summary>
    /// Shared between PreloadTab and Init, and reset by each PreloadTab call, so only one preload
    /// may run at a time.
    /// </summary>
    bool done = false;
    /// <summary>
    /// OnPlay is ignored until Init has shown the controls.
    /// </summary>
    bool ready = false;
    /// <summary>
    /// Blocks repeat StartBout calls until the bout callback returns.
    /// </summary>
    bool boutStarting = false;


    /// <summary>
    /// Keys of house ads already examined, including inactive ones, so each ad is considered once
    /// for this instance.
    /// </summary>
    List<int> seenHouseAds = new List<int>();


    /// <summary>
    /// Loads scene "tab" + id additively, then waits frame by frame for its root, e.g.
    /// "Canvas(tabmap)" for id "map". GameObject.Find only returns active objects, so the loop ends
    /// once the canvas is active; the tab is then registered and hidden.
    /// </summary>
    private IEnumerator PreloadTab(string id)
    {
        done = false;
        Application.LoadLevelAdditiveAsync("tab" + id);
        while (GameObject.Find("Canvas(tab" + id + ")") == null)
        {
            yield return null;
        }
        MetaGame.screens.RegisterTab(id);
        GameObject.Find("Canvas(tab" + id + ")").SetActive(false);
        done = true;
    }

    void Start()
    {
        // Intro visuals stay hidden until Refresh sees MetaGame ready.
        wrestlers.SetActive(false);
        particles.SetActive(false);
        extraBG.SetActive(true);
        StartCoroutine(Init());
    }

    void OnEnable()
    {
        buildNr.gameObject.SetActive(false);
        abTest.gameObject.SetActive(false);
        // The build label is filled here but stays hidden until Refresh shows it after
        // initialization.
        TextDef.Apply(buildNr, string.Format(TextDef.Get("buildnr"), "0.10.0", "16274", Dataset.userUniqueId));
        substatus.gameObject.SetActive(false);

        // FB
        MetaGame.meta.facebook.onLogin += Refresh;

        Refresh();
    }

    /// <summary>
    /// Unsubscribes from the login event that OnEnable added, and resets the intro visuals.
    /// </summary>
    void OnDisable()
    {
        wrestlers.SetActive(false);
        if (particles)
            particles.SetActive(false);
        extraBG.SetActive(true);

        // FB
        MetaGame.meta.facebook.onLogin -= Refresh;
    }

    void Refresh()
    {
        // The display details need MetaGame's data, so they are skipped before the first Init
        // completes.
        if (alreadyIniatialized)
        {
            fbLogin.SetActive(!FB.IsLoggedIn);
            CheckSurveyState();
            buildNr.gameObject.SetActive(true);
            TextDef.Apply(buildNr, string.Format(TextDef.Get("buildnr"), "0.10.0", "16274", Dataset.userUniqueId));

            if (MetaGame.meta != null && MetaGame.meta.messenger.abTests.Count > 0)
            {
                string l = null;
                // Joins the tests in enumeration order, e.g. pairs shop=b and intro=a give
                // "shop.b, intro.a".
                foreach (KeyValuePair<string, string> kpair in MetaGame.meta.messenger.abTests)
                {
                    if (l != null)
                        l += ", ";
                    l = l + kpair.Key + "." + kpair.Value;
                }

                abTest.text = l;
            }
        }

        // Plays the intro once: later calls find the wrestlers already active and skip this.
        if (!wrestlers.activeSelf && MetaGame.ready)
        {
            UIAudio.instance.startScreenAudio.Play();
            wrestlers.SetActive(true);
            particles.SetActive(true);
            extraBG.SetActive(false);
            wrestlersAnimator.enabled = true;
            wrestlersAnimator.Play(0);
        }
    }


    void CheckHouseAds()
    {
        // Does nothing before initialization, with no ads, or while an ad dialog is open, so ads
        // are shown one after another.
        if (!StartScreen.alreadyIniatialized || MetaGame.meta.houseAds.Count == 0 || houseAdDialog.gameObject.activeSelf)
            return;

        foreach (var pair in MetaGame.meta.houseAds)
        {
            if (seenHouseAds.Contains(pair.Key))
                continue;
            // Marked as seen before the activity check, so an inactive ad is skipped for the rest
            // of this instance's life.
            seenHouseAds.Add(pair.Key);
            if (!pair.Value.active)
                continue;

            // The ad is passed through a static field before the dialog is activated; the break
            // limits this to one ad per frame.
            HouseAdDialog.houseAdDef = pair.Value;
            houseAdDialog.gameObject.SetActive(true);
            break;
        }
    }

    void Update()
    {
        CheckHouseAds();
    }

    void CheckSurveyState()
    {
        SurveyDef surveyDef;
        if (MetaGame.meta == null || (surveyDef = MetaGame.meta.surveyDef) == null)
            return;

        bool active = true;

        // A zero bound means that side of the time window is open.
        if (surveyDef.activeFrom > 0 && TimeHelper.now < surveyDef.activeFrom)
            active = false;
        if (surveyDef.activeTo > 0 && TimeHelper.now > surveyDef.activeTo)
            active = false;

        surveyButton.SetActive(active && !surveyDef.IsTaken() && !string.IsNullOrEmpty(surveyDef.url));
    }

    IEnumerator Init()
    {
        // Start time used to reveal the substatus text after 3 seconds of waiting.
        float time = Time.realtimeSinceStartup;

        TextDef.Apply(status, "CONNECTING...");
        status.gameObject.SetActive(true);

        if (!alreadyIniatialized)
        {
            MetaGame.Create();

            while (!MetaGame.ready)
            {
                if ((Time.realtimeSinceStartup - time) > 3f && !substatus.gameObject.activeSelf)
                {
                    substatus.gameObject.SetActive(true);
                }
                yield return null;
            }

            // Requests a daily reward update; the result is not used here.
            MetaGame.meta.UpdateDailyReward(delegate(bool ok)
            {
            });

            TextDef.Apply(status, "LOADING...");

            AutoTextTranslate.Find(gameObject).Translate();

            // Preloads run in sequence, each waited on through the shared done flag.
            StartCoroutine(PreloadTab("map"));
            while (!done)
            {
                yield return null;
            }

            StartCoroutine(PreloadTab("squadselection"));
            while (!done)
            {
                yield return null;
            }
            // alreadyIniatialized is still false here, so this call only starts the intro.
            Refresh();
            substatus.gameObject.SetActive(false);
            accept.SetActive(false);
        }

        play.SetActive(true);
        accept.SetActive(true);
        terms.SetActive(true);
        privacy.SetActive(true);
        settings.SetActive(true);
        status.gameObject.SetActive(false);
        ready = true;

        // Set after the controls are shown; later entries skip the setup block above.
        alreadyIniatialized = true;

        // Polls once a second until the user's unique id arrives, refreshing the displays each
        // time.
        while (string.IsNullOrEmpty(MetaGame.meta.userData.uniqueId))
        {
            yield return new WaitForSeconds(1);
            Refresh();
        }
        Refresh();
    }
    public void OnOpenTerms()
    {
        Application.OpenURL("http://links.example/1F1h4tB");
    }

    public void OnOpenPrivacyPolicy()
    {
        Application.OpenURL("http://links.example/1EvlF3V");
    }

    public void OpenSettings()
    {
        MetaGame.screens.ShowTab("settings");
    }

    public void OnOpenDevTools()
    {
        MetaGame.screens.ShowTab("debug");
    }

    public void OnPlay()
    {
        if (!ready || boutStarting)
            return;

        MetaAnalytics.SetReportUserId(true);

        // Once the first bout has been played, the reverseFlow setting picks the squad-selection
        // tab or the map. Otherwise the first bout starts directly with the selected tag team.
        if (MetaGame.tutorial.IsGateCleared(TutorialGate.Bout1Played))
        {
            MetaGame.screens.ShowTab(ScreenManager.reverseFlow ? "squadselection" : "map");
            return;
        }
        boutStarting = true;
        MetaGame.meta.StartBout(null, MetaGame.player.selectedTagTeam, false, null, delegate(string errMessage, Dictionary<string, ParseNode> results, List<Dataset.DataChange> c)
            {
                // Cleared whatever the outcome, so Play works again after a failed start.
                boutStarting = false;
            }
        );
    }

    public void OnLogin()
    {
        // Shows the in-progress dialog for the whole login call.
        MetaGame.meta.ShowInProgressDialog();
        MetaGame.meta.facebook.Login(delegate()
        {
            MetaGame.meta.HideInProgressDialog();
        });
    }

    public void OnSurveyButton()
    {
        // The highest placeholder present decides how many rewards are passed, and {0} always
        // receives 0. For example, text with {1} and {2} but no {3} gets reward1 and reward2.
        string text = TextDef.Get("tabstartscreen", "surveypopupreward");
        if (text.IndexOf("{3}") > -1)
            text = string.Format(text, 0, MetaGame.meta.surveyDef.reward1, MetaGame.meta.surveyDef.reward2, MetaGame.meta.surveyDef.reward3);
        else if (text.IndexOf("{2}") > -1)
            text = string.Format(text, 0, MetaGame.meta.surveyDef.reward1, MetaGame.meta.surveyDef.reward2);
        else if (text.IndexOf("{1}") > -1)
            text = string.Format(text, 0, MetaGame.meta.surveyDef.reward1);

        TextDef.Apply(surveyPopupRewards, text);

        surveyPopup.SetActive(true);
        surveyPopupPrompt.SetActive(true);
        surveyPopupThanks.SetActive(false);
    }

    public void OnTakeSurvey()
    {
        // Refresh runs either way to update the survey button. On success the survey URL opens,
        // the thanks panel replaces the prompt, and reward1 is logged as a gold reward.
        MetaGame.meta.TakeSurvey(delegate(bool ok)
        {
            Refresh();
            if (ok)
            {
                Application.OpenURL(MetaGame.meta.surveyDef.url);
                surveyPopupPrompt.SetActive(false);
                surveyPopupThanks.SetActive(true);

                MetaAnalytics.OnGetReward("gold", MetaGame.meta.surveyDef.reward1, "survey");
            }
            else
            {
                surveyPopup.SetActive(false);
            }
        });
    }

    public void OnSkipSurvey()
    {
        surveyPopup.SetActive(false);
    }
}
