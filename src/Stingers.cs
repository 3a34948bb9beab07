/*
 * Shows and dismisses banner UI. Turn and round stingers hand their callback to a Stinger and
 * activate it. Result, championship and belt stingers instead append to one shared one-shot
 * delegate and, when autoDismissTime is positive, schedule ResultStingerDismissed. That call, from
 * the timer or from elsewhere, runs and clears every queued callback and bumps a counter so older
 * timers do nothing. Several methods first restore the standard time scale and turn the VHS glitch
 * off.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class Stingers : MonoBehaviour
{
    public GameObject winStinger;
    public GameObject loseStinger;
    public GameObject championshipStinger;
    public Animator beltStinger;
    public Animator bossStinger;
    public Text beltNameText;
    public Image beltImage;

    public Stinger roundIntroStinger;
    public Stinger playerTurnStinger;
    public Stinger aiTurnStinger;
    public Stinger dragAnywhereStinger;

    public AudioSequence bossEnterAudio;
    public AudioSequence bossEnterEndAudio;
    public AudioSequence beltStingerAudio;
    public AudioSequence championshipStingerAudio;

    public float autoDismissTime = 5.0f;

    public Action onTrainingCompleteStingerDismissed;
    public Action onResultStingerDismissedOneShot;

    private int resultStingerDismissCount;

    [Button("ShowBossStingerDebug")]
    public bool debugShowBossStinger;
    [Button("HideBossStingerDebug")]
    public bool debugHideBossStingerDebug;

    void Start()
    {
        CallOnAnimationEvent callOnAnimationEvent = bossStinger.GetComponent<CallOnAnimationEvent>();

        // The boss entry audio plays on the boss animator's animation event, not when
        // ShowBossStinger is called.
        callOnAnimationEvent.onEvent += () => bossEnterAudio.Play();
    }

	void Update ()
    {
        
    }

    public void ShowPlayerTurnStinger(Action onComplete)
    {
        // Whatever time scale was in effect is replaced by the standard rate before the banner
        // shows.
        Time.timeScale = SingletonClass<DebugSettings>.instance.standardTimeRate;

        Arena.instance.ShowVHSGlitch(false);

        playerTurnStinger.onComplete = onComplete;
        playerTurnStinger.gameObject.SetActive(true);
    }

    public void ShowDragAnywhereStinger(Action onComplete)
    {
        Time.timeScale = SingletonClass<DebugSettings>.instance.standardTimeRate;

        Arena.instance.ShowVHSGlitch(false);

        dragAnywhereStinger.onComplete = onComplete;
        dragAnywhereStinger.gameObject.SetActive(true);

        dragAnywhereStinger.animator.Play("banner-stinger-appear");
    }

    public void HideDragAnywhereStinger(Action onComplete)
    {
        // This replaces the callback, so one still pending from ShowDragAnywhereStinger is
        // dropped; the stinger is deactivated before the caller's onComplete runs, and that
        // callback must not be null.
        dragAnywhereStinger.onComplete = () =>
        {
            dragAnywhereStinger.gameObject.SetActive(false);
            onComplete();
        };

        dragAnywhereStinger.animator.Play("banner-stinger-dismiss");
    }

    public void ShowAITurnStinger(Action onComplete)
    {
        aiTurnStinger.onComplete = onComplete;
        aiTurnStinger.gameObject.SetActive(true);
    }

    public void ShowRoundIntroStinger(int roundNum, Action onComplete)
    {
        roundIntroStinger.onComplete = onComplete;
        roundIntroStinger.gameObject.SetActive(true);
        string animationName;

        // roundNum is zero-based: 0 plays "round 1", 1 plays "round 2", and any other value,
        // including negatives, plays "round 3".
        switch (roundNum)
        {
            case 0:
                animationName = "round 1";
                break;
            case 1:
                animationName = "round 2";
                break;
            default:
                animationName = "round 3";
                break;
        }
        roundIntroStinger.animator.Play(animationName);
    }

	public bool ShowingResultStinger()
	{
		return winStinger.activeInHierarchy ||
		loseStinger.activeInHierarchy ||
		championshipStinger.activeInHierarchy ||
		beltStinger.gameObject.activeInHierarchy;
	}

    /// <summary>
    /// Shows stinger that represents the result of a fight (currently win or lose, nothing else).
    /// </summary>
    public void ShowResultStinger(MetaGame.Round.ResultType result, Action onComplete)
    {
        Time.timeScale = SingletonClass<DebugSettings>.instance.standardTimeRate;

        Arena.instance.ShowVHSGlitch(false);

        if (result == MetaGame.Round.ResultType.Win || result == MetaGame.Round.ResultType.PvPLocalPlayerWin)
        {
            // Callbacks are added with +=, so showing two result stingers before a dismissal
            // queues both, and one dismissal runs both.
            onResultStingerDismissedOneShot += onComplete;
            winStinger.SetActive(true);

            if (autoDismissTime > 0.0f)
            {
                ScheduleResultStingerDismiss();
            }
        }
        else
        {
	        // In a tutorial bout a loss shows no stinger and completes at once, without touching
	        // the shared delegate or the timer.
	        if (SingletonComponent<BoutProgress>.instance.IsTutorialBout())
	        {
		        onComplete();
	        }
	        else
	        {
		        onResultStingerDismissedOneShot += onComplete;
		        loseStinger.SetActive(true);

		        if (autoDismissTime > 0.0f)
		        {
			        ScheduleResultStingerDismiss();
		        }
	        }
        }
    }
    
	public void ShowChampionshipStinger(Action onComplete)
    {
        championshipStingerAudio.Play();
        onResultStingerDismissedOneShot += onComplete;
        championshipStinger.SetActive(true);

        if (autoDismissTime > 0.0f)
        {
            ScheduleResultStingerDismiss();
        }
    }

    public void ShowBeltStinger(BeltDef beltDef, Action onComplete)
    {
        beltStingerAudio.Play();
        // On dismissal the wrapper plays the belt exit animation before the caller's callback; the
        // belt object itself stays active.
        onResultStingerDismissedOneShot += () =>
        {
            beltStinger.Play("belt_exit");
            onComplete();
        };
        beltNameText.text = beltDef.name;
        beltImage.sprite = beltDef.GetLargeSprite();

        beltStinger.gameObject.SetActive(true);
        beltStinger.Play("belt_entry");

        if (autoDismissTime > 0.0f)
        {
            ScheduleResultStingerDismiss();
        }
    }

    public void ShowBossStinger()
    {
        bossStinger.gameObject.SetActive(true);
        bossStinger.Play("entry");
    }

    public void HideBossStinger()
    {
        bossEnterEndAudio.Play();
        bossStinger.Play("exit");
        // Deactivation waits one second so that the exit animation can play first.
        EventUtils.CallAfter(1.0f, true, () => bossStinger.gameObject.SetActive(false));
    }

    public void ResultStingerDismissed()
    {
        if (onResultStingerDismissedOneShot != null)
        {
            // The delegate is cleared and the counter bumped before invoking, so a callback that
            // shows another result stinger queues for the next dismissal and its timer captures
            // the new count.
            Action action = onResultStingerDismissedOneShot;
            onResultStingerDismissedOneShot = null;
            resultStingerDismissCount++;
            action();
        }
    }

    private void ScheduleResultStingerDismiss()
    {
        // The current count is captured now; if any dismissal happens before the timer fires, the
        // counts differ and this timer is ignored. Scheduled at count 2, a manual dismissal makes
        // it 3 and the timer skips. Under autoPlay the delay is 0.05 seconds instead of
        // autoDismissTime.
        int dismissCount = resultStingerDismissCount;
        EventUtils.CallAfter(SingletonClass<DebugSettings>.instance.autoPlay ? 0.05f : autoDismissTime, true, () =>
        {
            if (dismissCount == resultStingerDismissCount)
            {
                ResultStingerDismissed();
            }
        });
    }

    public void FadeWinStinger()
    {
        winStinger.GetComponent<Animator>().Play("fade");
    }

    public void FadeChampionshipStinger()
    {
        championshipStinger.GetComponent<Animator>().Play("championfade");
    }

    public void ShowBossStingerDebug()
    {
        ShowBossStinger();
    }

    public void HideBossStingerDebug()
    {
        HideBossStinger();
    }
}
