/*
 * Shows its slider's value in a text on start and whenever SetText is called, as an integer for
 * whole-number sliders.
 */
using UnityEngine;
using UnityEngine.UI;

public class SliderTextSetter : MonoBehaviour
{
  public Text textToSet;

  public void Start()
  {
    SetText();
  }

  public void SetText()
  {
    Slider slider = GetComponent<Slider> ();
    if (slider.wholeNumbers) {
      textToSet.text = ((int)slider.value).ToString ();
    } else {
      textToSet.text = slider.value.ToString ();
    }
  }
}
