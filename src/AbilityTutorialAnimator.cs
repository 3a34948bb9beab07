using UnityEngine;

/// <summary>
/// Holds an animator and an ability type; it has no behaviour of its own.
/// </summary>
public class AbilityTutorialAnimator : MonoBehaviour
{
    public Animator animator;
    public AbilityType abilityType;

    // Use this for initialization
    void Start ()
    {
    }
	
	// Update is called once per frame
	void Update ()
    {
	}
}
