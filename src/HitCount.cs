/*
 * Counts hits and shows the count as text. Reset hides the object and sets the count to zero. The
 * first IncrementHits after that reveals the object again; later calls trigger the "increment"
 * animation.
 */
using UnityEngine;
using UnityEngine.UI;

public class HitCount : MonoBehaviour {
    private int _hits;
    public int hits {
        get { return _hits; }
    }

    public Animator animator;
    public Text countText;

    [Button("Reset", null, null)]
    public bool debugReset;

    public void Reset() {
        gameObject.SetActive(false);
        _hits = 0;
    }

    [Button("IncrementHits", null, null)]
    public bool debugIncrement;

    /// <summary>
    /// Ignored while the component is disabled; the count stays unchanged.
    /// </summary>
    public void IncrementHits() {
        if (!enabled) {
            return;
        }

        _hits++;
        countText.text = _hits.ToString();
        if (!gameObject.activeInHierarchy) {
            gameObject.SetActive(true);
            animator.Play("Reveal");
        } else if (!animator.GetCurrentAnimatorStateInfo(0).IsName("Reveal")) {
            // A hit that arrives during Reveal updates only the text.
            animator.SetTrigger("increment");
        }
    }

    void Update() {
    }
}
