/*
 * Drives the wrestler inspection screen: a card whose front shows header, stats, XP and abilities,
 * and whose back shows personal info and a full ability list. On enable it takes either one card
 * from the static wrestlerCard or a list from the round's captured wrestlers, gacha results, a
 * preset list or the player's roster, and builds a horizontally scrolling strip of InspectInfo
 * items when there is more than one. Update then finds the item under testPoint, refreshes every
 * label through UpdateInfo and eases the scroll to centre that item after a drag. Static flags set
 * by other screens before showing choose which buttons appear, and OnDisable clears the one-shot
 * ones. The promote, belt and sell buttons call into MetaGame.meta, each acting on
 * currentWrestler.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using System;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;

public class InfoCard : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
	/// <summary>
	/// Single card to show; when set before the screen enables, the scroll strip is hidden and only
	/// this card is displayed. OnDisable clears it, so callers set it each time, as
	/// InfoCardScaleDebugger.SelectWrestler does.
	/// </summary>
	static public WrestlerCard wrestlerCard;
	/// <summary>
	/// When true, hides the tier stars and the sell, belt, dupes and train buttons.
	/// </summary>
	static public bool stingerMode = false;
    /// <summary>
    /// When true, hides the sell, belt, dupes and train buttons but keeps the stars.
    /// </summary>
    static public bool presentationMode = false;
    /// <summary>
    /// Shows the visualise panel on enable and makes UpdateInfo create and refresh a puck preview.
    /// </summary>
    static public bool visualiseMode = false;

	[Header("front")]
	public GameObject front;
	
	[Header("header")]
	public Text wrestlerName;
	public Text alignment;
	public Image alignmentIcon;
	public Sprite[] alignmentIcons;
	public Text role;
	public Image roleIcon;
	public Sprite[] roleIcons;
	public Text tier;
	public Image[] stars;
	public GameObject starsContainer;
	public Sprite fullStar;
	public Sprite emptyStar;
	
	[Header("card image")]
	public Image cardImage;
	public FullBodyWrestler fullBodyWrestler;
	public Sprite[] brawlerBacks;
	public Sprite[] submissionBacks;
	public Sprite[] powerhouseBacks;
	
	[Header("Sell")]
	public Button sellButton;
	public Text sellprize;
	public AudioSequence sellSound;
	public PopupDialog popup;
	public PopupDialog errPopup;
	
	[Header("Belt")]
	public Button beltButton;
	public Text beltName;
	public Text dupesText;
	
	[Header("optional scroller")]
	public UnityEngine.UI.ScrollRect scroll;
	public RectTransform scrollRectTransform;
	public GameObject scrollBar;
	public UnityEngine.UI.LayoutGroup list;
	public RectTransform testPoint;
	public InspectInfo inspectInfoTemplate;
	public PickWrestlerFilter pickWrestlerFilter;
	
	/// <summary>
	/// Wrestler the buttons act on; taken from the inspected wrestler, the single card, or the
	/// strip item under testPoint.
	/// </summary>
	private WrestlerCard currentWrestler;
	private List<WrestlerCard> wrestlerList;
	/// <summary>
	/// Index of the strip item currently under testPoint, used as the snap target when recentering.
	/// </summary>
	private int selectedIndex;
	/// <summary>
	/// True only after the pointer is released; a new press clears it and stops any snap in
	/// progress.
	/// </summary>
	private bool canRecenter;
	/// <summary>
	/// Set once the scroll has slowed enough to start easing to the selected item.
	/// </summary>
	private bool recentering;
	
	public AbilityContainer[] abilityContainers;
	
	[Header("XP Panel")]
	public Text xp;
	public AnimatedBar xpBar;
	public Text level;
	
	[Header("NumbersPnl")]
	public Text hp;
	public Text atk;
	[FormerlySerializedAs("spd")] public Text range;
	public Text cha;
	public Text pwr;
	public Text fans;
	public Button trainPromoteButton;
	public Text trainPromoetButtonText;
	
	public Color iconColor = new Color(11.0f, 196.0f, 255.0f, 255.0f);
	public Color disabledColor = new Color(138.0f, 138.0f, 138.0f, 255.0f);
	public Color XPColor = new Color(53.0f, 220.0f, 96.0f, 255.0f);
	public Color LVColor = new Color(191.0f, 114.0f, 250.0f, 255.0f);

	[Header("Back")]
	public GameObject back;
	
	public ScreenHelper screenHelper;
	
	[Header("Abilities")]
	public AbilityContainer abilityContainerTemplate;
	public Transform backList;
	public Transform backgroundContainer;
	
	[Header("Personal info")]
	public Text backName;
	public Text age;
	public Text home;
	public Text weight;
	public Text height;
	public Text details;
	public Image flag;

	[Header("Visualiser")]
	public RectTransform visualisePanel;
	public RectTransform visualisePuckContainer;
	public Puck visualisePuckTemplate;
	public WrestlerContainer visualiseContainer;
	Puck visualisePuck;

	public delegate void Callback();
	/// <summary>
	/// Invoked by OnBack to leave the card; when null, OnBack only plays the button sound.
	/// </summary>
	static public Callback callback = null;
	/// <summary>
	/// When true, the card steps through wrestlerList one entry per tap instead of showing a scroll
	/// strip; cleared in OnDisable.
	/// </summary>
	static public bool tapFornext = false;
	
	/// <summary>
	/// Position in wrestlerList for tap-through mode; starting at -1 makes the first
	/// GetNextWrestler return entry 0.
	/// </summary>
	int currentIndex = -1;
	
	/// <summary>
	/// Set once OnEnable has built the view and cleared in OnDisable.
	/// </summary>
	bool updated;
	bool isTap;
	/// <summary>
	/// Makes Update skip one frame after the strip is built, before it reads item positions.
	/// </summary>
	bool bullshit = true;
	
	/// <summary>
	/// Creates MetaGame and then waits a frame at a time until a player exists.
	/// </summary>
	IEnumerator Start()
	{
		screenHelper.onBackButton = OnBackButton;
		MetaGame.Create();
        while(MetaGame.player==null)
            yield return null;
	}
	
	void OnDestroy()
	{
	}
	
	/// <summary>
	/// From the front side the back button closes the card; from the info side it flips back to the
	/// front.
	/// </summary>
	void OnBackButton()
	{	
		if(front.activeSelf)
			OnBack();
		else
			OnDoneInfo();
	}
	
	public void OnBack()
	{
		if(callback!=null)
			callback();
		UIAudio.instance.buttonPress.Play();
	}
	
	public void OnInfo()
	{
		front.SetActive(false);
		back.SetActive(true);	
		UIAudio.instance.buttonPress.Play();
	}
	
	public void FlipCard()
	{
		front.SetActive(!front.activeSelf);
		back.SetActive(!back.activeSelf);
	}
	
	public void OnDoneInfo()
	{
		front.SetActive(true);
		back.SetActive(false);
		UIAudio.instance.buttonPress.Play();
	}
	
	public void OnPointerDown(PointerEventData eventData)
	{
		OnPointerDown();
	}
	
	/// <summary>
	/// A press counts as a tap until OnDrag reports movement.
	/// </summary>
	public void OnPointerDown()
	{
		canRecenter = false;
		recentering = false;
		isTap = true;
	}
	
	public void OnPointerUp(PointerEventData eventData)
	{
		OnPointerUp();
	}
	
	/// <summary>
	/// Release allows snapping again; a tap without drag advances to the next wrestler in
	/// tap-through mode, or closes the card when the front is shown.
	/// </summary>
	public void OnPointerUp()
	{
		canRecenter = true;	
		if(isTap)
		{
			if(tapFornext)
            {
				OnContinue();
            }
			else if(front.activeSelf)
			{
				OnBack();
			}
		}
	}
	
	/// <summary>
	/// Past the last entry the card closes through OnBack.
	/// </summary>
	void OnContinue()
	{
		WrestlerCard w = GetNextWrestler();
		if(w==null)
		{
			OnBack();
			return;
		}
		SetCardImage(w.def);
		UpdateInfo(w);
	}
	
	public void OnDrag()
	{
		isTap = false;
	}

	void OnEnable()
    {
        if (updated)
            return;
        if(MetaGame.inspectingWrestler != null)
        {
            currentWrestler = MetaGame.inspectingWrestler;
        }
		visualisePanel.gameObject.SetActive(visualiseMode);

		starsContainer.SetActive(!stingerMode);
		// Selling is also hidden once the player is at the minimum wrestler count.
		sellButton.gameObject.SetActive(!stingerMode && !presentationMode && !MetaGame.player.HasReachedMinimumWrestlerAmount());
		beltButton.gameObject.SetActive(!stingerMode && !presentationMode);
		dupesText.gameObject.SetActive(!stingerMode && !presentationMode);		

		popup.Hide();
		
		front.SetActive(true);
		back.SetActive(false);
		
		// Destroy only takes effect at the end of the frame, so DetachChildren empties the list at
		// once and keeps the old items out of childCount and the new layout.
		for(int i=0; i<list.transform.childCount; i++)
		{
			GameObject go = list.transform.GetChild(i).gameObject;
			go.SetActive(false);
			Destroy(go);
		}
		
		list.transform.DetachChildren();
		
		updated = true;
		
		cardImage.gameObject.SetActive(wrestlerCard != null);
		scroll.gameObject.SetActive(wrestlerCard == null);
		scrollBar.SetActive(wrestlerCard == null);
		
		if(wrestlerCard!=null)
		{
			currentWrestler = wrestlerCard;
			UpdateInfo(wrestlerCard);
			SetCardImage(wrestlerCard.def);
		}
		else
		{
			wrestlerList = null;
			
			// Source priority: the round's captured wrestlers, then gacha results, then a preset
			// info-card list, then a copy of the player's roster. Captured wrestlers are taken off
			// the round so they are shown only once.
			if(MetaGame.round != null && MetaGame.round.capturedWrestlers != null && MetaGame.round.capturedWrestlers.Count > 0)
			{
				wrestlerList = MetaGame.round.capturedWrestlers;
				MetaGame.round.capturedWrestlers = null;
			}
			else if(MetaGame.gachaWrestlers != null)
			{
				wrestlerList = MetaGame.gachaWrestlers;
			}
    		else if(MetaGame.infoCardWrestlers != null)
            {
    			wrestlerList = MetaGame.infoCardWrestlers;
            }

            if (wrestlerList==null)
			{
                // Without a player there is nothing to show and the view stays empty.
                if(MetaGame.player==null)
                {
                    return;
                }
                else
                    wrestlerList = new List<WrestlerCard>(MetaGame.player.wrestlers);
			}
			
			// A wrestler another screen asked to inspect fills the labels first; otherwise the
			// first list entry does.
			UpdateInfo(currentWrestler ?? wrestlerList[0]);
			
			// Tap-through mode shows the static card image and starts at entry 0.
			if(tapFornext)
			{
				currentIndex = -1;
				cardImage.gameObject.SetActive(true);
				scrollBar.SetActive(false);
				OnContinue();
				return;
			}
			
			// A strip appears only for two or more wrestlers; a single wrestler uses the static
			// card image.
			scrollBar.SetActive(wrestlerList.Count>1);
			cardImage.gameObject.SetActive(wrestlerList.Count==1);
			scroll.horizontal = wrestlerList.Count > 1;
			
			if(wrestlerList.Count > 1)
			{
				// Items follow the filter's sort order, inverted by the player's inspection filter
				// setting, not wrestlerList order.
				List<WrestlerCard> sortedList = pickWrestlerFilter.GetSortedResult(wrestlerList, MetaGame.player.filterSelection.inspectionFilterInverted);
                foreach (WrestlerCard w in sortedList)
				{
					InspectInfo ii = Instantiate(inspectInfoTemplate) as InspectInfo;
					ii.transform.SetParent(list.transform, false);
					ii.wrestlerCard = w;
					ii.GetComponent<ScrollItem>().SetScrollArea(scrollRectTransform);
					ii.cardImage.sprite = GetBgSprite(w.def);
                    ii.fullBodyWrestler.SetWrestlerDef(ii.wrestlerCard.def);
				}
			}
			else if(wrestlerList.Count == 1)
			{
				SetCardImage(wrestlerList[0].def);
			}
			
			// Update skips its next frame.
			bullshit  = true;
		}
	}
	
	void OnDisable()
	{
		// Clears one-shot settings so the next showing starts from defaults unless the caller sets
		// them again.
		wrestlerCard = null;
		tapFornext = false;
		updated = false;
	}
	
	void SetCardImage(WrestlerDef def)
	{
		cardImage.sprite = GetBgSprite(def);

		fullBodyWrestler.SetWrestlerDef(def);
	}
	
	/// <summary>
	/// Advances before reading, so after a reset to -1 the first call returns entry 0; returns null
	/// past the end or without a list.
	/// </summary>
	WrestlerCard GetNextWrestler()
	{
		currentIndex++;
		if(wrestlerList != null && currentIndex < wrestlerList.Count)
			return wrestlerList[currentIndex];
		return null;
	}
	
	/// <summary>
	/// Picks the role's background array and indexes it by tier minus one, so tier 1 uses element 0
	/// and tier 3 element 2. Roles other than the three listed give null.
	/// </summary>
	public Sprite GetBgSprite(WrestlerDef wdef)
    {
        switch (wdef.role)
		{
			case WrestlerRole.Brawler:
    		return brawlerBacks[wdef.tier - 1];
			case WrestlerRole.Submission:
    		return submissionBacks[wdef.tier - 1];
			case WrestlerRole.Powerhouse:
    		return powerhouseBacks[wdef.tier - 1];
		}
        return null;
    }
    
    /// <summary>
    /// Formats as #RRGGBB with two uppercase hex digits per channel, dropping alpha;
    /// Color32(255,128,0,255) gives #FF8000.
    /// </summary>
    string ColorToHex(Color32 color)
	{
	    string hex = "#" + color.r.ToString("X2") + color.g.ToString("X2") + color.b.ToString("X2");
	    return hex;
	}
	
	/// <summary>
	/// Writes every label on both faces for one card and rebuilds the back ability list; called on
	/// enable, on each tap-through step, and whenever a different strip item reaches testPoint.
	/// </summary>
	void UpdateInfo(WrestlerCard card)
	{
		// Header
		wrestlerName.text = card.def.nameEn.ToUpper();
		alignment.text = card.alignment.ToString().ToUpper();
		alignmentIcon.sprite = alignmentIcons[(int)card.alignment];
		role.text = card.def.role.ToString().ToUpper();
		// Role icons are indexed by the role's integer value minus one, so role value 1 uses the
		// first icon.
		roleIcon.sprite = roleIcons[((int)card.def.role)-1];
		// The cast applies before the subtraction, giving the enum member whose value is tier
		// minus one; tier 3 shows the name of value 2.
		tier.text = ((WrestlerTier)card.def.tier-1).ToString().ToUpper();
		sellprize.text = card.salePrice.ToString();
		
		for(int i=0; i<stars.Length; i++)
		{ 
			// One star per possible tier, filled from the right end: with maxTier 4 and tier 2,
			// stars 0 and 1 are empty (4 and 3 exceed 2) and stars 2 and 3 are full.
			stars[i].gameObject.SetActive(i < card.def.maxTier);
			if(i < card.def.maxTier)
				stars[i].sprite = (card.def.maxTier-i)<=card.def.tier ? fullStar : emptyStar;
		}

		beltName.text = card.belt==null ? "NO BELT EQUIPPED" : card.belt.name;
		if(card.belt==null)
			TextDef.Apply(beltName, "NO BELT EQUIPPED");
		if(card.belt!=null)
			beltName.text = card.belt.name;
		// The dupes label shows only when duplicates exist and neither stinger nor presentation
		// mode is on; its text is the localised prefix followed by the count.
		dupesText.gameObject.SetActive(card.dupes > 0 && !stingerMode && !presentationMode);
		
		if(card.dupes > 0)
		{
			TextDef.Apply(dupesText, "DUPES: ");
			dupesText.text+=card.dupes;
		}

		// Front containers show abilities in order, boss-only ones included; containers beyond the
		// ability count stay hidden.
		for(int i=0; i<abilityContainers.Length; i++)
		{
			abilityContainers[i].gameObject.SetActive(false);
			if(card!=null && i < card.def.abilities.Length)
			{
				abilityContainers[i].SetAbility(card.def.abilities[i], card.def, i);
				abilityContainers[i].gameObject.SetActive(true);
			}
		}
		
		//XP
		xp.text = card.xp.ToString();
		xpBar.SetValue(card.levelFraction);
		// Renders as "LV 5/10", with LV in LVColor and the slash and maximum in disabledColor.
		level.text = string.Format("<color={0}>LV</color> {1}<color={2}>/{3}</color>", ColorToHex(LVColor), card.level, ColorToHex(disabledColor), card.maxLevel);
		
		//Numbers
		hp.text = string.Format("{0}", card.hp);
		atk.text = string.Format("{0}", card.attack);
		range.text = string.Format("{0}", card.range);
		pwr.text = string.Format("{0}", card.power);
		// Shows fans against the tier's threshold, or a yellow MAX TIER once tier has reached
		// maxTier.
		fans.text = string.Format("{0}/{1}", card.fans, card.def.tier >= card.def.maxTier ? "<color=#FFFF00>MAX TIER</color>" : MetaGame.meta.GetFansTresholdForTier(card.def.tier).ToString());

		if(visualiseMode)
		{
			// The puck is created on first use, sized to fill its container and centred, then
			// reused for later cards.
			if(visualisePuck==null)
			{
				visualisePuck = Instantiate(visualisePuckTemplate) as Puck;
				visualisePuck.transform.SetParent(visualisePuckContainer, false);
				visualisePuck.shadow.gameObject.SetActive(false);
				visualisePuck.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, visualisePuckContainer.rect.size.x);
				visualisePuck.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, visualisePuckContainer.rect.size.y);
				visualisePuck.transform.localPosition = Vector2.zero;
			}
			visualisePuck.def = card.def;
			visualiseContainer.SetWrestler(card, true);
		}
		
		//Personal info
		backName.text = card.def.nameEn.ToUpper();
		age.text = card.def.infoAge.ToString();
		home.text = card.def.infoFrom.ToString().ToUpper();
		weight.text = card.def.infoWeight + " LB";
		height.text = card.def.infoHeight.ToString();
		details.text = string.Format("{0}", card.def.infoBackground);
		
		//Insert flag
		UnityEngine.Object loadedFlag = Resources.Load(string.Format("card_flag_{0}", card.def.flag), typeof(Sprite));
		if(loadedFlag!=null)
		{
			flag.gameObject.SetActive(true);
			flag.sprite = loadedFlag as Sprite;
		}
		else
		{
			flag.gameObject.SetActive(false);
		}
		CreateAbilitiesList(card);
		trainPromoteButton.gameObject.SetActive(!stingerMode && !presentationMode);	
	}
	
	/// <summary>
	/// Destroys earlier instances while skipping the template, then clones the hidden template once
	/// per ability that is not boss-only. Moving backgroundContainer last keeps it after the
	/// abilities in the layout.
	/// </summary>
	void CreateAbilitiesList(WrestlerCard card)
	{
		foreach(Transform c in backList)
		{
			//Remove all abilities instantiated as children
			AbilityContainer a = c.GetComponent<AbilityContainer>();
			if(a!=null && a!=abilityContainerTemplate)
			{
				c.gameObject.SetActive(false);
				Destroy(c.gameObject);
			}
		}
		
		abilityContainerTemplate.gameObject.SetActive(false);
		
		if(card.def.abilities!=null)
		{
			for(int i=0; i<card.def.abilities.Length; i++)
			{
				if(!card.def.abilities[i].bossOnly)
				{
					AbilityContainer container = Instantiate(abilityContainerTemplate) as AbilityContainer;
					container.transform.SetParent(backList, false);
					container.SetAbility(card.def.abilities[i], card.def, i);
					container.gameObject.SetActive(true);
				}
			}
			backgroundContainer.SetAsLastSibling();
		}
	}

	/// <summary>
	/// Falls back to the static card when no wrestler is selected. Each known failure status from
	/// CanBePromoted shows its own error popup and stops; any other status goes on to promotion
	/// with neutral alignment.
	/// </summary>
	public void OnTrainPromoteButton()
	{
		if(currentWrestler == null)
		{
            currentWrestler = wrestlerCard;
		}

		string status = currentWrestler.CanBePromoted();
		if (status == "nofans")
		{
			errPopup.Show("ERROR", "Not enough fans!", () => { errPopup.Hide(); });
			return;
		}
		if (status == "nolevel")
		{
			errPopup.Show("ERROR", "Not experienced enough!", () => { errPopup.Hide(); });
			return;
		}
		if (status == "maxtier")
		{
			errPopup.Show("ERROR", "Max tier reached!", () => { errPopup.Hide(); });
			return;
		}
		if (status == "nobelt")
		{
			errPopup.Show("ERROR", "A belt must be equipped!", () => { errPopup.Hide(); });
			return;
		}
		if (status == "wrongbelt")
		{
			errPopup.Show("ERROR", "Equip a belt tier " + currentWrestler.def.tier, () => { errPopup.Hide(); });
			return;
		}
		if (status == "noduplicate")
		{
			errPopup.Show("ERROR", "A duplicate card is required!", () => { errPopup.Hide(); });
			return;
		}

		MetaGame.meta.PromoteWrestler(currentWrestler, WrestlerAlignment.Neutral, (success, promotedWrestler) =>
		{
			if(!success)
			{
				return;
			}

			// On success the stinger screen is given the wrestler and opened.
			PromotionStinger.oldWrestler = currentWrestler;
			PromotionStinger.newWrestler = currentWrestler;
			ScreenManager.ShowMetaGame(null, "tabpromotionstinger");

		});
	}

	/// <summary>
	/// Does nothing in single-card mode or before the strip exists, and skips the first frame after
	/// it is built.
	/// </summary>
	void Update()
	{
		if(wrestlerCard != null || list.transform.childCount==0)
			return;
		if(bullshit)
		{
			bullshit = false;
			return;
		}
   		// Try to set correct scroll position if we have an inspecting wrestler
        if (MetaGame.inspectingWrestler != null) 
        {
			// Scrolls once to the wrestler another screen asked to inspect, then clears that
			// request. The position is index over last index: with 5 items, index 2 gives 0.5.
			float posScroll = -1;

			for (int i = 0; i < list.transform.childCount; i++)
			{
				GameObject child = list.transform.GetChild(i).gameObject;
				if (child.GetComponent<InspectInfo>().wrestlerCard == MetaGame.inspectingWrestler)
				{
					posScroll = (float)i / (float)(list.transform.childCount - 1);
					selectedIndex = i;
					break;
				}
			}

			if (posScroll != -1)
			{
				scroll.horizontalNormalizedPosition = posScroll;
			}

            MetaGame.inspectingWrestler = null;
            
        }
		
		// Selects the item whose width, centred on its x, covers testPoint's x; labels are
		// refreshed only when that item changes.
		float testPointX = testPoint.localPosition.x;
		RectTransform r = null;
		for(int i=0; i<list.transform.childCount; i++)
		{
			GameObject child = list.transform.GetChild(i).gameObject;
			r = child.GetComponent<RectTransform>();
			Vector3 rLocalPoisition = r.worldToLocalMatrix * r.position;
			
			if(testPointX > rLocalPoisition.x - (r.sizeDelta.x/2) && testPointX <= rLocalPoisition.x + (r.sizeDelta.x/2))
			{
				InspectInfo info = child.GetComponent<InspectInfo>();
				if(info.wrestlerCard != currentWrestler)
				{
					currentWrestler = info.wrestlerCard;
					UpdateInfo(currentWrestler);
					selectedIndex = i;
				}
				break;
			}
		}

		// Snapping starts after release once horizontal scroll speed drops under 100.
		if (canRecenter)
		{
			if (Mathf.Abs(scroll.velocity.x) < 100)
			{
				recentering = true;
			}
		}

		// The target is selectedIndex over the last index, as in the inspect scroll above.
		if (recentering && canRecenter)
		{
			// Reference point is our actual position
			float positionOverList = (float)selectedIndex / (float)(list.transform.childCount - 1);

			// r is the item found under testPoint, or the last item if none was; within one unit
			// the scroll jumps to the target and snapping stops.
			if (Mathf.Abs(r.position.x - testPointX) <= 1)
			{
				scroll.horizontalNormalizedPosition = positionOverList;

				canRecenter = false;
				recentering = false;
			}
			else
			{
				// Otherwise pushes the scroll toward the target: diff 0.05 asks for velocity -300,
				// clamped to 6000 times the current horizontal velocity in either direction.
				float hnp = scroll.horizontalNormalizedPosition;
				float diff = positionOverList - hnp;

				Vector2 velo = scroll.velocity;
				velo.x = Mathf.Clamp(-diff * 6000f, -Mathf.Abs(velo.x*6000f), Mathf.Abs(velo.x*6000f));
				scroll.velocity = velo;
			}
		}
	}

	/// <summary>
	/// Opens the belts tab in confirm-selection mode, showing only belts whose tier does not exceed
	/// the wrestler's, and listens for the choice.
	/// </summary>
	public void OnBeltButton()
	{
		if(currentWrestler == null)
		{
			currentWrestler = wrestlerCard;
		}

		MetaGame.screens.ShowTab("belts", x =>
		{
			BeltsOverview.selectionMode = true;
			BeltsOverview.confirmSelection = true;
			BeltsOverview.filterBelts = (b => { return b.tier <= currentWrestler.def.tier; });
			BeltsOverview.onSelected += OnBeltSelected;
		}, false, true);
	}

	public void OnBeltSelected(BeltDef def)
	{
		// Unsubscribes first so the handler runs once per belt-button press, cancel included.
		BeltsOverview.onSelected -= OnBeltSelected;

		// User has cancelled
		if(def == null)
			return;

		// The result flag is not checked; the callback resets the belts screen flags, leaves it,
		// reopens this screen and shows the chosen belt name.
		MetaGame.meta.EquipBelt(currentWrestler, def, (ok) =>
		{
			BeltsOverview.selectionMode = false;
			BeltsOverview.confirmSelection = false;
			MetaGame.screens.OnBackButton();
			MetaGame.screens.ShowScreen("infocard", null, false);
			beltName.text = def.name;
		});
	}

	/// <summary>
	/// Asks for confirmation, with a stronger warning when the wrestler is in a tag team;
	/// confirming plays the sell sound and sells, closing the card through OnBack only if the sale
	/// succeeds.
	/// </summary>
	public void OnSellButton()
	{
        if (currentWrestler == null)
        {
            currentWrestler = wrestlerCard;
        }

        string text;

		if (MetaGame.player.IsInTagTEam(currentWrestler))
		{
			text = TextDef.Get("This wrestler is in your <color=#FFFF00>team</color>. Are you sure you wan't to sell this wrestler?");
		}
		else
		{
			text = TextDef.Get("Are you sure you want to sell this wrestler? ");
		}

        popup.Show(string.Empty, text, () =>
		{
			sellSound.Play();
            MetaGame.meta.SellWrestler(currentWrestler, ok => { if (ok) OnBack(); } );
		}, 
		() =>
		{
			popup.Hide();
		});
	}
}
