using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One bout-type button on the map: it shows the label, lock, new, cleared and power-warning
/// states, and draws a greyscale effect through per-button material copies.
/// </summary>
public class MapButton : MonoBehaviour
{
	public BoutType buttonType;

	public Text description;
	public Image bossAvatar;
	public Image bossAvatarMask;
	public Image highlightedImage;
	public GameObject powerWarningIcon;

	public GameObject cleared;
	public GameObject highlighted;

	public bool alwaysVisible;

	public Slider progressSlider;

	public Material bwMaterial;
	public Image[] blackWhiteImages;

	[Header("locked indication")]
	public GameObject lockedIndicator;

	[Header("newly unlocked stuff")]
	public GameObject newBanner;
	public GameObject newUnlockRays;


	public BoutDef lastSelectedBout;

	private string descriptionTraining = "TRAINING";
	private string descriptionEvent = "DAILY EVENT";
	private string descriptionBoss = "CHAMPIONSHIP";
	private string descriptionLadder = "LADDER LEAGUE";
	private string descriptionRestricted = "RESTRICTION";

	private float currentColorIntensity = 1;
	private float delayedShaderUpdate = -1;


	private void Start()
	{
		for(int i = 0; i < blackWhiteImages.Length; ++i)
		{
			// Each image gets its own material copy, so changing its intensity does not grey out
			// every button that shares the asset.
			blackWhiteImages[i].material = Instantiate(bwMaterial);
		}
	}
	
	private void OnEnable()
	{
		UpdateButton(buttonType);
	}

	private void LateUpdate()
	{
		//in order to update the highlighted image, we'll flip it's tone to black and back to the item color
		//because uGUI doesn't mark the image as dirty when changing the image used.
		Color tempColor = highlightedImage.color;
		highlightedImage.color = Color.black;
		highlightedImage.color = tempColor;
	}

	public void SetButton(bool clearedFlag, bool locked, bool isNew)
	{
		if(cleared != null) {
			cleared.SetActive(clearedFlag);
		}

		// An intensity of 0 draws the button in black and white, used for both cleared and locked
		// states.
		SetBWIntensity(clearedFlag || locked ? 0f : 1f);

		SetLocked(locked);
		// A locked button never shows the new banner.
		SetAsNew(isNew && !locked);
	}

	private void SetLocked(bool locked)
	{
		lockedIndicator.SetActive(locked);
		// Locking always hides the power warning; callers that want it must set it again after
		// SetButton.
		SetPowerWarningIcon(false);
	}

	public void SetAsNew(bool isNew)
	{
		newBanner.SetActive(isNew);
		newUnlockRays.SetActive(isNew);
	}

	public void SetPowerWarningIcon(bool enabled)
	{
		if(powerWarningIcon != null)
		{
			powerWarningIcon.SetActive(enabled);
		}
	}

	public void SetBossAvatar(WrestlerDef wdef)
	{
		SetBossAvatar(wdef.GetSprite(WrestlerSpriteType.Puck));
	}

	public void SetBossAvatar(Sprite sprite)
	{
		this.bossAvatar.sprite = sprite;

		SetBWIntensity(currentColorIntensity);
	}

	private void UpdateButton(BoutType buttonType)
	{
		description.text = GetDescriptionByType(buttonType);
		bossAvatarMask.gameObject.SetActive(buttonType == BoutType.Boss);
	}

	private void Update()
	{
		if(delayedShaderUpdate > 0)
		{
			if(( delayedShaderUpdate -= Time.deltaTime ) <= 0)
			{
				SetBWIntensity(currentColorIntensity);
			}
		}
	}

	private string GetDescriptionByType(BoutType buttonType)
	{
		string r = string.Empty;
		switch(buttonType)
		{
		case BoutType.Training: r = descriptionTraining; break;
		case BoutType.Event: r = descriptionEvent; break;
		case BoutType.Boss: r = descriptionBoss; break;
		case BoutType.Ladder: r = descriptionLadder; break;
		case BoutType.Restricted: r = descriptionRestricted; break;
		}
		return r;
	}

	public void SetSelected(bool selected) 
	{
		highlighted.SetActive(selected);
	}

	public void SetProgress(float val)
	{
		if(progressSlider)
		{
			progressSlider.value = val;
		}
	}

	/// <summary>
	/// The value is applied now and again about 0.01 s later from Update, because
	/// materialForRendering can still change after masking is rebuilt.
	/// </summary>
	public void SetBWIntensity(float val)
	{
		currentColorIntensity = val;

		//There seems to be a problem with uGUI Masking and it's interaction with custom Materials,in case you mask
		//out the entire image because - e.g. - there is no texture
		//Therefore we avoid using a "_MainTex" property, since that's where the actual mask creation takes place.
		var id = Shader.PropertyToID("_bwIntensity");
		for(int i = 0; i < blackWhiteImages.Length; ++i)
		{
			blackWhiteImages[i].materialForRendering.SetFloat(id, val);
		}

		delayedShaderUpdate = 0.01f;
	}
}
