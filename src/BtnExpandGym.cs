/*
 * Plays the shared button sound and then runs onClick, which must be set before the first click.
 */
using UnityEngine;

public class BtnExpandGym : MonoBehaviour {

	public delegate void Callback ();

	public Callback onClick;

	public void OnClick ()
	{
		UIAudio.instance.buttonPress.Play ();
		onClick ();
	}
}
