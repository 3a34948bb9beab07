/*
 * Shows one wrestler's end-of-round panel. SetEorWrestler works out the fans and XP the wrestler
 * gained, then ExecuteAnimation counts up the fans and, once that counter finishes, runs the XP
 * panel animation. The panel's completion and each level-up go back to the caller through the two
 * stored callbacks, while Update separately reveals the MVP badge after mvpDelay seconds.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Brameren;
using Brameren.Localization;
using static MetaGame;


public class EorWrestler : MonoBehaviour
{

	public delegate void Callback(WrestlerCard w, BoutDef b);
	public delegate void LevelUpCallback(EorWrestler eorWrestler,int newLevel);
	public float			mvpDelay = 1f;
	
	public	Image					mvp;
	public	AnimatedCounter			fans;
    public  EorXPPanel              xpPanel;
	public	Animator				animator;

	public WrestlerContainer 		wrestlerContainer;
	[HeaderAttribute("boost visualisation")]
	public Text						xpDescription;
	public Text						fansDescription;
	public string		    		boostTextColor = "#57d9ff";
	public Color					noRewardColor;
	
	internal WrestlerCard			wrestler;
	private	BoutDef					bout;
	private float					currentDelay;
	private bool					isMostValuePlayer;
	private Callback animationDone;
	private LevelUpCallback			levelUp;
	
	public void SetEorWrestler(bool roundWon, MetaGame.Round.IWrestlerResult eorw, BoutDef b, int index, bool mostValuedPlayer, Callback onAnimationDone = null, LevelUpCallback onLevelUp = null)
	{
		this.isMostValuePlayer = mostValuedPlayer;
		// Resetting the delay here lets Update count down again for each new result.
		currentDelay = mvpDelay;
		this.mvp.gameObject.SetActive(false);
		animationDone = onAnimationDone;
		levelUp = onLevelUp;

		// Without a result, fixed sample values are animated and the stored callbacks still fire
		// from the panel; the wrestler and bout fields keep whatever they held before.
		if(eorw == null)
		{
			// default dummy values
			ExecuteAnimation(10,50,3,30,1,0.2f,0.3f,700);
			return;
		}

        this.wrestlerContainer.SetWrestler (eorw.card, true);

		wrestler = eorw.card;
		bout = b;
		
		int earnedXp = 0;
		// earnedWrestlerXp is indexed by tag-team slot, so the card's position in the slots
		// selects its XP.
		for(int j=0;j<MetaGame.round.tagTeam.wrestlers.Length;++j)
		{
			if(MetaGame.round.tagTeam.wrestlers[j] == eorw.card)
			{
				earnedXp = MetaGame.round.earnedWrestlerXp[j];
			}
		}
		int fromXp = eorw.card.xp - earnedXp;
		// Levels gained is the current level minus the level at the pre-round XP: a level-5 card
		// whose pre-round XP maps to level 3 gained 2 levels.
		int earnedLevels = eorw.card.level - eorw.card.levelsCurve.FromXp(fromXp);

		int earnedFans = roundWon ? eorw.fans + bout.fansReward : eorw.fans;

		// At max level the bar is shown full and no levels are animated.
		bool maxLevel = eorw.card.level >= eorw.card.maxLevel;
		this.xpPanel.InitAnimation(maxLevel ? 1f : eorw.card.levelsCurve.LevelXpFraction(fromXp));
		
		var consumable = eorw.consumable;
		// special boost animation for consumable
		if(consumable != null)
		{
			if(consumable.XPMult > 1f)
			{
				SetConsumableText(xpDescription,"XP",consumable.nameEN);
			}
			if(consumable.extraFansMult > 1f)
			{
				SetConsumableText(fansDescription,"FANS",consumable.nameEN);
			}
			if(consumable.extraFansMult > 1f)
			{
				// The fans multiplier applies after the win bonus and truncates: 11 fans at 1.5
				// become 16.
				earnedFans = (int) ((float) earnedFans * consumable.extraFansMult);
			}
		}
		
		ExecuteAnimation (	0, 
		                  	earnedFans, 
		                  	eorw.card.level, 
		                  	eorw.card.maxLevel, 
		                  	maxLevel ? 0 : earnedLevels,
		                  	maxLevel ? 1f : eorw.card.levelsCurve.LevelXpFraction(fromXp),
		                  	maxLevel ? 1f : eorw.card.levelsCurve.LevelXpFraction(eorw.card.xp),
		                  	earnedXp);
	}
	
	void ExecuteAnimation(int fromFans,int toFans,int newLevel, int maxlevel,int earnedLevels,float fromLevelFraction, float toLevelFraction, int earnedXP)
	{
		// The panel starts at the pre-round level and goes up by one on each level-up callback.
		int currentLevelShowing = newLevel - earnedLevels;

        xpPanel.SetLevel(currentLevelShowing,maxlevel);
        xpPanel.xpBar.SetBarNoWrap(fromLevelFraction);

        fans.counter.color = toFans > 0 ? Color.white : noRewardColor;
		fans.StartCounter (	fromFans, toFans, delegate
		{
			xpPanel.ExecuteAnimation(newLevel,maxlevel, earnedLevels, fromLevelFraction, toLevelFraction, earnedXP, new EorXPPanel.Callback(() => {
				
				OnAnimationDone();
				
			}), new EorXPPanel.Callback(() => {
				// level up
				currentLevelShowing += 1;
				OnLevelUp(currentLevelShowing);				
			}));
		}, null, UIAudio.instance.eorGrowingNumber);


	}

	private void SetConsumableText(Text text, string propertyName, string consumableName)
	{
		// For a consumable named boost on XP, with the default color, this gives "XP
		// <color=#57d9ff>+BOOST XP!</color>".
		text.text = string.Format("{0} <color={1}>+{2} {0}!</color>",propertyName, boostTextColor, consumableName.ToUpper());
	}

	// wrestler card animation finished
	private void OnAnimationDone()
	{
		if(animationDone != null)
			animationDone(wrestler,bout);
	}
	
	// xp panel level up
	private void OnLevelUp(int newLevel)
	{
		if(levelUp != null)
			levelUp(this, newLevel);
	}
	
	void Update()
	{
		if(currentDelay > 0f)
		{
			currentDelay -= Time.deltaTime;
			// Fires on the frame the countdown drops below zero; Time.deltaTime is scaled by
			// Time.timeScale, so fast-forward shortens the wait.
			if(currentDelay < 0f)
			{
				if(this.isMostValuePlayer)
				{
                    UIAudio.instance.eorMVP.Play(null, null);
					mvp.gameObject.SetActive(true);
					animator.SetBool("enabled", true);
				}
			}
		}
	}
	
}
