/*
 * Drives the end-of-round results screen as a chain of score elements. OnEnable styles the screen
 * for a win or a loss, collects the tag team's non-null wrestlers, hides every element and starts
 * the chain. ShowNextScoreElement advances currentElement and passes itself to DisplayScoreElement
 * as the completion callback, so cash, gold, the rank panel and up to three wrestler panels play
 * in turn until Ready ends the chain. Rank-ups and wrestler level-ups pause their panel and open a
 * dialog, and closing the dialog resumes the panel. The first tap fast-forwards by raising
 * Time.timeScale; the next tap restores it and fades out to the next screen.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using Brameren;
using Brameren.Localization;
using static MetaGame;
using SA.Analytics.Google;


public class EorSequence : MonoBehaviour
{
	public delegate void Callback();
	/// <summary>
	/// Game-time multiplier applied by the first tap; at 40, scaled game time runs forty times
	/// faster than real time until ActuallyContinue or OnReady sets it back to 1.
	/// </summary>
	public float					fastTime				= 40.0f;

	[Header ("Score Elements")]
	public	AnimatedCounter			cash;
	public 	AnimatedCounter			gold;
	public	EorXPPanel				rankPanel;
	public	EorWrestler[]			eorWrestlers;

	[Header ("dialogs")]
	public	RankUpDialog			rankupDialog;
	public	WrestlerLevelUpDialog	wrestlerLevelUpDialog;
	public  BeltDialog				beltDialog;
	
	[Header ("global")]
	public	Color					noRewardColor;
	public	Text					resultHeader;			// Match result Text
	public 	Text					matchName;				// Location name Text
	public	GameObject				tapToContinueBanner;
	public	Button					tapArea;				// Fullscreen "Area" Button
	public	Image					background;				// Fullscreen background for BW material
	public 	Material				bwMaterial;
	public	ScreenHelper			screenHelper;			// ScreeHelper for back button

	
	//
	private enum ScoreElement			{ None = -1, Cash, Gold, RankPanel, EorWrestlers1, EorWrestlers2, EorWrestlers3, Ready };
	
	/// <summary>
	/// Index of the element being shown, read as a ScoreElement; starting at -1 (None) means the
	/// first ShowNextScoreElement call reaches Cash (0) and the seventh reaches Ready (6).
	/// </summary>
	private int						currentElement			= -1;
	private	List<WrestlerCard>		wrestlers;
	private	Callback				elementDone;
	
	private	bool					debugMode				= false;
	
	/// <summary>
	/// Set by the first tap or by reaching Ready; while it is set, rank-up and level-up dialogs are
	/// skipped and the next tap leaves the screen.
	/// </summary>
	private bool 					aftermathShown 			= false;
	
	void OnEnable()
	{
		ScreenFader.instance.FadeFromBlack(null);
		this.rankupDialog.Hide ();
		this.wrestlerLevelUpDialog.Hide ();
		this.beltDialog.Hide ();
		screenHelper.onBackButton = OnBackButton;

		if (debugMode || (MetaGame.round != null && MetaGame.round.win))
		{
			OnWin ();
		}
		else
		{
			OnLose ();
		}
		
        if (debugMode)
        {
            this.matchName.text = "Bonersville";
        }
        else
        {
            TextDef.Apply(matchName, MetaGame.round.match.nameEn);
        }
		
		// Only occupied tag-team slots are kept, so list index i maps to eorWrestlers[i] even when
		// an earlier slot was empty.
		this.wrestlers = new List<WrestlerCard> ();
		if (debugMode)
		{
			this.wrestlers.Add (null);
			this.wrestlers.Add (null);
		}
		else
		{
			for (int i=0; i<MetaGame.round.tagTeam.wrestlers.Length; ++i)
			{
				if (MetaGame.round.tagTeam.wrestlers[i] != null)
				{
					this.wrestlers.Add (MetaGame.round.tagTeam.wrestlers[i]);
				}
			}
		}
		this.currentElement = -1;
		this.DisableElements ();
		this.ShowNextScoreElement ();
	}
	
	private void		OnWin ()
	{
		if (UIAudio.instance != null)
			UIAudio.instance.eorWin.Play (null, null);
		TextDef.Apply (resultHeader, "WINNER!");
		this.background.material = null;
	}
	private void		OnLose ()
	{
		UIAudio.instance.eorLose.Play (null, null);
		TextDef.Apply (resultHeader, "LOSE!!");
		// Instantiate gives the background its own copy of the material, so setting _bwIntensity
		// below leaves the shared bwMaterial asset unchanged.
		this.background.material = Instantiate (bwMaterial);
		int		p = Shader.PropertyToID ("_bwIntensity");
		this.background.materialForRendering.SetFloat (p, 0f);
	}
	
	//
	// Tap to continue
	//
	public void OnTap ()
	{
		// Taps during a screen fade are ignored, so a second tap can't start another fade-out
		// while ActuallyContinue's fade is running.
		if (ScreenFader.instance.isFading)
			return;
		if (aftermathShown)
			ActuallyContinue();
		else
			ShowAftermath();
	}
	
	private	void	OnBackButton ()
	{
		OnTap ();
	}

	void ShowAftermath ()
	{
		this.aftermathShown = true;
		
		Time.timeScale		= fastTime; 
	}

	void ActuallyContinue()
	{
		// Time scale is restored before fading, so the fade and the next screen run at normal
		// speed.
		Time.timeScale			= 1f;
		
		if (!this.debugMode && MetaGame.round.bout.type == BoutType.Boss)
			Map.currentMatch = null;

		ScreenFader.instance.FadeToBlack (delegate
		{
			if (ScreenManager.reverseFlow)
				ScreenManager.ShowMetaGame ("squadselection", null);
			else
				ScreenManager.ShowMetaGame ("map", null);
		});
	}
	
	//
	//  Showing Score Elements
	private void		ShowNextScoreElement()
	{
		currentElement++;
		// Passing this method as the callback is what chains the elements; an element that never
		// calls done, as Ready doesn't, stops the chain.
		DisplayScoreElement ((ScoreElement)currentElement, 0f, new Callback(this.ShowNextScoreElement));
	}
	private void		DisplayScoreElement (ScoreElement type, float delay, Callback done)
	{
		switch (type)
		{
		case ScoreElement.Cash:
            this.cash.gameObject.SetActive(true);
            // Zero earned cash shows the counter in noRewardColor, and the earned-cash sound below
            // then stays silent.
            this.cash.counter.color = (!this.debugMode && MetaGame.round.earnedCash == 0) ? this.noRewardColor : Color.white;
            this.cash.StartCounter (0, this.debugMode ? 100 : MetaGame.round.earnedCash, delegate
            {
                OnScoreElementDone(type, done);
                if(this.debugMode || MetaGame.round.earnedCash > 0) {
                    // play sound here
                    UIAudio.instance.eorEarnedCash.Play(null, null);
                }
            },
            null, UIAudio.instance.eorMoneySpitOut);
		break;
		case ScoreElement.Gold:
			// Actually never enabled
			OnScoreElementDone (type, done);
		break;
		case ScoreElement.RankPanel:
			// The panel starts at the level held before this round: with player level 7 and 2
			// earned levels it shows 5, and the two rank-up callbacks raise currentShownRank to 6
			// and then 7 for OnRankUp.
			this.rankPanel.SetLevel (this.debugMode ? 0 : MetaGame.player.level - MetaGame.round.earnedPlayerLevels, 0);
			this.rankPanel.gameObject.SetActive (true);
			int		currentShownRank = this.debugMode ? 2 : MetaGame.player.level - MetaGame.round.earnedPlayerLevels;
			if (this.debugMode)
			{
				rankPanel.ExecuteAnimation(3, 0, 1, 0.5f, 0.2f, 230,new EorXPPanel.Callback(
				()=>
				{
					OnScoreElementDone (type, done);
				}), new EorXPPanel.Callback(
				()=>	
				{
					OnRankUp (++currentShownRank); 
				}));
			}
			else
			{
				// The XP bar runs from the fraction of the level reached before the round's XP to
				// the fraction reached after it.
				int		fromXp	= MetaGame.player.xp - MetaGame.round.earnedPlayerXp;
				int		toXp	= MetaGame.player.xp;
				this.rankPanel.ExecuteAnimation ( MetaGame.player.level
												, 0
												, MetaGame.round.earnedPlayerLevels
				                                , MetaGame.meta.levelsPlayer.LevelXpFraction (fromXp)
												, MetaGame.meta.levelsPlayer.LevelXpFraction (toXp)
												, MetaGame.round.earnedPlayerXp
												, new EorXPPanel.Callback(
				()=>
				{
					OnScoreElementDone (type, done);
				}), new EorXPPanel.Callback(
				()=>	
				{
					OnRankUp (++currentShownRank); 
				}));
			}
		break;
		case ScoreElement.EorWrestlers1:
			this.ShowWrestlerElement (0, new Callback (delegate { OnScoreElementDone (type, done); }));
		break;
		case ScoreElement.EorWrestlers2:
			this.ShowWrestlerElement (1, new Callback (delegate { OnScoreElementDone (type, done); }));
		break;		
		case ScoreElement.EorWrestlers3:
			this.ShowWrestlerElement (2, new Callback (delegate { OnScoreElementDone (type, done); }));
		break;
		case ScoreElement.Ready:
				this.OnReady();
		break;
		}
	}
	
	/// <summary>
	/// This is the final element: it doesn't call done, which ends the chain, and it marks the
	/// aftermath as shown at normal speed so the next tap leaves the screen.
	/// </summary>
	private void		OnReady ()
	{
		aftermathShown = true;
		Time.timeScale = 1f;
	}
	
	private	void	ShowWrestlerElement (int index, Callback done)
	{
		// Indexes past the number of present wrestlers complete at once, so with a two-wrestler
		// team EorWrestlers3 passes straight through.
		if (index < wrestlers.Count)
		{
			MetaGame.Round.IWrestlerResult	eorw = null;
			if (MetaGame.round != null)
			{
				// If several results match the card, the last one found is used.
				foreach (var wr in MetaGame.round.wrestlerResults)
				{
					if (wr.card == wrestlers[index])
					{
						eorw = wr;
					}
				}
			}
			// A wrestler with no result in this round is skipped without showing its panel.
			if (eorw == null && !debugMode)
			{
				done ();
				return;
			}
			UIAudio.instance.eorWrestlerSlideIn.Play (null, null);
			bool		mvp			= this.debugMode ? true				: MetaGame.round.mvp == wrestlers[index];
			BoutDef		bout		= this.debugMode ? null				: MetaGame.round.bout;
			bool		win			= this.debugMode ? true				: MetaGame.round.win;
			this.eorWrestlers[index].gameObject.SetActive (true);
			this.eorWrestlers[index].SetEorWrestler (win, eorw, bout, index, mvp, delegate (WrestlerCard w, BoutDef b)
			{
				done ();
			},
			new EorWrestler.LevelUpCallback((eorWrestler, newLevel) =>
			{
                // Dialogs are suppressed once the aftermath is shown, so fast-forwarding doesn't
                // stop on level-ups.
                if(!this.aftermathShown)
			    {
                // The cards for the new level and the level below give the dialog its
                // before-and-after stats.
                WrestlerCard	newW	= this.debugMode ? null : MetaGame.meta.GetWrestlerForLevel (eorWrestler.wrestler, newLevel);
				WrestlerCard	oldW	= this.debugMode ? null : MetaGame.meta.GetWrestlerForLevel (eorWrestler.wrestler, newLevel - 1);
				eorWrestlers[index].xpPanel.PauseAnimation (true);

                    UIAudio.instance.eorWrestlerLevelUp.Play(null, null);
                    this.wrestlerLevelUpDialog.Show(oldW, newW, newLevel, delegate	{

					// wrestler has levelled up!
					wrestlerLevelUpDialog.Hide ();
					eorWrestlers[index].xpPanel.PauseAnimation (false);
					// Rewinding before playing restarts the levels-gained animation even if it has
					// already played.
					Animation a = eorWrestlers[index].xpPanel.levelsGained.GetComponent<Animation>();
					if(a != null)
					{
						a.Rewind();
						a.Play();
					}
				});
			}
			}));
		}
		else
			done ();

	}

	private void	DisableElements ()
	{
		this.cash.gameObject.SetActive (false);
		this.gold.gameObject.SetActive (false);
		this.rankPanel.gameObject.SetActive (false);
		for (int i=0; i<eorWrestlers.Length; ++i)
			this.eorWrestlers[i].gameObject.SetActive (false);
	}
	
	/// <summary>
	/// Works out the reward for a new player rank. A rank tagged wrestlerslot gives one belt when
	/// the wrestler cap is limited, or 2 gold when it is unlimited (maxWrestlers of -1); other
	/// ranks give the level's gold reward. The dialog gets the round's earned slots when there are
	/// any under a limited cap, otherwise the gold amount, plus a flag that is false only when a
	/// belt is granted.
	/// </summary>
	private void OnRankUp(int newRank)
	{
        UIAudio.instance.eorRankUp.Play(null, null);
		int goldReward = 0;
		int belts = 0;
		if(!debugMode)
		{
			// get the rank reward
			bool unlimitedSlots = MetaGame.player.maxWrestlers == -1;
			bool slotTagged = MetaGame.meta.levelsPlayer.IsLevelTagged(newRank, "wrestlerslot");
			if(!unlimitedSlots)
			    belts = MetaGame.meta.levelsPlayer.IsLevelTagged(newRank, "wrestlerslot") ? 1:0;
            goldReward = (unlimitedSlots && slotTagged) ? 2 : MetaGame.meta.levelsPlayer.GetRewardForType(newRank, "gold");
		}
        int slotReward = (debugMode) ? 3 : (MetaGame.round.earnedWrestlerSlots>0 && MetaGame.player.maxWrestlers != -1) ? MetaGame.round.earnedWrestlerSlots : goldReward;
		bool won = (debugMode) ? true : belts == 0;

		if(!aftermathShown)
		{
			this.rankPanel.PauseAnimation (true);
			rankupDialog.Show (newRank, won, slotReward, delegate	{
				rankupDialog.Hide ();	
				this.rankPanel.PauseAnimation (false);
				Animation a = this.rankPanel.levelsGained.GetComponent<Animation>();
				if(a != null)
				{
					a.Rewind();
					a.Play();
				}
			});
		}
	}
	
	/// <summary>
	/// Null-safe hop to the chained callback; the type argument isn't read.
	/// </summary>
	private void OnScoreElementDone(ScoreElement type, Callback done)
	{
		if (done != null)
			done ();
	}
}
