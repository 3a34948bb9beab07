/*
 * Plays one of several audio sequences by index, optionally on every activation of the object.
 */
using UnityEngine;

public class GachaAudio : MonoBehaviour {
	public AudioSequence[] samples;
	[Header ("Play on activate")]
	public bool playOnActivate;
	public int playIndex;
	void OnEnable(){
		if (playOnActivate) {
			Play (playIndex);
		}
	}

	public void Play(int index){
		if (samples == null){
			return;
		}

		// An out-of-range index is logged rather than played.
		if (index < samples.Length){
			samples [index].Play (null, null);
		}
		else{
			Debug.LogError ("index " + index + " can't be played because it doesn't exist.");
		}
	}
}
