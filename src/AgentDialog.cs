/*
 * Cycles a speech balloon through a list of lines, one per click, wrapping back to the first line
 * and starting over each time the object is enabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class AgentDialog : MonoBehaviour 
{
	public Text textBalloon;
	public string[] dialogs;
	int currentIndex;

	void OnEnable()
	{
		currentIndex = 0;
		SetDialog ();
	}


	public void OnClick()
	{
		currentIndex++;
		if (currentIndex >= dialogs.Length)
			currentIndex = 0;
		SetDialog ();
	}

	void SetDialog()
	{
		textBalloon.text = dialogs [currentIndex];
	}
}
