/*
 * Holds when every gate in gates is cleared and no gate in unclearedGates is. It stops at the
 * first gate that breaks either rule.
 */
using UnityEngine;

public class GateClearedTutorialCondition : TutorialCondition
{
    public TutorialGate[] gates;
    public TutorialGate[] unclearedGates;

    public override bool IsMet
    {
        get
        {
            // A null array skips its loop, so with both arrays null the condition always holds.
            if (gates != null)
            {
                for (int i = 0; i < gates.Length; i++)
                {
                    if (!MetaGame.tutorial.IsGateCleared(gates[i]))
                        return false;
                }
            }

            if (unclearedGates != null)
            {
                for (int i = 0; i < unclearedGates.Length; i++)
                {
                    if (MetaGame.tutorial.IsGateCleared(unclearedGates[i]))
                        return false;
                }
            }

            // Reached only when no listed gate failed its check.
            return true;
        }
    }
}
