/*
 * Base for tutorial conditions that report through IsMet whether they hold.
 */
using UnityEngine;

public abstract class TutorialCondition : MonoBehaviour
{
    public abstract bool IsMet
    {
        get;
    }

    private TutorialHelper helper;
}
