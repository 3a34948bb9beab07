using UnityEngine;
using UnityEngine.UI;

/*
    This script is attached to objects and causes those objects to perform some action when the object
    first appears.
*/
public class UITrigger : MonoBehaviour {
	public Button.ButtonClickedEvent trigger;

    // OnEnable = OnEnable because this is put as a component on frame 1, at which point later frames do not trigger
    void OnEnable()
    {
        // Fires on every enable, not only the first, so the listeners run again each time the
        // object reappears.
        trigger.Invoke();
    }
}
