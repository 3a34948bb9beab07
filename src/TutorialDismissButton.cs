/*
 * Gives UI buttons a public OnClick target whose body is empty.
 */
using UnityEngine;

public class TutorialDismissButton : MonoBehaviour
{
	public void OnClick()
    {
    }
}
