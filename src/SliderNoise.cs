/*
 * Plays the shared button sound when its slider's value changes, at most once per 0.4 seconds, by
 * rearming a countdown.
 */
using UnityEngine;
using UnityEngine.UI;

public class SliderNoise : MonoBehaviour
{
  private float timer = 0;
  private float delay = 0.4f;

  public void Awake()
  {
    GetComponent<Slider> ().onValueChanged.AddListener ((value) => {
      if (timer <= 0) {
        timer = delay;
        if (UIAudio.instance) {
          UIAudio.instance.buttonPress.Play();
        }
      }
    });
  }

  void Update()
  {
    if (timer > 0) {
      timer -= Time.deltaTime;
    }
  }
}
