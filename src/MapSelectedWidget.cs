/*
 * Fills a map info panel for a chosen bout, either from a bout and its match or from preset
 * strings, and shows or hides the previous and next bout buttons. The bout overload works out the
 * lock state, title, description and team power text, then passes them to the string overload.
 * That overload stores hasBoutSelection, which UpdateBoutSelection reads, so it has to run first.
 * The bout navigation buttons only raise the onPreviousBout and onNextBout callbacks for the owner
 * to handle.
 */
using UnityEngine;
using UnityEngine.UI;
#pragma warning disable 0649
public class MapSelectedWidget : MonoBehaviour {
    public Text titleProgress;
    public Text description;
    public Text teamPower;
    public RewardContainer rewardContainer;

    public Text restrictionDescription;
    public Image restrictionCheckmark;

    public GameObject headerPanel;
    public GameObject powerPanel;
    public GameObject headerPlainTextPanel;
    public Text headerPlainText;
    [Header("Locked")]
    public GameObject[] lockedIndicators;

    [Header("Background")]
    public Image background;
    public Sprite normalBackground;
    public Sprite lockedBackground;

    [Header("boutselection")]
    public Button previousBout;
    public Button nextBout;
    public GameObject nextBoutLocked;

    /// <summary>
    /// Assigned by the owner; OnNextBout and OnPreviousBout invoke them only when set, so with no
    /// callback assigned the buttons do nothing.
    /// </summary>
    public delegate void Callback();
    public Callback onPreviousBout;
    public Callback onNextBout;

    /// <summary>
    /// Written only by the string overload of SetSelectedWidget; while it is false, every bout
    /// button stays hidden.
    /// </summary>
    private bool hasBoutSelection;

    public void SetSelectedWidget(MatchDef matchDef, BoutDef boutDef, string progressText = "", bool _hasBoutselection = false) {
        bool isLocked = MetaGame.player.ShowBoutAsLocked(boutDef);

        string titleText = isLocked ? "LOCATION LOCKED" : boutDef.nameEn;
        string descriptionText = isLocked ? boutDef.lockDescriptionEn : boutDef.descriptionEn;
        // A locked bout gets empty team power text, which makes the string overload hide the power
        // panel.
        string teamPowerText = isLocked ? string.Empty : GetTeamPower(boutDef);
        background.sprite = isLocked ? lockedBackground : normalBackground;

        ShowLocked(isLocked);
        // Rewards are shown only when the match is not locked, whatever the lock state of the
        // bout.
        SetSelectedWidget(titleText, progressText, descriptionText, teamPowerText, !matchDef.locked, _hasBoutselection);
        UpdateBoutSelection(boutDef);
    }

    private void UpdateBoutSelection(BoutDef bout) {
        if (!hasBoutSelection || bout == null) {
            previousBout.gameObject.SetActive(false);
            nextBout.gameObject.gameObject.SetActive(false);
            nextBoutLocked.SetActive(false);
            return;
        }

        // When the next bout is locked, the lock marker takes the place of the next button rather
        // than showing alongside it.
        bool isNextBoutLocked = MetaGame.player.IsNextBoutLocked(bout);

        previousBout.gameObject.SetActive(MetaGame.player.GetPreviousBout(bout) != null);
        nextBout.gameObject.SetActive(MetaGame.player.GetNextBout(bout) != null && !isNextBoutLocked);
        nextBoutLocked.SetActive(isNextBoutLocked);
    }

    public void OnNextBout() {
        if (onNextBout != null)
            onNextBout();
    }

    public void OnPreviousBout() {
        if (onPreviousBout != null)
            onPreviousBout();
    }

    public void ShowLocked(bool locked) {
        for (int i = 0; i < lockedIndicators.Length; i++)
            lockedIndicators[i].SetActive(locked);

        if (locked)
            UpdateBoutSelection(null);
    }

    private string GetTeamPower(BoutDef boutDef) {
        // A zero requirement returns null, which the string overload treats as empty and so hides
        // the power panel.
        if (boutDef.minSquadPower == 0)
            return null;

        // Example: power 1200 against 1500 that fails the check gives
        // "<color=#FF0000>1200</color>/1500", with the current value in red.
        if (MetaGame.player.selectedTagTeam.IsMeetingMinMaxPowerRequirement(boutDef))
            return string.Format("{0}/{1}", MetaGame.player.selectedTagTeam.combinedPowerWithBonus, boutDef.minSquadPower.ToString());
        else
            return string.Format("<color=#FF0000>{0}</color>/{1}", MetaGame.player.selectedTagTeam.combinedPowerWithBonus, boutDef.minSquadPower.ToString());
    }

    public void SetSelectedWidget(string titleText, string progressText, string descriptionText, string teamPowerText, bool showReward, bool _hasBoutselection) {
        headerPanel.SetActive(true);
        headerPlainTextPanel.SetActive(false);
        // The progress text follows the title in white, e.g. "Title <color=#FFFFFF>2/3</color>".
        titleProgress.text = string.Format("{0} <color=#FFFFFF>{1}</color>", titleText, progressText);
        description.text = descriptionText;
        if (string.IsNullOrEmpty(teamPowerText))
            powerPanel.gameObject.SetActive(false);
        else {
            powerPanel.gameObject.SetActive(true);
            teamPower.text = string.Format("TEAM POWER <color=#FFFFFF>{0}</color>", teamPowerText);
        }
        rewardContainer.gameObject.SetActive(showReward);
        hasBoutSelection = _hasBoutselection;
    }

    public void SetSelectedWidgetPlainText(string text, string descriptionText) {
        headerPanel.SetActive(false);
        headerPlainTextPanel.SetActive(true);
        headerPlainText.text = text;
        description.text = descriptionText;
        // ShowLocked(false) clears the lock markers but leaves the bout buttons as they were.
        ShowLocked(false);
    }
    public void ShowTrainingRewards(BoutDef bout) {
        rewardContainer.SetRewards(bout);
    }

    /// <summary>
    /// Empties all texts, hides the power and reward panels, turns off bout selection and hides the
    /// bout buttons.
    /// </summary>
    public void SetNothing() {
        SetSelectedWidget(string.Empty, string.Empty, string.Empty, string.Empty, false, false);
        ShowLocked(false);
        UpdateBoutSelection(null);
    }
}
#pragma warning restore 0649
