/*
 * Keeps a running damage total and shows it as text. Reset hides the object and clears the total.
 * The next AddDamage shows the object again and plays "Reveal"; later additions trigger
 * "increment".
 */
using UnityEngine;
using UnityEngine.UI;

public class DamageCount : MonoBehaviour {
    private int _damage;
    public int damage {
        get { return _damage; }
    }

    public Animator animator;
    public Text countText;

    [Button("Reset", null, null)]
    public bool debugReset;

    public void Reset() {
        gameObject.SetActive(false);
        _damage = 0;
    }

    [Button("AddDamage", null, null)]
    public bool debugAddDamage;

    public void AddDamage() {
        AddDamage(50);
    }

    /// <summary>
    /// Ignored while the component is disabled, so nothing is added to the total either.
    /// </summary>
    public void AddDamage(int add) {
        if (!enabled) {
            return;
        }

        _damage += add;
        countText.text = _damage.ToString();
        if (!gameObject.activeInHierarchy) {
            gameObject.SetActive(true);
            animator.Play("Reveal");
        } else if (!animator.GetCurrentAnimatorStateInfo(0).IsName("Reveal")) {
            animator.SetTrigger("increment");
        }
    }

    void Update() {
    }
}
