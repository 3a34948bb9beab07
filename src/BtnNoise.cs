/*
 * Adds a click sound to the Button on the same object at Awake; no sound plays while no UIAudio
 * instance exists.
 */
using UnityEngine;

public class BtnNoise : MonoBehaviour 
{
	public void Awake () 
	{
		UnityEngine.Events.UnityAction os =delegate
		{
			if(UIAudio.instance)
				UIAudio.instance.buttonPress.Play();
		};
		
		GetComponent <UnityEngine.UI.Button>().onClick.AddListener (os);
	}
}
