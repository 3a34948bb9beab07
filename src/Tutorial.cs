/*
 * Scene singleton that shows the finger-fling tutorial object and hides it again on the drag
 * surface's next fling one-shot.
 */
using UnityEngine;
using UnityEngine.UI;
using Brameren.Extensions;

public class Tutorial : MonoBehaviour
{
    public GameObject fingerFlingTutorial;
    public DragSurface dragSurface;

    static public Tutorial instance { get; private set; }
    // Use this for initialization
    void Awake()
    {
        // Set in Awake so other components can reach it from Start onward. The last instance to
        // wake replaces any earlier one.
        instance = this;
    }


    void Start()
    {
    }
	
	// Update is called once per frame
	void Update ()
    {
	}

    public void ShowFingerFlingTutorial()
    {
        dragSurface.onFlingOneShot += delegate (Wrestler w)
        {
            fingerFlingTutorial.SetActive(false);
        };

        fingerFlingTutorial.SetActive(true);
    }
}
