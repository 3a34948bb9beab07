/*
 * Moves a UI element each frame by adding a sine of its own running time to each anchored axis.
 * Each axis has its own rate and scale, plus a phase that acts as a starting time offset in
 * seconds.
 */
using UnityEngine;

class SinusoidalOscillator : MonoBehaviour
{
  public float XRate=2;
  public float XScale=1;

  public float YRate=2;
  public float YScale=1;

  public float XPhase=0;
  public float YPhase=0;

  RectTransform trans;

  float XDelta;
  float YDelta;

  void Start()
  {
    trans = gameObject.GetComponent<RectTransform>();
    XDelta = XPhase;
    YDelta = YPhase;
  }

  void Update()
  {
    XDelta += Time.deltaTime;
    YDelta += Time.deltaTime;

    Vector2 anchoredPos = trans.anchoredPosition;
    anchoredPos.x += Mathf.Sin(XDelta * XRate) * XScale;
    anchoredPos.y += Mathf.Sin(YDelta * YRate) * YScale;

    trans.anchoredPosition = anchoredPos;

  }

}
