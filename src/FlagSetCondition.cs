/*
 * Holds when every name in flags is set on the tutorial screen and none in unsetFlags is. The
 * first failing name returns false at once.
 */
using UnityEngine;

public class FlagSetCondition : TutorialCondition
{
    public string[] flags;
    public string[] unsetFlags;

    public override bool IsMet
    {
        get
        {
            // A null array skips its check, so with both null the condition holds.
            if (flags != null)
            {
                for (int i = 0; i < flags.Length; i++)
                {
                    if (!TutorialScreen.instance.IsFlagSet(flags[i]))
                        return false;
                }
            }

             if (unsetFlags != null)
            {
                for (int i = 0; i < unsetFlags.Length; i++)
                {
                    if (TutorialScreen.instance.IsFlagSet(unsetFlags[i]))
                        return false;
                }
            }

            // Empty or null lists impose nothing.
            return true;
        }
    }
}
