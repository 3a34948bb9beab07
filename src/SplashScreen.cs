/*
 * Loads the named scene once the configured delay after start has passed.
 */
using UnityEngine;

public class SplashScreen : MonoBehaviour 
{
  public string nextScene;
  public float delay;

  void Start()
  {
    EventUtils.CallAfter(delay, true, () => { 
      Application.LoadLevel (nextScene);
        });

  }
}
