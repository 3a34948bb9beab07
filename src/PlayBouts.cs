/*
 * Plays a listed sequence of bouts, repeating each one numRepititions times with the team given
 * for it. A spec with no wrestlers or no levels reuses the ones from the latest spec that had
 * them. StartBout resets the team before every bout. The index runs from startIdx up to, but not
 * including, StopIdx.
 */
using UnityEngine;
using System;

[Serializable]
public class PlayBouts : SimulationScenarioBase
{
	[Serializable]
	public class BoutSpec
	{
		public int match;
		public int bout;
		public string[] wrestlers;
		public int[] wrestlerLevels;
	};

	public class PlayBoutsScenarioContext : ScenarioContext
	{
		BoutDef bout;

		int boutIdx;
		/// <summary>
		/// Counts plays of the current spec; NextBout wraps it to zero and advances boutIdx when it
		/// reaches numRepititions.
		/// </summary>
		int repitionNumber;

		PlayBouts scenario;

		string[] lastWrestlers;
		int[] lastWrestlerLevels;
		
		public PlayBoutsScenarioContext(PlayBouts scenario, SimulationSettings settings)
		{
			this.scenario = scenario;
			boutIdx = scenario.startIdx;
			SetupNewBout(delegate()
			             {
			});
		}

		void SetupNewBout(Action onComplete)
		{
			// Spec numbers are reduced by one before the lookup, e.g. match 2, bout 5 looks up
			// Find(1, 4).
			bout = BoutDef.Find(scenario.bouts[boutIdx].match - 1, scenario.bouts[boutIdx].bout- 1);
			FixTeam(onComplete);
		}

		void FixTeam(Action onComplete)
		{
			// Only a non-empty array replaces the previous spec's wrestlers, so a spec with an
			// empty or null array inherits them.
			if (scenario.bouts[boutIdx].wrestlers != null && scenario.bouts[boutIdx].wrestlers.Length > 0)
			{
				lastWrestlers = scenario.bouts[boutIdx].wrestlers.Map(w => w);
			}

			if (lastWrestlers == null)
			{
				Debug.LogErrorf("({0}): No wrestlers!", this);
			}

			if (scenario.bouts[boutIdx].wrestlerLevels != null && scenario.bouts[boutIdx].wrestlerLevels.Length > 0)
			{
				lastWrestlerLevels = scenario.bouts[boutIdx].wrestlerLevels.Map(w => w);
			}

			if (lastWrestlerLevels == null)
			{
				// If no levels were ever given, three zero levels are used.
				lastWrestlerLevels = new int[3];
			}

			SimulationMenu.ResetTeam(lastWrestlers, lastWrestlerLevels, delegate()
			{
				onComplete();
			});

			Debug.Logf("({0}): scenario.bouts[boutIdx].match={1}, scenario.bouts[boutIdx].bout={2}, boutIdx={3}, bout={4}", this, scenario.bouts[boutIdx].match, scenario.bouts[boutIdx].bout, boutIdx, bout);
		}
		
		public override void NextBout(Action<BoutDef> onComplete)
		{
			repitionNumber++;
			
			// Example with numRepititions 10: on the tenth call the counter goes back to 0 and the
			// next spec is loaded.
			if (repitionNumber == scenario.numRepititions)
			{
				repitionNumber = 0;
				boutIdx++;
			}

			SetupNewBout(delegate() { onComplete(bout); });

			Debug.Logf("({0}): boutIdx={1}, repitionNumber={2}, bout={3}", this, boutIdx, repitionNumber, bout);
		}
		
		public override BoutDef CurrentBout()
		{
			return bout;
		}

		public override bool IsTrialFinished
		{
			get
			{
				// Finished once the index is past the stop index, or when it is on the last spec
				// and the counter has reached numRepititions - 1.
				bool ret = (boutIdx >= scenario.StopIdx) || (boutIdx == scenario.StopIdx - 1 && repitionNumber >= scenario.numRepititions - 1);
				Debug.Logf("/IsTrialFinished({0}): boutIdx={1}, repitionNumber={2}, ret={3}", this, boutIdx, repitionNumber, ret);
				return ret;
			}
		}

		public override void StartBout(Action onComplete)
		{
			// Resets the team to the current spec's wrestlers and levels before each bout.
			FixTeam(onComplete);
		}
		
		public override void StartTrial(Action onComplete)
		{
			onComplete();
		}
		
		public override bool DoContinue(Match match)
		{
			return false;
		}
		
		public override bool DoRespectRestrictions()
		{
			return false;
		}
		
		public override bool DoGachaIfPossible()
		{
			return false;
		}
		
		public override bool EnsureBestTeam()
		{
			return false;
		}
	}

	public PlayBouts.BoutSpec[] bouts;
	public int startIdx;
	public int numRepititions = 10;
	public int endIdx = -1;

	private int StopIdx
	{
		get
		{
			// A negative endIdx means run to the end of bouts; otherwise endIdx is an exclusive
			// bound.
			return endIdx < 0 ? bouts.Length : endIdx;
		}
	}
	
	public override SimulationScenarioBase.ScenarioContext MakeContext(SimulationSettings settings)
	{
		var ret = new PlayBoutsScenarioContext(this, settings);
		return ret;
	}
	
}
