/*
 * Drives one wrestler's on-screen button. It binds to a wrestler chosen by team and index, then
 * turns that wrestler's fling, selection and activity events into string triggers on two
 * animators. Update retries Setup each frame until the match returns a team, and a button whose
 * index is past the team's wrestler count hides itself. For wrestlers with a countdown attack it
 * shows the remaining charge, or "OK" at zero. Pressing the button toggles the countdown, but only
 * when the wrestler is active and allowed to act.
 */
using UnityEngine;
using UnityEngine.UI;

public class WrestlerButton : MonoBehaviour
{
    private const float inactiveAttackAlpha = 0.25f;

    public GameObject dead;
    public AudioSequence countdownActivated;
    public Image mug;
    public Image attackBump;
    public Image attackTag;
    public Image attackTurnbuckle;
    public Image attackCountdown;
    public Animator textAnimator;
    public Animator animator;

    public GameObject chargeIndicator;
    public Text chargeIndicatorText;

    /// <summary>
    /// Position of the wrestler within its team, checked in Setup against GetWrestlerCount(false).
    /// </summary>
    public int wrestlerIndex = -1;
    public int wrestlerTeam = 1;

    private Wrestler _wrestler;
    private bool _setup;

    private void Awake()
    {
        // Cleared at wake so no text shows before ChargeChanged first runs, or ever for wrestlers
        // without a countdown attack.
        chargeIndicatorText.text = string.Empty;
    }

    /// <summary>
    /// Returns false while the team is unavailable and leaves _setup unset, so Update calls again.
    /// Once the team exists, _setup is set even if the button then hides, so the subscriptions
    /// below are added only once.
    /// </summary>
    private bool Setup()
    {
        Team team = Match.instance.GetTeam(wrestlerTeam);
        if (team == null)
        {
            return false;
        }
        
        _setup = true;
        
        // Example: with 3 wrestlers, index 3 fails here and the button deactivates, which also
        // stops its Update.
        if (wrestlerIndex >= team.GetWrestlerCount(false))
        {
            gameObject.SetActive(false);
            return false;
        }

        _wrestler = team.GetWrestler(wrestlerIndex, false);

        // The handlers capture _wrestler, so the text reacts only while that wrestler is using its
        // countdown.
        _wrestler.onFling += (w, v, isRemoteEcho) => { if (_wrestler.usingCountdown) { TextTrigger("Attacking"); } };
        _wrestler.onFlingEnd += w => { if (w.usingCountdown) { TextTrigger("StopAttacking"); } };
        // On activation the move shows ready only once charge has run down to zero; deactivation
        // always shows not ready.
        _wrestler.puck.showActiveChanged += showActive =>
        {
            if (showActive && _wrestler.charge <= 0)
            {
                MoveReady();
            }
            else
            {
                MoveNotReady();
            }

            Trigger(showActive ? "Activate" : "Deactivate");
        };
        _wrestler.onSelectedWithCountdownReady += (w) =>
        {
            TextTrigger("Pulse");
        };

        mug.sprite = _wrestler.def.GetSprite(WrestlerSpriteType.Puck);

        if (!_wrestler.hasCountdownAttack)
        {
            chargeIndicator.SetActive(false);
        }
        else
        {
            chargeIndicator.SetActive(true);

            _wrestler.chargeChanged += ChargeChanged;
            // Called once directly so the indicator matches the current charge before any change
            // event fires.
            ChargeChanged(_wrestler.charge);
        }

        return true;

    }

    private void MoveReady()
    {
        TextTrigger("MoveReady");
        Trigger("MoveReady");
    }
    private void MoveNotReady()
    {
        TextTrigger("MoveNotReady");
    }

    private void MoveActive()
    {
        TextTrigger("MoveActive");
    }

    /// <summary>
    /// A dead wrestler clears the number and shows the dead overlay if one is assigned. Otherwise a
    /// positive charge shows as the remaining count, and zero or less shows "OK" and sets the
    /// CountdownReady flag.
    /// </summary>
    private void ChargeChanged(int newCharge)
    {
        if (_wrestler.dead)
        {
            chargeIndicatorText.text = string.Empty;
            if (dead)
            {
                dead.SetActive(true);
            }
        }
        else
        {
            TextTrigger("Pulse");

            if (newCharge > 0)
            {
                chargeIndicatorText.text = newCharge.ToString();
                animator.SetBool("CountdownReady", false);
            }
            else
            {

                // Countdown is ready
                chargeIndicatorText.text = "OK";
                animator.SetBool("CountdownReady", true);

                // if we are the active wrestler
                if (_wrestler.isActive)
                {
                    // Only the active wrestler plays MoveReady, so another wrestler that reaches
                    // zero charge gets the label without the ready animation.
                    MoveReady();
                }
            }

        }


    }

    private void Update()
    {
        if (!_setup)
        {
            if (!Setup())
            {
                return;
            }
        }

        if (_wrestler == null)
        {
            return;
        }
    }

    #region UI Callbacks


    /// <summary>
    /// Ignored unless the wrestler is active, has a countdown attack, has not been flung and need
    /// not skip its go. After the toggle, usingCountdown tells which way it switched: on plays the
    /// activation audio and the active text, off returns to ready.
    /// </summary>
    public void OnPressed()
    {
        if (_wrestler.isActive && _wrestler.hasCountdownAttack && !_wrestler.flung && !_wrestler.MustSkipGo())
        {
            _wrestler.TogglePlayerCountdown(false);
            if (_wrestler.usingCountdown)
            {
                if (countdownActivated)
                {
                    countdownActivated.Play(_wrestler, null);
                }
                MoveActive();
            }
            else
            {
                MoveReady();
            }
        }
    }

    #endregion

    /// <summary>
    /// Unity's object bool check skips unassigned or destroyed animators, and animators inactive in
    /// the hierarchy are skipped too.
    /// </summary>
    private void Trigger(string trigger)
    {
        if (animator && animator.gameObject.activeInHierarchy)
        {
            animator.SetTrigger(trigger);
        }
    }

    private void TextTrigger(string trigger)
    {
        if (textAnimator && textAnimator.gameObject.activeInHierarchy)
        {
            textAnimator.SetTrigger(trigger);
        }
    }
}
