/*
 * Plays the UI button-press sound whenever the sibling Toggle changes value, in either direction.
 */
using UnityEngine;
using UnityEngine.UI;

public class ToggleNoise : MonoBehaviour
{
    public void Awake()
    {
        GetComponent<Toggle>().onValueChanged.AddListener((v) =>
        {
            UIAudio.instance.buttonPress.Play();
        });
    }
}
