/*
 * Shows one wrestler card as a puck avatar with tier stars. When the card is knocked out and was
 * set with showKO, it also shows a countdown and sets the shader intensity on the black-and-white
 * elements. SetWrestler and SetEmpty set what is displayed, and Update refreshes the timer and
 * intensity once per second. OnPress reports the current card to pressedCallback and registers
 * OnWrestlerSelected with PickWrestler; that method later applies the choice and returns to the
 * previous tab.
 */
using UnityEngine;
using UnityEngine.UI;

public class WrestlerContainer : MonoBehaviour
{
	public delegate void PressedCallback(WrestlerCard w);
	public Image avatar;
	public RectTransform knockedOutContainer;
	public Text knockedOutTimer;
	public Image[] stars;

	[Header("Black and White")]
	public Image[] bwElements;
	public Material bwMaterial;

	internal WrestlerCard selectedCard;
	bool showKoTimer;

	public PressedCallback pressedCallback;
	float updateTime;

	void OnEnable()
	{
		if(selectedCard == null)
		{
			SetEmpty();
		}
	}

	void Start()
	{
		updateTime = 0f;
		if(bwElements != null)
		{
			for(int i = 0; i < bwElements.Length; ++i)
			{
				// Gives each element its own copy of bwMaterial, so the intensity set later
				// applies to this container only and not to the shared asset.
				bwElements[i].material = Instantiate(bwMaterial);
			}
		}
	}

	void Update()
	{
		const float updateInterval = 1f;
		// Throttles the rest of Update to once every updateInterval seconds of Time.time.
		if(updateTime + updateInterval > Time.time)
			return;
		updateTime = Time.time;
		if(selectedCard == null || knockedOutContainer == null)
			return;

		if(selectedCard.knockedOut && showKoTimer)
		{
			knockedOutContainer.gameObject.SetActive(true);
			const int minToSec = 60;
			// Dividing def.knockOutTime by 60 gives minutes. For example, 600 with 2.5 minutes
			// elapsed leaves 7.5, which is shown as "7:30".
			float leftTime = selectedCard.def.knockOutTime / minToSec - Brameren.TimeHelper.minutesSince(selectedCard.knockOutTime);
			knockedOutTimer.text = string.Format("{0}:{1:D2}", (int)leftTime, ((int)(leftTime * minToSec)) % minToSec);
		}
		else
		{
			knockedOutContainer.gameObject.SetActive(false);
		}

		SetColorIntensity(selectedCard.knockedOut && showKoTimer ? 0f : 1f);
	}

	public void SetWrestler(WrestlerCard w, bool showKO = true)
	{
		selectedCard = w;

		if(selectedCard == null)
            SetEmpty();
        else
        {
			// showKoTimer is only updated for non-null cards, and SetEmpty keeps the previous
			// value.
			showKoTimer = showKO;
			SetColorIntensity(w.knockedOut && showKoTimer ? 0f : 1f);
            SetWrestler(w.def);    
        }
	}

	public void SetWrestler(WrestlerDef def)
	{
		if(def == null)
			SetEmpty();
		else
		{
            SetStars (stars, def.tier);

			if(avatar != null)
				avatar.sprite = def.GetSprite(WrestlerSpriteType.Puck);
		}
	}

	public void SetEmpty()
	{
		SetStars(stars, -1);
		selectedCard = null;
		if(avatar != null && MetaGame.pucks != null)
			avatar.sprite = MetaGame.pucks.sprites[0];
		if(knockedOutContainer != null)
			knockedOutContainer.gameObject.SetActive(false);
	}

    public void OnPress()
    {
        if(pressedCallback != null)
        {
			pressedCallback(selectedCard);
        }

		PickWrestler.selectionCallback = OnWrestlerSelected;
    }

	public void OnWrestlerSelected(WrestlerCard w)
	{
		if(w != null)
		{
			SetWrestler(w);
		}
		else
        {
			SetEmpty();
		}
		MetaGame.screens.LoadPreviousTab();
	}

	private void SetStars(Image[] stars, int tier)
	{
		if(stars != null)
		{
			for(int i = 0; i < stars.Length; ++i)
			{
                int starTier = i + 1;
                // Star i is shown when i + 1 is at most the tier, so tier 3 shows the first three
                // stars and SetEmpty's -1 hides them all.
                stars[i].gameObject.SetActive(starTier <= tier);	
			}
		}
	}	

	private void SetColorIntensity(float intensity)
	{
		if(bwElements != null)
		{
			int intensityProperty = Shader.PropertyToID("_bwIntensity");
			for(int i = 0; i < bwElements.Length; ++i)
			{
				bwElements[i].materialForRendering.SetFloat(intensityProperty, intensity);
			}
		}
	}
}
