/*
 * Animates a wrestler's stat panel from one card's values to another's when the object is enabled;
 * SetWrestler has to store both cards before enabling, because OnEnable reads them straight away.
 */
using UnityEngine;
using UnityEngine.Serialization;
using static MetaGame;

public class DuplicatedWrestler : MonoBehaviour 
{
	public AnimatedCounter	power;
	public AnimatedCounter	health;
	public AnimatedCounter	attack;
	
	[FormerlySerializedAs("speed")]
	public AnimatedCounter	range;
	public AnimatedCounter	maxLevel;
	
	public delegate void Callback();
	private Callback animationDone;

	private WrestlerCard oldWrestler;
	private WrestlerCard newWrestler;

	public void SetWrestler(WrestlerCard _oldWrestler, WrestlerCard _newWrestler, Callback done = null)
	{
		this.animationDone 	= done;
		this.oldWrestler 	= _oldWrestler;
		this.newWrestler 	= _newWrestler;
	}

	void OnEnable()
	{
		// Only the power counter gets a completion callback, so the caller's done callback fires
		// once, when power finishes; the other four counters run without being tracked.
		power.StartCounter (oldWrestler.power, newWrestler.power, delegate {

			if(animationDone != null) { animationDone(); }
			
		}, null, UIAudio.instance.eorGrowingNumber);
		
		health.StartCounter	 (oldWrestler.hp, 		newWrestler.hp		, null, null, null);
		attack.StartCounter	 (oldWrestler.attack, 	newWrestler.attack	, null, null, null);
		range.StartCounter	 (oldWrestler.range,	newWrestler.range	, null, null, null);
		maxLevel.StartCounter(oldWrestler.maxLevel, newWrestler.maxLevel, null, null, null);
	}
}
