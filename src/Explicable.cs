/*
 * Passes the stored explanation string to any onExplain listener when its button is pressed.
 */
using UnityEngine;

public class Explicable : MonoBehaviour {

	public System.Action<string> onExplain;
	public string explanation;
	
	void Start () {
		
	}
	
	void Update () {
		
	}

	public void ExplainButtonPressed()
	{
		if(onExplain != null)
		{
			onExplain(explanation);
		}
	}
}
