/*
 * Drives one daily-reward slot by switching which child objects are visible: an unopened button,
 * an already-opened marker, or one of four reward kinds (consumable, cash, gold, wrestler). Each
 * Setup method sets that visibility and stores an index and a callback. RevealReward later passes
 * the index back through the callback, so a Setup call must come first, or the null delegate
 * throws. The Reveal methods show a reward and its effect, and for counted rewards float a "+N"
 * text that fades out.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

class DailyReward : MonoBehaviour {
    public GameObject button;
    public Image buttonImage;
    public GameObject consumableReward;
    public GameObject alreadyOpened;
    public Image consumableIcon;
    public GameObject consumableRevealEffect;
    public GameObject cashReward;
    public GameObject cashRevealEffect;
    public GameObject goldReward;
    public GameObject goldRevealEffect;
    public GameObject wrestlerReward;
    public WrestlerContainer wrestlerContainer;
    public GameObject wrestlerRevealEffect;
    public Text amountText;
    public Sprite[] buttonVariations;
    private OnSelectReward onSelect;
    /// <summary>
    /// Stays -1 until a Setup call stores the slot's real index.
    /// </summary>
    private int index = -1;

    public delegate void OnSelectReward(int index);

	void OnEnable () {
        // Unity's Random.value can return exactly 1, so the product can equal Length;
        // SetButtonImage's bound check then leaves the sprite unchanged. With 3 sprites and a
        // value of 0.5, 1.5 truncates to sprite 1.
        SetButtonImage((int)(UnityEngine.Random.value * (float)buttonVariations.Length));
	}

    public void SetupUnknown(int idx, OnSelectReward cb) {
        button.SetActive(true);
        consumableReward.SetActive(false);
        cashReward.SetActive(false);
        goldReward.SetActive(false);
        wrestlerReward.SetActive(false);
        alreadyOpened.SetActive(false);

        index = idx;
        onSelect = cb;
    }

    public void SetupAlreadyOpened(int idx, OnSelectReward cb) {
        button.SetActive(false);
        consumableReward.SetActive(false);
        cashReward.SetActive(false);
        goldReward.SetActive(false);
        wrestlerReward.SetActive(false);
        alreadyOpened.SetActive(true);

        index = idx;
        onSelect = cb;
    }

    public void SetButtonImage(int number) {
        // Only the upper bound is checked, so any number at or past Length keeps the current
        // sprite.
        if (number < buttonVariations.Length) {
            buttonImage.sprite = buttonVariations[number];
        }
    }

    public void SetupConsumable(ConsumableDef def, int idx, OnSelectReward cb) {
        button.SetActive(false);
        consumableReward.SetActive(true);
        consumableIcon.sprite = def.spriteReward;
        cashReward.SetActive(false);
        goldReward.SetActive(false);
        wrestlerReward.SetActive(false);
        alreadyOpened.SetActive(false);

        index = idx;
        onSelect = cb;
    }

    public void SetupCash(int idx, OnSelectReward cb) {
        button.SetActive(false);
        consumableReward.SetActive(false);
        cashReward.SetActive(true);
        goldReward.SetActive(false);
        wrestlerReward.SetActive(false);
        alreadyOpened.SetActive(false);

        index = idx;
        onSelect = cb;
    }

    public void SetupGold(int idx, OnSelectReward cb) {
        button.SetActive(false);
        consumableReward.SetActive(false);
        cashReward.SetActive(false);
        goldReward.SetActive(true);
        wrestlerReward.SetActive(false);
        alreadyOpened.SetActive(false);

        index = idx;
        onSelect = cb;
    }

    /// <summary>
    /// The index comes before the definition here, unlike SetupConsumable.
    /// </summary>
    public void SetupWrestler(int idx, WrestlerDef def, OnSelectReward cb) {
        button.SetActive(false);
        consumableReward.SetActive(false);
        cashReward.SetActive(false);
        goldReward.SetActive(false);
        alreadyOpened.SetActive(false);
        wrestlerReward.SetActive(true);

        index = idx;
        onSelect = cb;
        wrestlerContainer.SetWrestler(def);
    }

    /// <summary>
    /// Moves the text 250 units above amountText's current position while fading its alpha to 0,
    /// both over 8.0, then hides amountText. Every caller in this class passes amountText, so the
    /// object that fades is the one that gets hidden.
    /// </summary>
    private void ShowFloatingAmountText(Text text, string value) {
        text.gameObject.SetActive(true);
        TextDef.Apply(text, value);
        text.transform.TweenTo(amountText.transform.position + new Vector3(0.0f, 250.0f), 8.0f);
        text.TweenAlphaTo(0.0f, 8.0f, delegate {
            amountText.gameObject.SetActive(false);
        });
    }

    /// <summary>
    /// Reveal methods hide only the button and leave the other reward objects and alreadyOpened as
    /// an earlier Setup call left them.
    /// </summary>
    public void RevealConsumableReward(ConsumableDef def, int amount) {
        consumableIcon.sprite = def.spriteReward;
        button.SetActive(false);
        consumableReward.SetActive(true);
        consumableRevealEffect.SetActive(true);
        ShowFloatingAmountText(amountText, string.Format("+{0}", amount));
    }

    public void RevealCashReward(int amount) {
        button.SetActive(false);
        cashReward.SetActive(true);
        cashRevealEffect.SetActive(true);
        ShowFloatingAmountText(amountText, string.Format("+{0}", amount));
    }

    public void RevealGoldReward(int amount) {
        button.SetActive(false);
        goldReward.SetActive(true);
        goldRevealEffect.SetActive(true);
        ShowFloatingAmountText(amountText, string.Format("+{0}", amount));
    }

    /// <summary>
    /// Wrestler rewards have no amount, so no floating text is shown.
    /// </summary>
    public void RevealWrestlerReward(WrestlerDef def) {
        button.SetActive(false);
        wrestlerReward.SetActive(true);
        wrestlerRevealEffect.SetActive(true);
        wrestlerContainer.SetWrestler(def);
    }

    public void RevealReward() {
        // Hands the stored index to the callback from the most recent Setup call.
        onSelect(index);
    }
}
