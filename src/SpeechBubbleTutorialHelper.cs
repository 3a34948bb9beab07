/*
 * Points the tutorial at the abilities speech bubble's BoxCollider2D child, using it for both the
 * indicator and the tap area. The drag surface's next ability-tutorial event counts as an area
 * tap. Returns false when there is no bubble.
 */
using UnityEngine;
using UnityEngine.UI;

public class SpeechBubbleTutorialHelper : TutorialHelper
{
    public DragSurface dragSurface;

    // Use this for initialization
    void Start ()
    {
	}
	
    public override bool FindButton()
    {
        AbilitiesSpeechBubble speechBubble = FindObjectOfType<AbilitiesSpeechBubble>();
        if (speechBubble != null)
        {
            Transform trans = speechBubble.transform.GetComponentInChildren<BoxCollider2D>().transform;
            dragSurface.onShowAbilityTutorialOneShot += delegate ()
            {
                TutorialScreen.instance.OnAreaTap();
            };
            indicatorArea.transform.position = trans.transform.position;
            tapArea = trans.GetComponent<RectTransform>();
        }

        return speechBubble != null;
    }
}
