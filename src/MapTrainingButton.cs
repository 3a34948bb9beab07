/*
 * Sets up one difficulty button on the map. SetMatch looks up the bout for this button's
 * difficulty, and SetBout shows a lock marker and disables the button when that bout is shown as
 * locked. Selection is also shown by making the button non-interactable, so IsSelected reads true
 * for a locked button as well.
 */
using UnityEngine;
using UnityEngine.UI;
#pragma warning disable 0649
public class MapTrainingButton : MonoBehaviour {
    public BoutDifficulty difficulty;
    public GameObject lockedIndicator;
    public Text buttonText;
    public Button button;
    BoutDef bout;

    public bool IsSelected { get { return !button.interactable; } }
    public void Select(bool val) {
        button.interactable = !val;
    }

    public void SetMatch(MatchDef mdef) {
        BoutDef boutDef = MetaGame.player.GetBoutForDifficulty(mdef, difficulty);
        SetBout(boutDef);
    }

    public void SetBout(BoutDef bdef) {
        bout = bdef;
        lockedIndicator.SetActive(MetaGame.player.ShowBoutAsLocked(bout));
        SetInteractable(!MetaGame.player.ShowBoutAsLocked(bout));
    }

    private void SetInteractable(bool interactable) {
        button.interactable = interactable;
        float alphea = interactable ? 1f : 1f;
        button.image.color = new Color(button.colors.normalColor.r, button.colors.normalColor.g, button.colors.normalColor.b, alphea);
        buttonText.color = new Color(1, 1, 1, alphea);
    }
}
#pragma warning restore 0649
