/*
 * Plays the shared button sound and then invokes the assigned onClick callback, which has to be
 * set first.
 */
using UnityEngine;

public class BtnLocker : MonoBehaviour 
{
	public delegate void Callback();

	public Callback onClick;

	public void OnClick ()
	{
		UIAudio.instance.buttonPress.Play ();
		onClick();
	}
}
