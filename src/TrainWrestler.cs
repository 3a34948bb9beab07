/*
 * Drives the wrestler training screen for the static trainWrestler. Slot presses open a picker tab
 * whose static filters this class sets. The class then refreshes the stat texts, XP bars, train
 * button and cost label. UpdateStats sets isAtMaterialMax, which later slot presses read. A load
 * that is not a back navigation empties the slots.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TrainWrestler : MonoBehaviour
{
    public WrestlerContainer trainedWrestlerAvatar;
    public WrestlerContainer[] wrestlerMaterials;

    public Button trainButton;
    public Text wrestlerName;
    public Text tier;

    public AnimatedBar xpBar;
    public AnimatedBar xpBarModified;

    public Text HP;
    public Text ATK;
    public Text SPD;
    public Text WGT;
    public Text XP;
    public Text LV;

    public Text trainingCosts;
    public PopupDialog dialog;

    public static WrestlerCard untrainedWrestler;
    public static WrestlerCard trainedWrestler;

    /// <summary>
    /// OnEnable hands this card to the avatar, and the level checks and picker filter all read it.
    /// </summary>
    public static WrestlerCard trainWrestler;
    public static List<WrestlerCard> materialWrestlers;

    public string highlightColor = "#00FFFF";
    public string improveColor = "#00FF00";

    public string selectMaterialText = "Select wrestler";

    public string maxedOutColor = "#FF0000";
    public string maxedOutText = "MAXED OUT";

    public string minimumWrestlers = "Can't use for training. You need a minimum of 2 wrestlers to play matches.";
    public string atMaxMaterial = "You already have enough opponents to train this wrestler to his maximum.";
    public string alreadyAtMaxLevel = "You are already the maximum level. Train another wrestler.";
    public string notEnoughCashText = "You don't have enough cash to train.";

    /// <summary>
    /// Set by UpdateStats and checked by OnPickMaterial before the picker opens.
    /// </summary>
    bool isAtMaterialMax;
    /// <summary>
    /// The card of the slot last pressed, which PickFilter excludes.
    /// </summary>
    WrestlerCard selectedCard;

    void OnEnable()
    {
        trainedWrestlerAvatar.SetWrestler(trainWrestler, true);
        UpdateScreen();
    }

    /// <summary>
    /// Each slot-press subscription here is removed in OnDestroy.
    /// </summary>
    void Start()
    {
        foreach (WrestlerContainer container in wrestlerMaterials)
            container.pressedCallback += OnPickMaterial;

        // Leaving through back also empties the material slots.
        GetComponent<ScreenHelper>().onBackButton = OnBack;
    }

    void OnDestroy()
    {
        foreach (WrestlerContainer container in wrestlerMaterials)
            container.pressedCallback -= OnPickMaterial;
    }

    public void OnBack()
    {
        MetaGame.screens.LoadPreviousTab();
        ClearMaterials();
    }

    bool HasEnoughWrestlers()
    {
        // Wrestlers left after removing selected materials must exceed two. For example, 5 owned
        // with 2 materials leaves 3 and passes, while 4 with 2 leaves 2 and fails.
        return MetaGame.player.wrestlersCount - GetTrainingMaterials().Count > 2;
    }

    bool PickFilter(WrestlerCard w)
    {
        // Excludes the pressed slot's card, the trainee, cards already used as material and cards
        // whose type is "evo".
        return w != selectedCard &&
            trainWrestler != w &&
            !GetTrainingMaterials().Contains(w) &&
            w.def.type != "evo";
    }

    bool DisabledFilter(WrestlerCard w, out string disabledMessage)
    {
        // The card is ignored, so every entry is disabled with this message whenever too few
        // wrestlers remain.
        disabledMessage = minimumWrestlers;
        return !HasEnoughWrestlers();
    }

    void OnPickMaterial(WrestlerCard w)
    {
        // Only a null card runs the max-level and material-max checks. Each check shows an error
        // dialog and returns before the picker opens.
        if (w == null)
        {
            if (IsAtMaxLevel())
            {
                dialog.Show("ERROR", alreadyAtMaxLevel, () => dialog.Hide());
                return;
            }

            if (isAtMaterialMax)
            {
                dialog.Show("ERROR", atMaxMaterial, () => dialog.Hide());
                return;
            }
        }

        selectedCard = w;
        // The picker's static settings are assigned in the callback passed to ShowTab, including
        // the two filters from this screen.
        ScreenManager.LoadCallback callback = delegate(GameObject go)
        {
            PickWrestler.filterCallback = PickFilter;
            PickWrestler.disabledFilterCallback = DisabledFilter;
            PickWrestler.headerText = selectMaterialText;
            PickWrestler.pickEmpty = true;
            PickWrestler.cautionAboutTeams = true;
        };

        MetaGame.screens.ShowTab("dlg_pickwrestler", callback);
    }

    /// <summary>
    /// Gathers the non-empty slot cards in slot order. An empty list means no materials for the
    /// button, cost and modifier logic.
    /// </summary>
    public List<WrestlerCard> GetTrainingMaterials()
    {
        var materials = new List<WrestlerCard>();

        for (int i = 0; i < wrestlerMaterials.Length; i++)
        {
            if (wrestlerMaterials[i].selectedCard != null)
                materials.Add(wrestlerMaterials[i].selectedCard);
        }

        return materials;
    }

    public void OnTrainButton()
    {
    }

    public void OnTabLoaded(bool back)
    {
        // A back navigation keeps the chosen materials, and any other load clears the slots and
        // redraws the stats.
        if (!back)
        {
            ClearMaterials();
            UpdateStats();
        }
    }

    void ClearMaterials()
    {
        for (int i = 0; i < wrestlerMaterials.Length; i++)
            wrestlerMaterials[i].SetEmpty();
    }

    public void UpdateScreen()
    {
        UpdateTrainButton();
        UpdateStats();
        UpdateRequiredCash();
    }

    void UpdateTrainButton()
    {
        // The material count is tested first, so IsAtMaxLevel is skipped when no materials are
        // chosen.
        trainButton.interactable = GetTrainingMaterials().Count > 0 && !IsAtMaxLevel();
    }

    bool IsAtMaxLevel()
    {
        return (trainWrestler.level >= trainWrestler.maxLevel);
    }

    bool IsMaterialMax(WrestlerCard preview)
    {
        // A null preview never counts as maxed.
        if (preview == null)
            return false;

        return (preview.level >= preview.maxLevel);
    }

    void UpdateStats()
    {
        // Reset before the null check so that a missing wrestler leaves no stale flag.
        isAtMaterialMax = false;

        if (trainWrestler == null)
            return;

        WrestlerCard previewWrestler = trainWrestler;

        HP.text = string.Format("HP: <color={0}>{1}</color><color={2}>  {3}</color>", 
            highlightColor, trainWrestler.hp, improveColor, GetModifiedValue(trainWrestler.hp, previewWrestler.hp));

        ATK.text = string.Format("ATK: <color={0}>{1}</color><color={2}>  {3}</color>", 
            highlightColor, trainWrestler.attack, improveColor, GetModifiedValue(trainWrestler.attack, previewWrestler.attack));

        SPD.text = string.Format("SPD: <color={0}>{1}</color><color={2}>  {3}</color>", 
            highlightColor, trainWrestler.speed, improveColor, GetModifiedValue(trainWrestler.speed, previewWrestler.speed));

        WGT.text = string.Format("WGT: <color={0}>{1}</color><color={2}>  {3}</color>", 
            highlightColor, trainWrestler.weight, improveColor, GetModifiedValue(trainWrestler.weight, previewWrestler.weight));

        // At max level the level line shows the maxed-out label instead of a value and modifier.
        if (IsAtMaxLevel())
        {
            LV.text = string.Format("LV: <color={0}>{1}</color>", maxedOutColor, maxedOutText);
        }
        else
        {
            LV.text = string.Format("LV: <color={0}>{1}</color><color={2}>  {3}</color>", 
                highlightColor, trainWrestler.level, improveColor, GetModifiedValue(trainWrestler.level, previewWrestler.level));
        }

        XP.text = string.Format("XP: <color={0}>{1}</color><color={2}>  {3}</color>", 
            highlightColor, trainWrestler.xp, improveColor, GetModifiedValue(trainWrestler.xp, previewWrestler.xp));

        tier.text = string.Format("Tier <color={0}>{1}</color> <color={2}>  {3}</color>", 
            highlightColor, trainWrestler.def.tier, improveColor, GetModifiedValue(trainWrestler.def.tier, previewWrestler.def.tier));

        xpBar.SetValue(trainedWrestlerAvatar.selectedCard.levelFraction);
        // The plain bar shows only while the preview level equals the current level.
        xpBar.gameObject.SetActive(trainWrestler.level == previewWrestler.level);
        xpBarModified.SetValue(previewWrestler.levelFraction);

        wrestlerName.text = string.Format("{0}", trainWrestler.def.nameEn);

        isAtMaterialMax = IsMaterialMax(previewWrestler);
    }

    /// <summary>
    /// Returns "+N" only when materials exist and the preview is higher. For example, 10 and 13
    /// give "+3", while 10 and 10 give an empty string.
    /// </summary>
    string GetModifiedValue(int targetValue, int previewValue)
    {
        if (GetTrainingMaterials().Count == 0)
            return string.Empty;

        int result = previewValue - targetValue;
        return result > 0 ? string.Format("+{0}", result) : string.Empty;
    }

    void UpdateRequiredCash()
    {
        string colorEnough = "#FFFFFF";
        string colorNotEnough = "#FF0000";

        string colorTotalCost = enoughCash() ? colorEnough : colorNotEnough;

        trainingCosts.text = string.Format("Training Cost:\n<color={0}>{1}</color> cash", colorTotalCost, GetTrainingCosts());
    }

    bool enoughCash()
    {
        // The comparison is strict, so a cost equal to the player's cash shows red.
        return GetTrainingCosts() < MetaGame.player.cash;
    }

    int GetTrainingCosts()
    {
        if (GetTrainingMaterials().Count == 0)
            return 0;

        int result = 0;

        return result;
    }
}
