using UnityEngine;
using System;
using System.Collections.Generic;

public class MetaTutorial : MonoBehaviour
{
	// Gates that must be cleared for the tutorial to count as complete.
	public static TutorialGate[] GatesForTutorialCompletion =
	{
		TutorialGate.Bout3Played
	};

	// Converts an AbilityType into a gate enum name.
	public static TutorialGate GateForAbility(AbilityType type)
	{
		// Enum.Parse throws ArgumentException unless the AbilityType name also exists in
		// TutorialGate.
		return (TutorialGate)
			Enum.Parse(typeof(TutorialGate), type.ToString());
	}

	public bool skipTutorial
	{
		get
		{
			return IsGateCleared(TutorialGate.Skip);
		}
	}

	// Returns true if a given gate has been cleared already.
	public bool IsGateCleared(TutorialGate gate)
	{
		// If skip tutorial is cleared, then shortcut out and say that any/all
		// other gates are cleared.
		if ((gate != TutorialGate.Skip &&
			gate != TutorialGate.PartingWords &&
			gate != TutorialGate.AlwaysTrigger &&
			IsGateCleared(TutorialGate.Skip)) ||
			SingletonComponent<Simulation>.Exists)
		{
			// Clearing Skip makes every other gate count as cleared, except Skip, PartingWords and
			// AlwaysTrigger. While a Simulation exists, every gate counts as cleared.
			return true;
		}

		Dictionary<string, int> gates = MetaGame.player.clearedTutorialGates;
		string gateName = gate.ToString();
		// A missing dictionary, a missing key or a stored 0 all mean the gate is not cleared.
		return gates != null && gates.ContainsKey(gateName) && gates[gateName] != 0;
	}

	// Returns true if all gates in GatesForTutorialCompletion have been cleared.
	public bool AreAllGatesCleared()
	{
		if (skipTutorial)
		{
			return true;
		}

		foreach (TutorialGate gate in GatesForTutorialCompletion)
		{
			if (!IsGateCleared(gate))
			{
				return false;
			}
		}

		return true;
	}

	public void RegisterHelper(TutorialHelper helper)
	{
		// Each helper is kept only once, so it is scanned once per event.
		if (!helpers.Contains(helper))
		{
			helpers.Add(helper);
		}
	}

	public void UnregisterHelper(TutorialHelper helper)
	{
		helpers.Remove(helper);
	}

	public void ClearGate(TutorialGate gate, Action<bool> onComplete = null)
	{
		// AlwaysTrigger is never stored and is reported done at once, so it can fire again and
		// again.
		if (gate == TutorialGate.AlwaysTrigger)
		{
			if (onComplete != null)
				onComplete(true);

			return;
		}

		MetaGame.meta.ClearTutorialGate(gate.ToString(), true,
			delegate (bool ok)
			{
				if (!ok)
				{
					Debug.LogErrorf("Failed to clear tutorial gate {0}", gate);

					if (onComplete != null)
						onComplete(false);
				}
				else
				{
					Debug.Logf(this, "({0}): ClearGate cleared gate={1}", this, gate);

					float startTime = Time.time;
					startTimes.TryGetValue(gate, out startTime);
					// Removed so that a later encounter starts a fresh timing.
					startTimes.Remove(gate);

					MetaAnalytics.OnTutorialGateCleared(gate, Time.time - startTime);

					if (onComplete != null)
						onComplete(true);
				}
			});
	}

	// Reports the event to MetaAnalytics, but only the first time through.
	public void EncounterGate(TutorialGate gate)
	{
		if (gate == TutorialGate.AlwaysTrigger)
		{
			return;
		}

		// Only the first encounter records a start time and sends analytics.
		if (!startTimes.ContainsKey(gate))
		{
			startTimes[gate] = Time.time;

			MetaAnalytics.OnTutorialGateEncountered(gate);
		}
	}

	// Callers should use TutorialEvent to inform the meta tutorial system
	// that something important has happened. Registered helpers are searched
	// for any with a matching tutorialEvent.
	public void OnTutorialEvent(TutorialEvent eventId)
	{
		bool anyFired = false;

		// Scan all helpers for matching events.
		for (int i = 0; i < helpers.Count; i++)
		{
			var helper = helpers[i];

			// Fire this tutorial if it corresponds to this event and hasn't been
			// cleared yet and is allowed to fire.
			if (!IsGateCleared(helper.gate) && helper.MayFire() && helper.tutorialEvent == eventId)
			{
				// If the tutorial has conditions, check them here.
				bool conditionsMet = true;
				if (helper.conditions != null)
				{
					for (int ci = 0; ci < helper.conditions.Length; ci++)
					{
						if (!helper.conditions[ci].IsMet)
						{
							conditionsMet = false;
							break;
						}
					}
				}

				// If only one tutorial can fire per event, then clear this out.
				if (helper.disallowFireWithOthers && anyFired)
				{
					// A helper that must fire alone is blocked if any earlier helper fired for
					// this event.
					conditionsMet = false;
				}

				if (conditionsMet)
				{
					EncounterGate(helper.gate);

					anyFired = true;
					bool shown = TutorialScreen.Show(helper);

					// Stops the scan once a solo helper is actually shown, so later helpers do not
					// fire.
					if (shown && helper.disallowFireWithOthers)
					{
						break;
					}
				}
			}
		}
	}

	private List<TutorialHelper> helpers = new List<TutorialHelper>();
	private Dictionary<TutorialGate, float> startTimes = new Dictionary<TutorialGate, float>();
}
