/*
 * Plays the reveal of the wrestler held in the static wrestler field, which must be set before
 * this object is enabled. OnEnable starts a coroutine that waits for MetaGame to be ready. Reveal
 * then sets the tier backgrounds and hand effects, fills the info and full-body views and plays
 * the tier's sound. Update runs two countdowns: one shows the tap-to-continue prompt, and the
 * other opens the duplicate panel when the player already owns a duplicated copy.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class WrestlerReveal : MonoBehaviour 
{
	[Header("reveal")]
	public GameObject[] backgrounds;
    public GameObject tapToContinue;

	public GachaStingerWrestlerInfo wrestlerInfo;
	public RectTransform revealPanel;
	public float tapDelay = 3f;
	public float duplicatedPanelAnimationDelay = 1f;
	public FullBodyWrestler fullBodyWrestler;
	public GameObject[] handsFront;
	public GameObject[] handsBack;

    [Header("duplicates")]
    public DuplicatedWrestler duplicatedWrestlerPanel;

	/// <summary>
	/// A value of -1 marks a countdown as inactive, since Update only counts down values above
	/// zero.
	/// </summary>
	float currentTapDelay = -1f;
	float currentDupeAnimationDelay = -1f;
	
	public static WrestlerCard wrestler;
	bool debugMode = false;
	
	void Start ()
	{
		MetaGame.Create();
	}	
	
	void CreateDebugWrestlers()
	{
		WrestlerDef def = WrestlerDef.FindById("109");
		wrestler = new WrestlerCard(null, def);
	}

	void OnEnable()
    {
		currentTapDelay = tapDelay;
        tapToContinue.SetActive(false);
		StartCoroutine(Initialize());
	}

	void OnDisable()
	{
		if((UIAudio.instance != null) && UIAudio.instance.gachaSilence)
		{
			UIAudio.instance.gachaSilence.Play();
		}
	}

	IEnumerator Initialize()
	{
		// Yields one frame before polling MetaGame.ready, then keeps waiting for as long as it
		// stays false.
		yield return null;
		while(!MetaGame.ready)
		{
			yield return null;
		}

		if(debugMode)
		{
			CreateDebugWrestlers();
		}
		
		revealPanel.gameObject.SetActive(true);
		duplicatedWrestlerPanel.gameObject.SetActive(false);
		this.Reveal(wrestler);
	}

	void Reveal(WrestlerCard selectedWrestler)
    {
		revealPanel.gameObject.SetActive(true);
		SetTierEffects(selectedWrestler.def.tier);

		wrestlerInfo.SetWrestler(selectedWrestler);
		fullBodyWrestler.SetWrestler(selectedWrestler);
		
		
		// The debug branch compares against a made-up previous copy with one dupe and 70 xp.
		if(debugMode)
		{
			currentDupeAnimationDelay = duplicatedPanelAnimationDelay;
			WrestlerCard prevCopy = new WrestlerCard(selectedWrestler);	
			prevCopy.dupes = 1;
			prevCopy.xp = 70;
			duplicatedWrestlerPanel.SetWrestler(selectedWrestler, prevCopy);
		}
		else
		{
			currentDupeAnimationDelay = -1f;
			WrestlerCard tmp = GetDupedWrestler();
			bool duped = tmp != null;
			if(duped)
			{
				currentDupeAnimationDelay = duplicatedPanelAnimationDelay;
				// The panel compares the card rewound to one dupe fewer with the card at its
				// current dupe count. For example, with dupes at 2 it shows the change from 1 to
				// 2.
				WrestlerCard prev = MetaGame.meta.GetRewindedDuplicatedWrestler(tmp, tmp.dupes - 1);
				WrestlerCard cur = MetaGame.meta.GetRewindedDuplicatedWrestler(tmp, tmp.dupes);

				duplicatedWrestlerPanel.SetWrestler(prev, cur);
			}
		}

		// gachaReveal is indexed by tier - 1, so tier 1 plays element 0, and tiers beyond the end
		// of the array play nothing.
		if((UIAudio.instance != null) && (selectedWrestler.def.tier-1 < UIAudio.instance.gachaReveal.Length))
		{
			UIAudio.instance.gachaReveal[selectedWrestler.def.tier-1].Play();
		}
	}

	WrestlerCard GetDupedWrestler()
	{
		WrestlerDef def = wrestler.def;

        List<WrestlerCard> wrestlers = new List<WrestlerCard>(MetaGame.player.wrestlers);

        for (int i = 0; i < wrestlers.Count; ++i)
			{
            WrestlerCard card = wrestlers[i];
            // Matches on definition id and returns the first owned card that has more than zero
            // dupes, iterating over a copy of the player's list.
            if (card.def.id == def.id)
				{
                if (card.dupes > 0)
					{
						return card;
					}
				}
			}

		return null;
	}

	void Update()
	{
		if(currentTapDelay > 0f)
		{
            currentTapDelay -= Time.deltaTime;
            if(currentTapDelay < 0f)
			{
			    tapToContinue.SetActive(true); 
			}
		}

		// The duplicate countdown only advances while the reveal panel is active, and pauses
		// otherwise.
		if(currentDupeAnimationDelay > 0f && revealPanel.gameObject.activeSelf)
		{
			currentDupeAnimationDelay -= Time.deltaTime;
			if(currentDupeAnimationDelay < 0f)
			{
				ShowDuplicatedPanel();
			}
		}
	}

	void ShowDuplicatedPanel()
	{
		duplicatedWrestlerPanel.gameObject.SetActive(true);
	}

	void SetTierEffects(int tier)
	{
		for(int i = 0; i < backgrounds.Length; ++i)
		{
			// Only the background at index tier - 1 is shown. For example, tier 2 turns on
			// backgrounds[1] and the front hands but not the back hands, which need tier 3 or
			// above.
			backgrounds[i].SetActive(tier == i+1);
		}
		
		// turn off all jazz hands effects
		for(int i = 0; i < handsFront.Length; ++i)
		{
			handsFront[i].SetActive(false);
		}
		
		for(int i = 0 ;i < handsBack.Length; ++i)
		{
			handsBack[i].SetActive(false);
		}
		
		// turn on appropriate jazz hands effects for tier
		if(tier >= 1)
		{
			for(int i = 0; i < handsFront.Length; ++i)
			{
				handsFront[i].SetActive(true);
			}	
		}
		
		if(tier >= 3)
		{
			for(int i = 0; i < handsBack.Length; ++i)
			{
				handsBack[i].SetActive(true);
			}
		}
	}

	public void OnCloseReveal()
	{
		MetaGame.screens.LoadPreviousTab ();
	}
}
