/*
 * Scrolls one tip at a time leftward across a text element, then swaps in the next tip from the
 * array, wrapping around at the end.
 */
using UnityEngine;
using UnityEngine.UI;

class TipTicker : MonoBehaviour
{
    public Text tip;
    public float tipSpeed = 100.0f;
    public string[] tips = { "This is a tip, just a tip.", "This is another tip, tip two. 1234567890123456789012345678901234567890" };
    /// <summary>
    /// The value -1 forces the first Update call to load tip 0 instead of scrolling.
    /// </summary>
    private int currentTip = -1;
    private float tipLength;
        
    void Update()
    {
        // The tip is swapped once it has moved past its rect width plus its text width. For
        // example, 200 plus 300 switches below x = -500.
        if (currentTip == -1 || (tip.rectTransform.anchoredPosition.x < -(tip.rectTransform.sizeDelta.x + tipLength)))
        {
            // The modulo wraps from the last tip back to the first.
            currentTip = (currentTip + 1) % tips.Length;
            tip.text = tips[currentTip];
            // The preferred width is cached at each swap so the exit test matches the new text.
            tipLength = tip.preferredWidth;

            Vector2 position = tip.rectTransform.anchoredPosition;
            position.x = 0f;
            tip.rectTransform.anchoredPosition = position;
        }
        else
        {
            Vector2 position = tip.rectTransform.anchoredPosition;
            // Moves left tipSpeed units per second, independent of frame rate.
            position.x -= tipSpeed * Time.deltaTime;
            tip.rectTransform.anchoredPosition = position;
        }
    }
}
