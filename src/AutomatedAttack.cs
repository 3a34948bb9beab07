/*
 * Base for attacks the game runs by itself: a subclass chooses targets and returns an Enactment
 * whose Update is called until it returns false. This class also holds the shared nearest-target
 * search and a test for whether any wrestler is still moving. Constructing an enactment records
 * one use of its ability in the current simulation round.
 */
using UnityEngine;

public abstract class AutomatedAttack : AttackBase, IAttack {
    const float VELOCITY_SQR_MAGNITUDE_STOPPED = 2500f;
    public abstract Enactment Enact(Wrestler attacker, Wrestler.DamageType damageType, Wrestler[] targets, int numTargets,
                                    Ability.Context abilityContext, System.Action onComplete);
    public abstract bool FindBestTargets(Wrestler attacker, Wrestler[] populate, int maxPopulate, out int numPopulated);
    
    /// <summary>
    /// Keeps the closest wrestler that is present, attackable, alive and passes the optional test.
    /// Ties keep the one found first because the comparison is strict, and null comes back when
    /// none qualify.
    /// </summary>
    public static Wrestler FindClosestTarget(Wrestler attacker, System.Predicate<Wrestler> acceptabilityTest = null)
    {
        float minDistance = float.MaxValue;
        Wrestler nearestOpponent = null;
        attacker.match.EachWrestler(true, (w) => {
            if (w && attacker.CanAttack(w) && !w.dead) {
                if (acceptabilityTest != null && !acceptabilityTest(w)) return;
                var dist = (w.position - attacker.position).magnitude;
                if (dist < minDistance) {
                    minDistance = dist;
                    nearestOpponent = w;
                }
            }
        });
        return nearestOpponent;
    }

    [System.Serializable] public abstract class Enactment {
        protected bool _aborted;
        protected Wrestler _attacker;
        protected Ability.Context _abilityContext;
        public abstract bool Update();
        public Enactment(Wrestler attacker, Ability.Context abilityContext) {
            _attacker = attacker;
            _abilityContext = abilityContext;

            // Usage is counted only when a Simulation exists and an ability context is given; the
            // ability def's index selects the counter, with AI and player uses kept apart.
            if (!Simulation.Exists || abilityContext == null)
                return;

            if (attacker.isAI) {
                SingletonComponent<Simulation>.instance.currentRound.abilityAiUsages[abilityContext.ability.def.index]++;
            }
            else {
                SingletonComponent<Simulation>.instance.currentRound.abilityPlayerUsages[abilityContext.ability.def.index]++;
            }
        }
        public virtual void Abort() {
            _aborted = true;
        }

        protected bool AnyoneLeftMoving()
        {
            bool ret = false;
            _attacker.match.EachWrestler(true, (Wrestler w) => {
                // Compares squared speed with 2500, meaning speed above 50, which avoids a square
                // root; one moving wrestler is enough to return true.
                if (w.velocity.sqrMagnitude > VELOCITY_SQR_MAGNITUDE_STOPPED) ret = true;
            });
            return ret;
        }
    }
}
