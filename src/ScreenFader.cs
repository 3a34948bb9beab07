/*
 * Full-screen colour fader, loaded from a resource prefab on first use and kept across scene
 * loads. Fade lerps the image colour over wall-clock time through a per-frame scheduler task. When
 * the time is up, it deactivates the fader if the target is transparent and then calls onComplete.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScreenFader : MonoBehaviour
{
  public Canvas faderCanvas;
  public Image faderImage;
  public float defaultFadeTime = 0.4f;
  
  public bool isFading { get { return _isFading; } }
  
  static ScreenFader _instance;
  bool _isFading;
  
  public static ScreenFader instance
  {
    get {
      // Unity's overloaded bool test treats a destroyed instance as missing too, so it is
      // recreated.
      if(!_instance)
        Create();
      
      return _instance;
    }
  }
  
  static void Create()
  {
    GameObject screenFaderObject = GameObject.Instantiate((GameObject)Resources.Load("ScreenFader"));
    _instance = screenFaderObject.GetComponent<ScreenFader>();
    // Starts inactive; Fade activates it before animating.
    _instance.gameObject.SetActive(false);
    
    GameObject.DontDestroyOnLoad(_instance.gameObject);
  }
  
  void Awake()
  {
    // Start transparent so that adding this to a level doesn't automatically fade from black.
    this.faderImage.color = new Color(0,0,0,0);
    faderCanvas.worldCamera = Camera.main;
    
    // overly verbose stretching
    RectTransform rectTransform = this.GetComponent<RectTransform>();
    rectTransform.pivot = new Vector2(0.5f, 0.5f);
    rectTransform.anchorMin = new Vector2(0, 0);
    rectTransform.anchorMax = new Vector2(1, 1);
    rectTransform.localScale = Vector3.one;
    
    rectTransform.offsetMin = Vector2.zero;
    rectTransform.offsetMax = Vector2.zero;
  }
  
  public void Fade(Color newColor, float fadeTime, System.Action onComplete)
  {
    _isFading = true;
    
    gameObject.SetActive(true);
    
    float startTime = Time.realtimeSinceStartup;
    float endTime = Time.realtimeSinceStartup + fadeTime;
    Color startColor = this.faderImage.color;
    EventUtils.CallWhile(() => {
      // realtimeSinceStartup keeps fades running while timeScale is zero; Lerp clamps t, so with
      // fadeTime 0.4 the colour holds at newColor after 0.4 s.
      this.faderImage.color = Color.Lerp(startColor, newColor, (Time.realtimeSinceStartup - startTime) / fadeTime);
      
      // The check comes after the colour is written, so the last frame already shows newColor;
      // returning false makes Scheduler drop the task.
      if(Time.realtimeSinceStartup > endTime)
      {
        _isFading = false;
        
        if(newColor.a == 0)
          gameObject.SetActive(false);
        
        if(onComplete != null)
          onComplete();
        
        return false;
      }
      
      return true;
    });
  }
  
  public void FadeToBlack(System.Action onComplete = null)
  {
    Fade(Color.black, defaultFadeTime, onComplete);
  }
  
  public void FadeFromBlack(System.Action onComplete = null)
  {
    Fade(new Color(0,0,0,0), defaultFadeTime, onComplete);
  }
}
