/*
 * A countdown ability in which an active holder flung with its countdown cancels its attack on
 * touching the arena's top-rope trigger and runs an automated hide attack, then starts hiding once
 * that attack completes. While hiding, PreventAttack returns true and the holder heals once at the
 * start and after each completed turn. Hiding ends when the enactment raises onReenter or the
 * match is won. The top-rope arrows show while the countdown is activated and are hidden whenever
 * a fling ends.
 */
using UnityEngine;

public class Hide : CountdownAbility
{

    #region exposed to rulebook editor

    public HideAttack hideAttack;

    public int absoluteHealPerTurn = 0;
    public int absoluteHealStart = 0;
    public float healPerTurnFraction = 0;
    public float healStartFraction = 0;

    #endregion

    public override AbilityType AbilityType
    {
        get
        {
            return AbilityType.Hide;
        }
    }

    public override Context InitialiseCountdown (Wrestler wrestler)
    {
        var context = new HideContext (this, wrestler);
        wrestler.onTrigger += delegate(Collider2D collider) {
            if (wrestler.isActive && wrestler.usingCountdown &&
                collider == Arena.instance.topRopeTrigger) {
                wrestler.CancelAttack ();
                // StartHiding subscribes to the stored enactment's onReenter, so this assignment
                // must be in place before the completion callback runs.
                context.enactment = (HideAttack.HideAttackEnactment)wrestler.DoAutomatedAttack (hideAttack, context, Wrestler.DamageType.Ability, null, null, delegate {
                    context.StartHiding ();
                });
            }
        };
        wrestler.onCountdownActivatedChanged += delegate(Wrestler w, bool activated) {
            Arena.instance.topRopeArrows.SetActive (activated);
        };
        wrestler.onFlingEnd += delegate(Wrestler w) {
            Arena.instance.topRopeArrows.SetActive (false);
        };
        return context;
    }

    public override float GetTargetDesirabilityAdjustment (Wrestler attacker, Wrestler target)
    {
        return 0;
    }

    public override Vector2 GetFlingVector (Wrestler attacker)
    {
        return attacker.FindFlingVectorForBumpAttack ();
    }

    public class HideContext : DerivedContext<Hide>
    {
        public bool hiding;
        public HideAttack.HideAttackEnactment enactment;

        public HideContext (Hide ability, Wrestler abilityHolder) : base (ability, abilityHolder)
        {
            // Heals after every completed turn while hiding, whichever wrestler took the turn.
            Match.instance.onTurnComplete += delegate (Wrestler w) {
                if (hiding) {
                    Heal (derivedAbility.absoluteHealPerTurn, derivedAbility.healPerTurnFraction);
                }
            };
        }

        public override bool PreventAttack (Wrestler attacker)
        {
            return hiding;
        }

        /// <summary>
        /// Removes both handlers, so a later hide subscribes afresh and StopHiding does not run
        /// twice.
        /// </summary>
        public void StopHiding ()
        {
            this.hiding = false;
            enactment.onReenter -= StopHiding;
            Match.instance.onWin -= StopHiding;
        }

        public void StartHiding ()
        {
            this.hiding = true;
            enactment.onReenter += StopHiding;
            Match.instance.onWin += StopHiding;
            Heal (derivedAbility.absoluteHealStart, derivedAbility.healStartFraction);
        }

        void Heal (int absolute, float fraction)
        {
            // The fraction part is truncated before the absolute part is added: HPMax 100,
            // fraction 0.05 and absolute 3 give 8.
            var amt = (int)(abilityHolder.health.HPMax * fraction) + absolute;
            abilityHolder.health.ApplyHeal (amt, this);
        }
    }
}
