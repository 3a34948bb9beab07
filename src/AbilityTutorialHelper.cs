/*
 * Shows a tutorial prompt for the active wrestler's first ability whose tutorial gate is not
 * cleared. Each time the active wrestler changes, it stores that ability and its gate and hides
 * itself when none is left. FindButton then places the indicator and tap area on that ability's
 * tray button.
 */
using UnityEngine;
using UnityEngine.UI;

public class AbilityTutorialHelper : TutorialHelper
{
    public ToolTips toolTips;
    public Tray tray;
    [System.NonSerialized]
    public AbilityDef abilityDef;

    // Use this for initialization
    void Start ()
    {
        Match.instance.onActiveWrestlerChanged += delegate(Wrestler newWrestler, Wrestler oldWrestler) { SetGateForUnusedAbilityOrDisable(); };
    }
    
    void SetGateForUnusedAbilityOrDisable()
    {
        TutorialGate newGate;
        abilityDef = FindUnexplainedAbility(out newGate);
        gate = newGate;
        gameObject.SetActive(abilityDef != null);
    }

    /// <summary>
    /// Goes through abilities in GetAbilities order and returns the first whose gate is not
    /// cleared, with that gate as output. It returns null and TutorialGate.None when there is no
    /// active wrestler or every gate is cleared.
    /// </summary>
    public AbilityDef FindUnexplainedAbility(out TutorialGate wrestlerAbilityGate)
    {
        Wrestler wrestler = Match.instance.activeWrestler;

        if (wrestler)
        {
            // get ability
            foreach (AbilityDef ability in wrestler.GetAbilities())
            {
                TutorialGate _abilityGate = MetaTutorial.GateForAbility(ability.type);
                if (!MetaGame.tutorial.IsGateCleared(_abilityGate))
                {
                    wrestlerAbilityGate = _abilityGate;
                    return ability;
                }
            }
        }
        wrestlerAbilityGate = TutorialGate.None;
        return null;
    }

    public override void OnTap()
    {
        Match.instance.toolTips.onDismissOneShot += delegate()
        {
            if (abilityDef.abilityPrefab && abilityDef.abilityPrefab.IsCountdownAbility())
            {
                MetaGame.tutorial.OnTutorialEvent(TutorialEvent.COUNTDOWN_PLAYER);
            }
        };
        base.OnTap();
    }
    
    public override bool FindButton()
    {
        for (int i = 0; i < tray.trayAbilities.Length; ++i)
        {
            TrayAbility trayAbility = tray.trayAbilities[i];
            if (trayAbility.ability == abilityDef && trayAbility.gameObject.activeInHierarchy)
            {
                tapButton = trayAbility.button;
                indicatorArea.transform.position = tapButton.transform.position + indicatorAreaOffset;
                tapArea = tapButton.GetComponent<RectTransform>();
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Searches again instead of using the stored abilityDef, so it needs an unexplained ability to
    /// still exist and no tutorial screen to be running.
    /// </summary>
    public override bool MayFire()
    {
        TutorialGate unused;
        AbilityDef abilityDef = FindUnexplainedAbility(out unused);
        return 
            abilityDef != null &&
            !TutorialScreen.IsRunningScreen();
    }
}
