/*
 * Drives one slot of the squad selection screen. SetWrestler fills the slot with a wrestler card
 * or shows it empty. Update then polls the card each frame for knock-out state, running a
 * countdown, a recovery button and a fade of the _bwIntensity shader value. The consumable button
 * copies the card into unboostedWrestler before opening the store tab, and the store's callback
 * arms a flag that the next OnEnable uses to count the power up from the old value to the new one.
 * Recovery is paid with a free revive or with currency through ConfirmPurchase, then sent to
 * RecoverFromKnockout.
 */
using UnityEngine;
using Brameren;

using UnityEngine.UI;

public class SquadSlot : MonoBehaviour
{
    public FullBodyWrestler fullBodyWrestler;
    public SquadSelection squadSelection;
    public Image background;
    public Image knockedOutImage;
    public Text knockedOuTimer;
    public Text powerTitle;
    public AnimatedCounter power;
    public Image[] stars;
    public Text selectWrestlerText;
    public GameObject powerContainer;
    public Image alignmentIcon;
    public Image alignmentBlink;
    public Sprite[] alignmentIcons;
    public Image promotion;
    public delegate void BoostCallback(WrestlerCard w, int powerImprovement);
    public BoostCallback boostApplied;
    public Color knockedOutColor = Color.white;
    public Material bwMaterial;
    public float bwFadingSpeed = 0.7f;
    /// <summary>
    /// Target value for _bwIntensity: 0 while the card is knocked out, 1 otherwise; UpdateIntensity
    /// moves bwCurrentIntensity toward it.
    /// </summary>
    private float bwToIntensity = 1.0f;
    /// <summary>
    /// Value currently applied to the materials, kept within 0..1.
    /// </summary>
    private float bwCurrentIntensity = 1.0f;
    /// <summary>
    /// Captured in Start; UpdateIntensity blends the power title from white at intensity 0 to this
    /// colour at 1.
    /// </summary>
    private Color orignalPowerTitleColor;
    public delegate void Callback();
    /// <summary>
    /// Raised from Update once a card that was shown knocked out is no longer knocked out.
    /// </summary>
    public Callback knockedOutTimerExpired;

    //*******************************************
    //Consumable
    [Header("Consumable")]
    public SquadBoostButton consumableButton;
    public GameObject activeConsumable;
    public Image activeConsumableIcon;

    //*******************************************
    //Consumable Animation
    [Header("Consumable Animation")]
    public GameObject newConsumableRays;
    public Animator newConsumableAnimator;
    /// <summary>
    /// Set by OnConsumableSelected and consumed by the next OnEnable, so the boost animation plays
    /// once per selection.
    /// </summary>
    private bool triggerNewConsumableAnimation = false;

    //*******************************************
    //Recover
    [Header("Recover")]
    public GameObject recoverButton;
    public Image recoverCurrency;
    public Image freeIcon;
    public Text recoverCost;
    public ConfirmPurchase confirmPurchase;
    public PopupDialog error;
    public InsufficientFunds insufficientFunds;
    public Sprite gold;
    public Sprite cash;

    /// <summary>
    /// Card shown in the slot; null means the slot is empty.
    /// </summary>
    internal WrestlerCard wrestlerCard;
    /// <summary>
    /// Copy of the card taken before a consumable is applied; while non-null, SetSlotActive leaves
    /// the power counter for the boost animation. Cleared when the count-up ends or the slot is
    /// emptied.
    /// </summary>
    internal WrestlerCard unboostedWrestler;
    /// <summary>
    /// Stays -1 until SetWrestler assigns it; passed back to SquadSelection on click.
    /// </summary>
    private int slotIndex = -1;

    void Start()
    {
        orignalPowerTitleColor = powerTitle.color;
        //To display each state of the card,
        //because sometimes they are in other states
        background.material = GameObject.Instantiate(bwMaterial);
        alignmentIcon.material = GameObject.Instantiate(bwMaterial);
        fullBodyWrestler.fullBodyImage.material = GameObject.Instantiate(bwMaterial);
    }

    /// <summary>
    /// A null card switches the slot to the empty layout; any other card switches it to the active
    /// layout.
    /// </summary>
    public void SetWrestler(WrestlerCard w, int _slotIndex)
    {
        wrestlerCard = w;
        slotIndex = _slotIndex;

        if (wrestlerCard == null)
            SetSlotEmpty();
        else
            SetSlotActive();
    }

    void SetSlotEmpty()
    {
        fullBodyWrestler.SetWrestler(null);
        fullBodyWrestler.fullBodyImage.color = Color.black;
        fullBodyWrestler.gameObject.SetActive(false);
        power.gameObject.SetActive(false);
        promotion.gameObject.SetActive(false);
        selectWrestlerText.gameObject.SetActive(true);

        powerContainer.SetActive(false);
        alignmentIcon.gameObject.SetActive(false);
        // Drops any pending boost copy, so a later card does not count up from a stale power
        // value.
        unboostedWrestler = null;

        for (int i=0; i<stars.Length; i++)
            stars[i].gameObject.SetActive(false);

        consumableButton.gameObject.SetActive(false);
        activeConsumable.SetActive(false);
        recoverButton.SetActive(false);
    }

    void SetSlotActive()
    {
        selectWrestlerText.gameObject.SetActive(false);
        fullBodyWrestler.gameObject.SetActive(true);
        fullBodyWrestler.SetWrestler(wrestlerCard);
        fullBodyWrestler.fullBodyImage.color = wrestlerCard.knockedOut ? knockedOutColor : Color.white;

        power.gameObject.SetActive(true);
        if(unboostedWrestler == null)
        {
            // No pending boost: the start and end values are equal, so the counter shows the power
            // directly, e.g. 150 to 150.
            power.StartCounter(wrestlerCard.power, wrestlerCard.power);
        }else{
            //This else condition is handled on the OnEnable() as the state needs to be reset
        }

        // The promotion badge shows when the card can promote once a belt is assigned or when
        // CanBePromoted returns null, and never while the card is knocked out.
        promotion.gameObject.SetActive((wrestlerCard.CanPromoteWhenBeltAssigned() || wrestlerCard.CanBePromoted() == null) && !wrestlerCard.knockedOut);

        powerContainer.SetActive(true);

        alignmentIcon.gameObject.SetActive(true);
        // Indexed by the numeric value of the alignment enum, so alignmentIcons must follow the
        // enum's order and hold an entry for every value.
        alignmentIcon.sprite = alignmentIcons[(int)wrestlerCard.alignment];
        // The blink highlight depends only on the selected tag team having a positive alignment
        // bonus, not on this card.
        alignmentBlink.gameObject.SetActive(MetaGame.player.selectedTagTeam.GetAlignmentBonus() > 0);

        for (int i = 0; i < stars.Length; i++)
        {
            int f = i + 1;
            // Star i shows when i + 1 <= tier; with tier 3 and five stars, stars 0 to 2 show and 3
            // to 4 hide.
            stars[i].gameObject.SetActive(f <= wrestlerCard.def.tier);
        }

        // For a healthy card, exactly one of the add-consumable button and the active-consumable
        // icon shows, depending on whether a consumable is attached; both hide while knocked out.
        consumableButton.gameObject.SetActive(!wrestlerCard.knockedOut && wrestlerCard.consumable == null);
        consumableButton.SetButton(!MetaGame.player.MeetsRequirementForBoost(), MetaGame.player.GetTotalConsumables());
        activeConsumable.SetActive(!wrestlerCard.knockedOut && wrestlerCard.consumable != null);
        if (wrestlerCard.consumable != null)
            activeConsumableIcon.sprite = wrestlerCard.consumable.spriteSquad;

        recoverButton.SetActive(wrestlerCard.knockedOut);
        // Any currency string other than "gold" uses the cash sprite.
        recoverCurrency.sprite = (MetaGame.meta.knockoutRecoverCurrency == "gold" ? gold : cash);
        // While free revives remain, the currency icon and cost hide and the optional free icon
        // shows instead.
        recoverCurrency.gameObject.SetActive(MetaGame.player.freeRevives == 0);
        recoverCost.gameObject.SetActive(MetaGame.player.freeRevives == 0);
        if (freeIcon != null) {
            freeIcon.gameObject.SetActive(MetaGame.player.freeRevives > 0);
        }
        UpdateRecoverCost();
    }

    void OnEnable()
    {
        // The rays and the animator bool follow the armed flag; when it is not armed, both are
        // switched off.
        newConsumableRays.SetActive(triggerNewConsumableAnimation);
        PlayNewConsumableAnimation(triggerNewConsumableAnimation);
        if(triggerNewConsumableAnimation){
            triggerNewConsumableAnimation = false;
        }
    }

    private void PlayNewConsumableAnimation(bool play)
    {
        // The animator's object is activated only when needed, before its bool is set.
        if(play && !newConsumableAnimator.gameObject.activeSelf){
            newConsumableAnimator.gameObject.SetActive(true);
        }
        newConsumableAnimator.SetBool("enable",play);

        if(play){
            // Counts from the copy's power to the boosted card's power. The first callback clears
            // the copy when the count ends; the second plays the count sound. Relies on
            // unboostedWrestler having been set by OnConsumableClick.
            power.StartCounter(unboostedWrestler.power,wrestlerCard.power,()=>{
                unboostedWrestler = null;
            },()=>{
                UIAudio.instance.squadPowerCount.Play();
            });
        }
    }

    void UpdateRecoverCost()
    {
        // The cost comes from the card, and Update calls this each frame while the card is knocked
        // out.
        int cost = wrestlerCard.ComputeRecoverCost();
        recoverCost.text = cost.ToString();
    }

    public void OnClick()
    {
        MetaGame.screens.CloseScreen();
        // Passes this slot, its index and the card, which is null for an empty slot.
        squadSelection.OnTagTeamWrestlerSelection(this, slotIndex, wrestlerCard);
    }

    void Update()
    {
        // Records whether the knocked-out overlay was visible before this frame's changes; it is
        // compared at the end to detect a state switch.
        bool lastKnockedOut = knockedOutImage.gameObject.activeSelf;
        if (wrestlerCard != null && wrestlerCard.knockedOut)
        {
            knockedOutImage.gameObject.SetActive(true);
            knockedOuTimer.gameObject.SetActive(true);
            consumableButton.gameObject.SetActive(false);
            activeConsumable.gameObject.SetActive(false);
            recoverButton.SetActive(true);

            float minutes = wrestlerCard.def.knockOutTime / 60f;
            float knockedOutMinutes = minutes - TimeHelper.minutesSince(wrestlerCard.knockOutTime);
            // Remaining time as m:ss. For example, a def knock-out time of 300 seconds gives 5
            // minutes; 1.5 minutes after the knock-out, 3.5 remain, shown as 3:30 because 210 % 60
            // = 30.
            knockedOuTimer.text = string.Format("{0}:{1:D2}", (int)knockedOutMinutes, (int)(knockedOutMinutes * 60f) % 60);

            // Both values are set to 0, so the knocked-out look applies at once instead of fading
            // in.
            bwToIntensity = 0f;
            bwCurrentIntensity = 0f;

            UpdateRecoverCost();

            // Keeps an open purchase dialog for this card showing the current cost.
            if (confirmPurchase.gameObject.activeSelf && (confirmPurchase.wrestlerCard == wrestlerCard))
            {
                int cost = wrestlerCard.ComputeRecoverCost();
                confirmPurchase.currencyAmount.text = cost.ToString();
            }
        }
        else
        {
            knockedOutImage.gameObject.SetActive(false);
            knockedOuTimer.gameObject.SetActive(false);
            // Only the target changes here, so leaving knock-out fades back over 1 / bwFadingSpeed
            // seconds, about 1.4 s at 0.7.
            bwToIntensity = 1f;
            // Closes a recovery purchase dialog still open for this card once the card is no
            // longer knocked out.
            if (confirmPurchase.gameObject.activeSelf && (confirmPurchase.wrestlerCard == wrestlerCard))
            {
                confirmPurchase.Hide();
                confirmPurchase.wrestlerCard = null;
            }
        }

        UpdateIntensity();

        // Runs only on frames where the overlay's visibility switched. A switch to not knocked out
        // raises knockedOutTimerExpired, and the button states are rebuilt from the card.
        if (lastKnockedOut != knockedOutImage.gameObject.activeSelf)
        {
            if (wrestlerCard != null && !wrestlerCard.knockedOut)
                OnKnockedOutTimerExpired();
            recoverButton.SetActive(false);
            if (wrestlerCard != null)
            {
                consumableButton.gameObject.SetActive(wrestlerCard.consumable == null);
                consumableButton.SetButton(!MetaGame.player.MeetsRequirementForBoost(), MetaGame.player.GetTotalConsumables());
                activeConsumable.SetActive(wrestlerCard.consumable != null);
                promotion.gameObject.SetActive((wrestlerCard.CanPromoteWhenBeltAssigned() || wrestlerCard.CanBePromoted() == null) && !wrestlerCard.knockedOut);
                if (wrestlerCard.consumable != null)
                    activeConsumableIcon.sprite = wrestlerCard.consumable.sprite;
            }
        }
    }

    void OnKnockedOutTimerExpired()
    {
        if (knockedOutTimerExpired != null)
            knockedOutTimerExpired();
    }

    public bool SlotIsEmpty(){
        return (wrestlerCard == null);
    }

    void UpdateIntensity()
    {
        // Moves toward the target by deltaTime * bwFadingSpeed each frame, e.g. 0.7 / 60 ≈ 0.0117
        // at 60 fps. Because the target is only ever 0 or 1, the clamp below lands exactly on it.
        if (bwCurrentIntensity < bwToIntensity)
        {
            bwCurrentIntensity += Time.deltaTime * bwFadingSpeed;
        }
        else if (bwCurrentIntensity > bwToIntensity)
        {
            bwCurrentIntensity -= Time.deltaTime * bwFadingSpeed;
        }

        bwCurrentIntensity = Mathf.Clamp01(bwCurrentIntensity);

        int f = Shader.PropertyToID("_bwIntensity");
        // materialForRendering is used so the value reaches the material the Image actually draws
        // with.
        background.materialForRendering.SetFloat(f, bwCurrentIntensity);
        alignmentIcon.materialForRendering.SetFloat(f, bwCurrentIntensity);
        fullBodyWrestler.fullBodyImage.materialForRendering.SetFloat(f, bwCurrentIntensity);
        // Blends each channel from white at 0 to the original colour at 1; the three-argument
        // Color constructor sets alpha to 1.
        var t = Mathf.Lerp(Color.white.r, orignalPowerTitleColor.r, bwCurrentIntensity);
        var tt = Mathf.Lerp(Color.white.g, orignalPowerTitleColor.g, bwCurrentIntensity);
        var ttt = Mathf.Lerp(Color.white.b, orignalPowerTitleColor.b, bwCurrentIntensity);
        powerTitle.color = new Color(t,tt,ttt);

    }

    /// <summary>
    /// Registers this slot as the store tab's static target wrestler and selection callback, so
    /// only the most recently clicked slot receives the result.
    /// </summary>
    public void OnConsumableClick()
    {
        UIAudio.instance.buttonPress.Play();
        TabStoreConsumables.wrestler = wrestlerCard;
        TabStoreConsumables.consumableSelected = OnConsumableSelected;
        if(wrestlerCard.consumable == null){
            // Takes a copy before any consumable is applied, used later for the power gain and the
            // count-up start; skipped when a consumable is already attached.
            unboostedWrestler = new WrestlerCard(wrestlerCard);
        }
        MetaGame.screens.ShowTab("store_consumables");
    }

    private void OnConsumableSelected(WrestlerCard w, ConsumableDef cDef)
    {
        // The animation does not play here; it plays on the next OnEnable.
        triggerNewConsumableAnimation = true;
        // Unregisters so the store calls this at most once per click.
        TabStoreConsumables.consumableSelected = null;
        if (boostApplied != null)
            boostApplied(w, w.power - unboostedWrestler.power);
    }

    public void OnRecoverClick()
    {
        // Clicks are ignored while SquadSelection is animating.
        if (squadSelection.animationHandler.isAnimating) {
            return;
        }

        // A free revive skips the purchase dialog entirely.
        if (MetaGame.player.freeRevives > 0)
        {
            ConfirmRecovery();
        }
        else
        {
            bool cash = MetaGame.meta.knockoutRecoverCurrency == "cash";
            UpdateRecoverCost();
            int cost = wrestlerCard.ComputeRecoverCost();
            // The second argument is true for gold, that is, whenever the configured currency is
            // not "cash".
            if (MetaGame.player.HasSufficientCurrency(cost, !cash))
            {
                confirmPurchase.Show(cash, cost, "GET BACK UP!", string.Format("SOME SMELLING SALTS AND A SLAP IN THE FACE WILL PUT {0} BACK IN THE RING.\n", wrestlerCard.def.nameEn),
                    ConfirmRecovery);
                // Remembered so that Update can refresh this dialog's cost and close it once the
                // card recovers.
                confirmPurchase.wrestlerCard = wrestlerCard;
            }
            else
                insufficientFunds.Show(cash);
        }
    }

    public void ConfirmRecovery()
    {
        // Logs the recovery with the current cost before the request is sent.
        MetaAnalytics.OnRecoverWrestler(wrestlerCard, MetaGame.meta.knockoutRecoverCurrency, wrestlerCard.ComputeRecoverCost());
        MetaGame.screens.ShowDialog("InProgress");
        // The InProgress dialog blocks input until the reply arrives. On failure an error popup
        // shows, and the promotion badge is recomputed whatever the result.
        MetaGame.meta.RecoverFromKnockout(wrestlerCard, delegate (bool ok) {
            MetaGame.screens.HideDialog("InProgress");
            if (!ok)
            {
                error.Show("ERROR", "Error recovering.", delegate () {
                    error.Hide();
                });
            }
            promotion.gameObject.SetActive((wrestlerCard.CanPromoteWhenBeltAssigned() || wrestlerCard.CanBePromoted() == null) && !wrestlerCard.knockedOut);

            // This is an ugly hack to grab the first revive tutorial and move it on after recovering free revived wrestler
            if (MetaGame.player.freeRevives > 0 && !squadSelection.animationHandler.isAnimating) {
                MetaGame.tutorial.OnTutorialEvent(TutorialEvent.REVIVE_WRESTLER);
            }
        });
    }

    public void ShowInfoCardPromotion() {
        if (MetaGame.screens != null) {
            InfoCardTabController.selectedTab = InfoCardTabController.TabType.Promotion;
            InfoCardTabController.SetWrestler(wrestlerCard);
            // If the slot has been emptied by the time the tab opens, the info card is pointed at
            // PromotionStinger.newWrestler instead.
            MetaGame.screens.ShowTab("infocard", (GameObject go) => {
                if (wrestlerCard == null)
                    InfoCardTabController.SetWrestler(PromotionStinger.newWrestler);
            });
        }
    }
}
