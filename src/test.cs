using UnityEngine;

/// <summary>
/// Clicking loads the "test" scene on top of the current one.
/// </summary>
public class test : MonoBehaviour {

	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	public void OnClick()
	{
		Application.LoadLevelAdditive("test");
	}
}
