using UnityEngine;

/// <summary>
/// Startup singleton: the first instance creates MetaGame; later ones only log an error.
/// </summary>
public class Setup : MonoBehaviour {

    public static Setup instance {get;private set;}

	// Use this for initialization
	void Awake () {
		if(instance== null){
            MetaGame.Create();
            instance = this;

		} else if (instance != this) {
            Debug.LogErrorf(this, "({0}): I've been setup too many times!", this);
		}
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
