/*
 * Sets a store label's text and uses the red background sprite for "red", or the blue one for any
 * other value, including null.
 */
using UnityEngine;
using UnityEngine.UI;
public class StoreLabel : MonoBehaviour {
    public Sprite redBackground;
    public Sprite blueBackground;
    public Image background;
    public Text text;
    public void Setup(string s, string backgroundColor)
    {
        text.text = s;
        if (backgroundColor == "red")
        {
            background.sprite = redBackground;
        }
        else
        {
            background.sprite = blueBackground;
        }
    }
}
