/*
 * Plays the promotion reveal for a wrestler card. It first shows oldWrestler; the start button
 * then swaps to newWrestler with tier-based effects, may show a duplicate panel, steps through any
 * newly gained abilities and finally closes the screen into the wrestler info card. Both static
 * cards must be set before the object is enabled. Update drives the timed steps with countdown
 * fields, where -1 means idle and each step fires on the frame its countdown drops below zero. The
 * back key hides an open ability card or otherwise skips straight to the end.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class PromotionStinger : MonoBehaviour
{

	/// <summary>
	/// Set by the caller before enabling; read by Initialize, the start click and the ability
	/// lookup.
	/// </summary>
	public static WrestlerCard oldWrestler;
	public static WrestlerCard newWrestler;

    [Header("effects")]
    public GameObject[] backgrounds;
    public GameObject[] revealEffects;
    public GameObject[] handsFront;
    public GameObject[] handsBack;
    public Canvas canvas;
    public GachaStingerWrestlerInfo wrestlerInfo;
	public FullBodyWrestler fullBodyWrestler;
    public Button startPromotionButton;
    public Button tapToContinue;
    public ScreenHelper screenHelper;
    
    [Header("abilities")]
    public ParticleSystem abilityParticle;
    public AbilityContainer abilityContainer;

    [Header("duplicates")]
    public DuplicatedWrestler duplicatedWrestlerPanel;
    public GameObject tapToContinueBanner;

	[Header("other")]
	public float animationTime = 3f;
	public float wrestlerSwitchTime = 1.3f;
    public float duplicatedPanelAnimationDelay = 2f;
	
	bool debugMode;

	/// <summary>
	/// Countdowns in seconds; -1 means not running.
	/// </summary>
	float currentAnimationTime = -1f;
	float currentWrestlerSwitchTime = -1f;
    float currentDupeAnimationDelay = -1f;
	
	List<AbilityDef> newAbilities; 
    /// <summary>
    /// Index of the ability card on show; it is -1 before the first tap, so the first
    /// ShowNextAbility lands on 0.
    /// </summary>
    int abilityIndex = -1;

    void OnEnable()
    {
        currentAnimationTime = -1f;
		currentWrestlerSwitchTime = -1f;
        startPromotionButton.gameObject.SetActive(false);
        ShowRevealEffects(false);
        tapToContinue.gameObject.SetActive(false);
        // Tier 0 matches no background index and no hand threshold, so all backgrounds and hands
        // start hidden.
        SetTierBackground(0);
        SetHands(0);
        
		StartCoroutine(Initialize());
    }

	IEnumerator Initialize()
	{
		// Waits at least one frame, then until the meta game is ready, before touching game data.
		yield return null;
		
		while (!MetaGame.ready)
			yield return null;

		if (debugMode)
		{
			CreateDebugWrestlers();
		}
		startPromotionButton.gameObject.SetActive(true);
        duplicatedWrestlerPanel.gameObject.SetActive(false);

		if (UIAudio.instance != null && UIAudio.instance.promotionDrummRoll != null)
		{
			UIAudio.instance.promotionDrummRoll.Play();
		}
	
        canvas.enabled = true;
		SetWrestler(oldWrestler);
		newAbilities = GetAbilities();
        abilityIndex = -1;
		abilityContainer.gameObject.SetActive(false);
		// Replaces any earlier back handler on the screen helper with this screen's own.
		screenHelper.onBackButton = OnBack;
	}

	void SetWrestler(WrestlerCard w)
	{
		fullBodyWrestler.SetWrestler(w);
		wrestlerInfo.SetWrestler(w);
        SetTierBackground(w.def.tier);
	}
    
    void SetTierBackground(int tier)
    {
        for (int i = 0; i < backgrounds.Length; i++)
        {
            // Tiers are 1-based: tier 1 lights backgrounds[0] and tier 3 lights backgrounds[2].
            backgrounds[i].SetActive(tier-1 == i);
        }
    }
    void SetHands(int tier)
    {
        for (int i = 0; i < handsFront.Length; i++)
        {
            handsFront[i].SetActive(false);
        }
        for (int i = 0; i < handsBack.Length; i++)
        {
            handsBack[i].SetActive(false);
        }
        // Front hands appear from tier 1 upwards, back hands only from tier 3 upwards.
        if (tier >= 1)
        {
            for (int i = 0; i < handsFront.Length; i++)
            {
                handsFront[i].SetActive(true);
            }
        }
        if (tier >= 3)
        {
            for (int i = 0; i < handsBack.Length; i++)
            {
                handsBack[i].SetActive(true);
            }
        }
    }

	void CreateDebugWrestlers()
	{
		WrestlerDef oldDef =  WrestlerDef.FindById("4");
		WrestlerDef newDef =  WrestlerDef.FindById("50");
		WrestlerCard oldCard = new WrestlerCard(null, oldDef);
		WrestlerCard newCard = new WrestlerCard(null, newDef);
		newCard.dupes = 1;
		newCard.xp = 400;

		oldWrestler = oldCard;
		newWrestler = newCard;
	}
	
    public void OnStartPromotionClick()
    {
        currentAnimationTime = animationTime;
		currentWrestlerSwitchTime = wrestlerSwitchTime;
        ShowRevealEffects(true);
        startPromotionButton.gameObject.SetActive(false);
        SetHands(newWrestler.def.tier);

        // Only a change in the duplicate count starts the delayed panel; the tap banner is shown
        // only when no such panel is coming.
        bool dupesShouldBeAnimated = oldWrestler.dupes != newWrestler.dupes;
        if (dupesShouldBeAnimated)
        {
            currentDupeAnimationDelay = duplicatedPanelAnimationDelay;
        }
        tapToContinueBanner.SetActive(!dupesShouldBeAnimated);

		// The reveal sound is indexed by tier - 1 and is skipped when that tier has no clip.
		if (UIAudio.instance != null && newWrestler.def.tier - 1 < UIAudio.instance.promotionReveal.Length)
		{
            UIAudio.instance.promotionReveal[newWrestler.def.tier - 1].Play();
        }
    }
    
    void Update()
    {
        // With the default times, the wrestler swaps at 1.3 s, the duplicate panel appears at 2 s
        // and the tap prompt at 3 s after the start click.
        if (currentAnimationTime > 0)
        {
            currentAnimationTime -= Time.deltaTime;
            if (currentAnimationTime < 0)
            {
                OnAnimationDone();
            }
        }
        
        if (currentWrestlerSwitchTime > 0)
        {
            currentWrestlerSwitchTime -= Time.deltaTime;
            if (currentWrestlerSwitchTime < 0)
            {
                SetWrestler(newWrestler);
            }
        }
        //after a delay the duplicated wrestler should be animated when appropriate
        if (currentDupeAnimationDelay > 0)
        {
            currentDupeAnimationDelay -= Time.deltaTime;
            if (currentDupeAnimationDelay < 0)
            {
                ShowDuplicatedPanel();
            }
        }
    }

    void ShowDuplicatedPanel()
    {
        //get dupe or no dupe wrestler
        WrestlerCard wc = MetaGame.meta.GetRewindedDuplicatedWrestler(newWrestler, newWrestler.dupes - 1);
        duplicatedWrestlerPanel.SetWrestler(wc, newWrestler);
        duplicatedWrestlerPanel.gameObject.SetActive(true);
    }
    void ShowRevealEffects(bool show)
    {
        for (int i = 0; i < revealEffects.Length; i++)
        {
            revealEffects[i].SetActive(show);
        }
    }
    
    void OnAnimationDone()
    {
        tapToContinue.gameObject.SetActive(true);
    }
    
    public void OnTap()
    {
		// In debug mode a tap goes through ShowNextAbility even with no abilities; that reaches
		// Continue, because index 0 is not below a count of 0.
		if (newAbilities.Count > 0 || debugMode)
        {
            ShowNextAbility();
        }
        else
        {
            Continue();
        }
    }

    void ShowNextAbility()
    {
        tapToContinue.gameObject.SetActive(false);
        abilityIndex++;
        // After every ability has been shown, the next tap ends the sequence.
        if (abilityIndex < newAbilities.Count)
        {
            ShowAbilityCard(newAbilities[abilityIndex]);
        }
        else
        {
            Continue();
        }
    }

    public void OnTapAbilityContainer()
    {
        ShowNextAbility();
    }

    void ShowAbilityCard(AbilityDef def)
    {
        //remove dupes before showing ability
        if (duplicatedWrestlerPanel.gameObject.activeSelf)
        {
            duplicatedWrestlerPanel.gameObject.SetActive(false);
        }

		if (UIAudio.instance != null && UIAudio.instance.promotionAbilityReveal)
		{
			UIAudio.instance.promotionAbilityReveal.Play();
		}

		abilityParticle.gameObject.SetActive(true);
        abilityParticle.Play();
		abilityContainer.gameObject.SetActive(true);
		
		// A null ability still opens the container and plays the effects, only without ability
		// content.
		if (def != null)
		{
			abilityContainer.SetAbility(def, newWrestler.def, -1);
		}
    }
	
	void Continue()
	{
		Mixer.instance.PlayUIMusic();
		ShowInfoCard();
    }

	void OnBack()
	{
		// The back key closes an open ability card without moving abilityIndex; otherwise it goes
		// straight to Continue and skips any remaining abilities.
		if (abilityContainer.gameObject.activeSelf)
		{
			abilityContainer.gameObject.SetActive(false);
		}
		else
		{
			Continue();
		}
	}

    List<AbilityDef> GetAbilities()
    {
        List<AbilityDef> abilities = new List<AbilityDef> ();
		// With both cards present, the list holds at most one ability from the meta game's
		// comparison of the old and new definitions; if either card is missing, two fixed sample
		// abilities are listed instead.
		if (newWrestler != null && oldWrestler != null)
		{
			AbilityDef ability = (MetaGame.meta.GetNewAbility(oldWrestler.def, newWrestler.def));
			if (ability != null)
			{
				abilities.Add(ability);
			}
		}
		else
		{
			AbilityDef tieUp = new AbilityDef();
			tieUp.nameEn = "Eye Rake I";
			tieUp.descriptionEN = "Can pull wrestlers who are hiding over the ropes or charging on the turnbuckle back to the mat by striking the spot on the rope nearest the hiding or mounted enemy. Also damages the opponent when they hit the mat.";
			tieUp.type = AbilityType.TieUp;
			abilities.Add(tieUp);
		
			AbilityDef weapon = new AbilityDef();
			weapon.nameEn =  "Weapon I";
			weapon.descriptionEN =  "Carries illegal powder in his underpands. When a teammate bumps him he uses the chaos and distraction to throw it into an enemy's eyes.";
			weapon.type = AbilityType.Weapon;
			abilities.Add(weapon);
		}
        return abilities;
    }

    bool AbilityExists(AbilityDef def, WrestlerCard card)
    {
        for (int i = 0; i < card.def.abilities.Length; i++)
        {
            if (card.def.abilities[i].id == def.id)
                return true;
        }
        return false;
    }

    void ShowInfoCard()
    {
		//leave silence for wrestler info screen, this is a bit hacky
		if (UIAudio.instance != null && UIAudio.instance.promotionSilence)
		{
			UIAudio.instance.promotionSilence.Play();
		}
		if (MetaGame.screens != null)
        {
			// Stores newWrestler as the inspected wrestler and selects the Stats tab before this
			// screen closes.
			MetaGame.inspectingWrestler = newWrestler;
			InfoCardTabController.selectedTab = InfoCardTabController.TabType.Stats;

            //we came here from previous alignmentselection
			if (MetaGame.screens.currentTabId == "alignmentselection")
			{
				MetaGame.screens.LoadPreviousTab();
				MetaGame.screens.CloseScreen();
			}
			else
			{
				MetaGame.screens.CloseScreen();
			}
		}
    }
}
