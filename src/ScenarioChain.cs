/*
 * Starts a scenario along with any chained scenario prefabs instantiated beneath it. It raises
 * readyForMatchStart once its stinger has completed and every chained scenario has raised its own
 * readyForMatchStart. Only one RingImageSwap across the chain stays enabled.
 */
using UnityEngine;

public class ScenarioChain : MonoBehaviour
{
	public GameObject[] additionalScenarios;

	public System.Action readyForMatchStart;

	public GameObject stinger;

	public AudioSequence winAudioSequence;
	public AudioSequence startAudioSequence;

	int chainedReadyCount;

	void Start()
	{
		if (startAudioSequence)
		{
			startAudioSequence.Play();
		}

		RingImageSwap ring = GetComponent<RingImageSwap>();

		// The kept RingImageSwap is this object's own, or else the first chained one that has one.
		// Every later one is disabled.
		for (int scenarioIndex = 0; scenarioIndex < additionalScenarios.Length; scenarioIndex++)
		{
			GameObject prefab = additionalScenarios[scenarioIndex];
			ScenarioChain chainedScenario = GameObjectUtils.InstantiateGetComponent<ScenarioChain>(prefab, transform);

			RingImageSwap ring2 = chainedScenario.GetComponent<RingImageSwap>();

			if (ring == null)
			{
				ring = ring2;
			}
			else
			{
				ring2.enabled = false;	// able to be disabled because changes are removed on stop play
			}

			// Each chained scenario disables itself after firing, so each one adds exactly one to
			// the count.
			chainedScenario.readyForMatchStart += () =>
			{
				chainedReadyCount++;
			};
		}

		if (winAudioSequence != null && Match.instance)
		{
			Match.instance.boutEndWin = winAudioSequence;
		}
	}

	bool stingerComplete;

	void Update()
	{
		// With no additional scenarios, only StingerComplete is needed. The event fires once, and
		// then the component disables itself.
		if (stingerComplete && chainedReadyCount == additionalScenarios.Length)
		{
			if (readyForMatchStart != null)
			{
				readyForMatchStart();
			}

			enabled = false;
		}
	}

	/// <summary>
	/// Must be called from outside; Update never raises readyForMatchStart until it has been.
	/// </summary>
	public void StingerComplete()
	{
		stingerComplete = true;

		if (stinger)
		{
			stinger.SetActive(false);
		}
	}
}
