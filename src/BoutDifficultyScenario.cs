/*
 * Runs a simulation over a fixed list of bouts, each played with a preset team of wrestler ids and
 * levels. LoadFromSimulationResults fills that list from CSV text or a CSV file, and the list can
 * either replace boutDetails or be added to it. MakeContext hands the scenario to a context that
 * plays numBoutsPerTrial bouts per trial and counts wins. After every trial the context moves to
 * the next entry of boutDetails, and the run ends when the list is used up. Each bout and each
 * trial start resets the team to the current entry's wrestlers before the callback runs.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using Brameren;

[Serializable]
public class BoutDifficultyScenario : SimulationScenarioBase
{
	/// <summary>
	/// One bout to simulate with its team; matchId and boutId are the values read from the CSV, and
	/// name is built from them as "match/bout", e.g. "3/2".
	/// </summary>
	[Serializable]
	public class BoutDetails
	{
		public string name;
		public int matchId;
		public int boutId;
		public string[] wrestlerIds;
		public int[] wrestlerLevels;
		public Results lastRunResults;
		
		public override string ToString()
		{
			return string.Format("[BoutDetails: matchId={0}, boutId={1}]", matchId, boutId);
		}
	};
	
	public class BoutDifficultyScenarioContext : ScenarioContext
	{
		public BoutDef bout;

		float lastSuccessRate;

		int trialBoutNumber;
		int wins;
		/// <summary>
		/// Index into scenario.boutDetails of the entry being played; DecideLastTrial advances it
		/// by one after each trial.
		/// </summary>
		int boutIdx;
		BoutDetails boutDetails;
		
		BoutDifficultyScenario scenario;
		
		public BoutDifficultyScenarioContext(BoutDifficultyScenario scenario, SimulationSettings settings)
		{
			this.scenario = scenario;
			boutIdx = 0;
			// Starts at the first entry, so scenario.boutDetails must hold at least one entry when
			// the context is made.
			SetupNewBout();
		}

		void SetupNewBout()
		{
			boutDetails = scenario.boutDetails[boutIdx];
			// Both ids are reduced by one before the lookup: an entry with matchId 3 and boutId 2
			// calls BoutDef.Find(2, 1).
			bout = BoutDef.Find(boutDetails.matchId - 1, boutDetails.boutId - 1);
		}

		public override void NextBout(Action<BoutDef> onComplete)
		{
			trialBoutNumber++;
			// The bout does not change here; only DecideLastTrial moves to the next entry, so
			// every bout of a trial replays the same one with a freshly reset team.
			SimulationMenu.ResetTeam(boutDetails.wrestlerIds, boutDetails.wrestlerLevels, delegate()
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
				// StartTrial sets the counter to zero and each NextBout adds one, so with the
				// default numBoutsPerTrial of 10 this turns true after the ninth NextBout call.
				return trialBoutNumber >= scenario.numBoutsPerTrial - 1;
			}
		}
		
		public override bool DecideLastTrial(out bool isLast)
		{
			float winRate = (float)wins / (float)scenario.numBoutsPerTrial;
			
			// Moves on after every trial, whatever the win rate was.
			boutIdx++;

			// isLast turns true once the index passes the final entry; SetupNewBout is then
			// skipped, so bout and boutDetails still hold the last entry.
			isLast = boutIdx >= scenario.boutDetails.Length;

			if (!isLast)
			{
				SetupNewBout();
			}

			Debug.Logf("/DecideLastTrial({0}): winRate={1}, wins={2}, isLast={3}, boutIdx={4}", this, winRate, wins, isLast, boutIdx);
			
			// Returns true on every call.
			return true;
		}
		
		public override void StartTrial(Action onComplete)
		{
			// The counters restart here, so the win count and IsTrialFinished cover only this
			// trial.
			trialBoutNumber = 0;
			wins = 0;
			SimulationMenu.ResetTeam(boutDetails.wrestlerIds, boutDetails.wrestlerLevels, delegate()
			{
				onComplete();
			});
		}
		
		public override void ReportRoundResult(Simulation.RoundResults result)
		{
			// Counts a win only when the reported round is the final round of its bout and win is
			// positive; results from earlier rounds are ignored.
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
		
		TagTeamCard BuildTeam()
		{
			TagTeamCard team = new TagTeamCard();
			
			// Loops over wrestlerLevels and sets each card's xp to the amount the level curve
			// gives for the listed level, so wrestlerIds must be at least as long as
			// wrestlerLevels.
			for (int i = 0; i < boutDetails.wrestlerLevels.Length; ++i)
			{
				var wrestlerCard = new WrestlerCard(null, WrestlerDef.FindById(boutDetails.wrestlerIds[i]));
				wrestlerCard.xp = wrestlerCard.levelsCurve.GetXPForLevel(boutDetails.wrestlerLevels[i]);
				team.AddWrestler(wrestlerCard);
			}
			
			return team;
		}

	}

	public BoutDetails[] boutDetails;

	[Multiline]
	public string startingPowersInput;

	[ButtonAttribute("ReadStartingPowers", null, null)]
	public bool debugReadStartingPowers;

	[Button("AppendStartingPowers", null, null)]
	public bool debugAppendStartingPowers;

	/// <summary>
	/// Bouts played per trial; also the divisor for the logged win rate.
	/// </summary>
	public int numBoutsPerTrial = 10;

	public void ReadStartingPowers()
	{
		// Replaces the whole list with the parsed rows.
		var results = LoadFromSimulationResults();
		boutDetails = results.ToArray();
	}

	public void AppendStartingPowers()
	{
		// new List needs boutDetails to be non-null. Duplicates are removed only among the newly
		// read rows, so an entry for a match and bout that is already present stays alongside the
		// new one.
		var bd = new List<BoutDetails>(boutDetails);
		var bd2 = LoadFromSimulationResults();

		bd.AddRange(bd2);

		boutDetails = bd.ToArray();
	}

	public List<BoutDetails> LoadFromSimulationResults()
	{
		var ret = new List<BoutDetails>();

		// Might be a filename or the actual file contents.
		var contents = startingPowersInput;
		// If the text names an existing file, that file's contents are parsed; otherwise the text
		// itself is parsed as CSV.
		if (File.Exists(startingPowersInput))
		{
			contents = File.ReadAllText(startingPowersInput);
		}

		var reader = CSVReader.LoadFromString(contents);
		
		while (reader.NextLine())
		{
			var w1DefId = reader.Get("w1DefId", string.Empty);
			var w2DefId = reader.Get("w2DefId", string.Empty);
			var w3DefId = reader.Get("w3DefId", string.Empty);
			
			// Every level, match and bout column goes through int.Parse, so a missing column (read
			// as an empty string) or a non-numeric value throws and stops the load.
			var w1level = int.Parse(reader.Get("w1level", string.Empty));
			var w2level = int.Parse(reader.Get("w2level", string.Empty));
			var w3level = int.Parse(reader.Get("w3level", string.Empty));
			
			var match = int.Parse(reader.Get("match", string.Empty));
			var bout = int.Parse(reader.Get("bout", string.Empty));

			// A later row for the same match and bout replaces an earlier one, and the replacement
			// moves to the end of the list.
			ret.RemoveAll(details => details.matchId == match && details.boutId == bout);

			var boutDetail = new BoutDetails();

			boutDetail.boutId = bout;
			boutDetail.matchId = match;
			boutDetail.wrestlerIds = new string[] { w1DefId, w2DefId, w3DefId };
			boutDetail.wrestlerLevels = new int[] { w1level, w2level, w3level };
			boutDetail.name = string.Format("{0}/{1}", match, bout);

			ret.Add(boutDetail);
		}

		return ret;
	}

	public override SimulationScenarioBase.ScenarioContext MakeContext(SimulationSettings settings)
	{
		var ret = new BoutDifficultyScenarioContext(this, settings);
		return ret;
	}

	[Serializable]
	public class Results
	{
		public float successRate;
		public float numKnockouts;
		public float avgHealthAtEnd;
	}
}
