/*
 * Searches, bout by bout, for the squad power at which a team wins often enough. For the current
 * bout, power starts startPowerUnderRestriction below the bout's minSquadPower. StartTrial builds
 * a team reaching that power by levelling and, when needed, promoting wrestlers, then raises power
 * by initialPowerIncrease for the next trial. After each trial, DecideLastTrial compares the win
 * rate with minSuccessRate: below it the same bout is retried at the higher power, and above it
 * the next non-tutorial bout is loaded and power starts low again. The team found in each trial
 * becomes the starting point for the next one.
 */
using UnityEngine;
using System;
using System.Linq;

[Serializable]
public class FindWinnableBoutPowerScenario : SimulationScenarioBase
{
	public class FindWinnableBoutPowerScenarioContext : ScenarioContext
	{
		public BoutDef bout;

		float lastSuccessRate;

		/// <summary>
		/// Target combined power for the next trial's team; SetupNewBout sets it and StartTrial
		/// raises it.
		/// </summary>
		int power;
		int trialBoutNumber;
		int wins;
		int boutIdx;
		
		FindWinnableBoutPowerScenario scenario;

		public string[] wrestlerIds;
		public int[] wrestlerLevels;
		
		public FindWinnableBoutPowerScenarioContext(FindWinnableBoutPowerScenario scenario, SimulationSettings settings)
		{
			this.scenario = scenario;
			boutIdx = scenario.startBoutIdx;
			SetupNewBout();

			// Reflects user selections.
			wrestlerIds = settings.wrestlerIds.Map(x => x);
			wrestlerLevels = settings.wrestlerLevels.Map(x => x);
		}

		void SetupNewBout()
		{
			bout = MetaGame.meta.bouts[boutIdx];
			// Example: a bout with minSquadPower 100 and the default startPowerUnderRestriction 20
			// starts at 80, and with the default increase of 15 the trials ask for 80, 95, 110 and
			// so on.
			power = bout.minSquadPower - scenario.startPowerUnderRestriction;
		}

		public override void NextBout(Action<BoutDef> onComplete)
		{
			trialBoutNumber++;
			SimulationMenu.ResetTeam(wrestlerIds, wrestlerLevels, delegate()
			{
				onComplete(bout);
			});
		}

		public override BoutDef CurrentBout()
		{
			return bout;
		}

		public override bool IsTrialFinished
		{
			get
			{
				Debug.Logf("/IsTrialFinished({0}): trialBoutNumber={1}, scenario.numBoutsPerTrial={2}", this, trialBoutNumber, scenario.numBoutsPerTrial);
				// StartTrial zeroes the counter and NextBout adds one, so this is true after
				// numBoutsPerTrial - 1 NextBout calls.
				return trialBoutNumber >= scenario.numBoutsPerTrial - 1;
			}
		}

		public override bool DecideLastTrial(out bool isLast)
		{
			float winRate = (float)wins / (float)scenario.numBoutsPerTrial;
			// The comparison is strict: with 10 bouts per trial and minSuccessRate 0.2, two wins
			// give 0.2 and the bout is retried, while three wins give 0.3 and the search moves on.
			bool climbedHighEnough = winRate > scenario.minSuccessRate;

			// isLast stays false when the rate is too low, so the next trial repeats the same bout
			// with the already raised power.
			isLast = false;

			if (climbedHighEnough)
			{
				boutIdx++;
				// An endBoutIdx below zero means no limit other than the length of the bout list.
				if ((scenario.endBoutIdx >= 0 && boutIdx > scenario.endBoutIdx) || boutIdx >= MetaGame.meta.bouts.Count)
				{
					isLast = true;
				}
				else
				{
					// Tutorial bouts are skipped, so the search lands only on bouts of other
					// types.
					while(MetaGame.meta.bouts[boutIdx].type == BoutType.Tutorial)
					{
						boutIdx++;
					}
					SetupNewBout();
				}
			}
			
			Debug.Logf("/DecideLastTrial({0}): winRate={1}, wins={2}, isLast={3}, boutIdx={4}", this, winRate, wins, isLast, boutIdx);
			
			return true;
		}

		public override void StartTrial(Action onComplete)
		{
			TagTeamCard team = FindTeam(power);

			trialBoutNumber = 0;
			// The found team's ids, which may be promoted definitions, replace wrestlerIds, so the
			// next FindTeam starts from them instead of the user's original picks.
			wrestlerIds = team.wrestlers.Map(w => w.def.id);
			wrestlerLevels = team.wrestlers.Map(w => w.level);
			wins = 0;
			SimulationMenu.ResetTeam(wrestlerIds, wrestlerLevels, delegate()
                                     {
				                        onComplete();
			                         });
			// Raised after the team is built, so this trial used the old value and the next trial
			// on this bout asks for more.
			power += scenario.initialPowerIncrease;
		}
		
		public override void ReportRoundResult(Simulation.RoundResults result)
		{
			if (result.def == result.def.boutDef.rounds.Last() && result.win > 0)
			{
				wins++;
			}
		}
		
		public override bool DoContinue(Match match)
		{
			return false;
		}
		
		public override bool DoRespectRestrictions()
		{
			return false;
		}
		
		/// <summary>
		/// Starts from new cards for wrestlerIds and grows the team until combinedPower reaches
		/// squadPower; it returns a weaker team if nothing can be advanced.
		/// </summary>
		TagTeamCard FindTeam(float squadPower)
		{
			WrestlerCard[] wrestlers = wrestlerIds.Map(
				id => new WrestlerCard(null, WrestlerDef.FindById(id))
			);
			
			TagTeamCard tagTeam = new TagTeamCard();
			wrestlers.Each(card => tagTeam.AddWrestler(card));

			Debug.Logf("/({0}): FindTeam squadPower={1}, basic power={2}", this, squadPower, tagTeam.combinedPower);

			while (tagTeam.combinedPower < squadPower)
			{
				bool allMaxLevel = true;
				
				// Each pass raises every wrestler below maxLevel by exactly one level, by setting
				// xp to the curve's amount for the next level; power is then checked again.
				tagTeam.wrestlers.Each(w => 
				{
					int oldLevel = w.level;
					if (w.level < w.maxLevel)
					{
						allMaxLevel = false;
						
						w.xp = w.levelsCurve.GetXPForLevel(w.level + 1);
						if (w.level != oldLevel + 1)
						{
							Debug.LogErrorf("/({0}): Levelling didn't work!", this);
						}
						
						Debug.Logf("/({0}): Levelled w={1}, power={2}, xp={3}, w.level={4}, w.tier={5}", this, w, w.power, w.xp, w.level, w.def.tier);
					}
				});
				
				// In case we can't advance any more levels on any wrestlers, find a better wrestler
				// by promoting one of our initial wrestlers.
				if (allMaxLevel)
				{
					// Runs only when no wrestler could level. The first wrestler in team order
					// below its maxTier is replaced by a new card of its first promotion option,
					// and later passes level that card up.
					bool cannotPromote = true;
					for (int i = 0; i < tagTeam.wrestlers.Length; ++i)
					{
						WrestlerCard wrestler = tagTeam.wrestlers[i];
						if (wrestler.def.tier < wrestler.def.maxTier)
						{
							WrestlerDef nextDef = MetaGame.meta.GetPromotionOptions(wrestler.def)[0];
							tagTeam.wrestlers[i] = new WrestlerCard(null, nextDef);
							wrestler = tagTeam.wrestlers[i];
							Debug.Logf("/({0}): Tiered w={1}, power={2}, xp={3}, w.level={4}, w.tier={5}", this, wrestler, wrestler.power, wrestler.xp, wrestler.level, wrestler.def.tier);
							cannotPromote = false;
							break;
						}
					}
					
					if (cannotPromote)
					{
						Debug.LogErrorf("/({0}): Cannot advance / promote any wrestlers", this);
						// Leaves the loop with the team still below squadPower rather than looping
						// forever.
						break;
					}
				}

				Debug.Logf("/({0}): New power tagTeam.combinedPower={1}, squadPower={2}", this, tagTeam.combinedPower, squadPower);
			}
			
			Debug.Logf("/({0}): Found team tagTeam={1}, tagTeam.combinedPower={2}, requested squadPower={3}", this, tagTeam, tagTeam.combinedPower, squadPower);
			
			return tagTeam;
		}
	}
	
	public int startBoutIdx;
	public int initialPowerIncrease = 15;
	public int numBoutsPerTrial = 10;
	public int startPowerUnderRestriction = 20;
	public int endBoutIdx = -1;
	public float minSuccessRate = 0.2f;
	public float maxSuccessRate = 0.8f;
	
	public override SimulationScenarioBase.ScenarioContext MakeContext(SimulationSettings settings)
	{
		var ret = new FindWinnableBoutPowerScenarioContext(this, settings);
		return ret;
	}
	
}
