/*
 * Plays bouts in order from a start bout to an end bout given in the settings, passing the
 * settings' match and bout ids to BoutDef.Find unchanged. Each trial restarts at the start bout.
 * NextBout steps to the following bout, or to the first bout of the next match when the current
 * match has no next bout.
 */
using UnityEngine;
using System;
using System.Linq;

[Serializable]
public class LinearScenario : SimulationScenarioBase
{
	public class LinearScenarioContext : ScenarioContext
	{
		public BoutDef startBout;
		public BoutDef endBout;
		
		BoutDef curBout;
		
		public LinearScenarioContext(SimulationSettings settings)
		{
			startBout = BoutDef.Find(settings.startMatchId, settings.startBoutId);
			endBout = BoutDef.Find(settings.endMatchId, settings.endBoutId);
			curBout = startBout;
		}
		
		public override void NextBout(Action<BoutDef> onComplete)
		{
			curBout = curBout.next ?? curBout.match.next.bouts.First();
			onComplete(curBout);
		}
		
		public override BoutDef CurrentBout()
		{
			return curBout;
		}
		
		public override bool IsTrialFinished
		{
			get
			{
				// Compares the bout definitions, so the trial ends once NextBout reaches endBout.
				return (curBout == endBout);
			}
		}

		public override void StartTrial(Action onComplete)
		{
			curBout = startBout;
			onComplete();
		}
	}
	
	public override SimulationScenarioBase.ScenarioContext MakeContext(SimulationSettings settings)
	{
		var ret = new LinearScenarioContext(settings);
		return ret;
	}
	
}
