/*
 * One store entry for a gacha pack. SetItem fills texts, optional category header, single and
 * multi price buttons and background art, and keeps the pack and callback. The click handlers play
 * a press sound and report the pack with a flag saying which button was pressed.
 */
using UnityEngine;
using UnityEngine.UI;

public class GachaItem : MonoBehaviour
{
	public Text nameEn;
	public Text description;
	public Image  backgroundImage;
	
	[Header("Single Gacha Button")]
	public Button singleGacha;
	public Image singleGachaIcon;
	public Text singleGachaValue;
	
	[Header("Multi Gacha Button")]
	public Button multiGacha;
	public Image multiGachaIcon;
	public Text multiGachaValue;
	public Text multiGachaText;
	
	[Header("Other")]
	public RectTransform header;
	public Text headerText;
	public LayoutElement layoutElement;

	public Sprite premiumCurrencyIcon;
	public Sprite softCurrencyIcon;

	public ParticleSystem[] particles;
	public Material rectMaterial;

	public delegate void Callback(GachaPackDef def, bool selectedMultiGacha);

	private GachaPackDef gachaDef;
	private Callback callback;

	public void SetItem(GachaPackDef def, bool showCategoryHeader, Callback cb)
	{
		gachaDef = def;
		this.callback = cb;

		if(nameEn != null)
		{
			nameEn.text = def.nameEn;
		}		
		if(description != null)
		{
			description.text = def.descriptionEn;
		}			

		// The header is handled only when the prefab has a header text.
		if(headerText != null)
		{
			header.gameObject.SetActive(showCategoryHeader);
			headerText.text = def.headerEn;
			if (showCategoryHeader)
			{
				// Each call that shows the header adds half the header height to the row's minimum
				// height.
				layoutElement.minHeight = layoutElement.minHeight + header.sizeDelta.y / 2;
			}
		}

		SetBuyButton(this.singleGacha, this.singleGachaValue, this.singleGachaIcon, def.costAmount, def.costType == "Gold");
		SetBuyButton(this.multiGacha, this.multiGachaValue, this.multiGachaIcon, def.costAmountMulti, def.costTypeMulti == "Gold");
		if (multiGachaText != null) 
		{
			TextDef.Apply(multiGachaText, string.Format("MULTI ({0})", def.wrestlerCountMulti.ToString()));
		}

		if(def.storeTexture != null)
		{
			Sprite storeSprite = new Sprite ();
			// Sprite pivot is bottom-left at 100 pixels per unit, covering the whole store
			// texture.
			storeSprite = Sprite.Create (def.storeTexture, new Rect (0, 0, def.storeTexture.width, def.storeTexture.height), new Vector2 (0, 0), 100);
			backgroundImage.sprite = storeSprite;
		}
	}

	/// <summary>
	/// Gives this item's particles their own copy of the crop material, so crop values set here do
	/// not change the shared asset. Left and right are fixed at 0.05 and 0.95, top at 0, and bottom
	/// comes from minHeight divided by 1136.
	/// </summary>
	void SetParticleRect (){
		if (rectMaterial == null) return;

		var rectTransform = GetComponent<RectTransform> ();
		float bottomCoord = layoutElement.minHeight / 1136.0f;

		// World corners help us to elements know how big is the crop they should apply...
		Vector3[] corners = new Vector3[4];
		rectTransform.GetWorldCorners (corners);

		int leftID = Shader.PropertyToID ("_leftCoord");
		int rightID = Shader.PropertyToID ("_rightCoord");
		int topID = Shader.PropertyToID ("_topCoord");
		int bottomID = Shader.PropertyToID ("_bottomCoord");

		var material = Material.Instantiate (rectMaterial);
		material.SetFloat (leftID, 0.05f);
		material.SetFloat (rightID, 0.95f);
		material.SetFloat (topID, 0.0f);
		material.SetFloat (bottomID, bottomCoord);

		for(int i=0; i<particles.Length; i++){
			var part = particles [i];
			part.GetComponent<Renderer> ().material = material;
		}
	}

	/***
	 * Helper method to setup up the sprite and price of the button without repeating all that logic. 
	 */
	private void SetBuyButton (Button b, Text price, Image currencyIcon, int value , bool isGold){
		
		// A negative cost hides the button, so a pack without a multi price shows only the single
		// button.
		b.gameObject.SetActive (value >= 0);
		price.text = value.ToString();
		// A cost type of "Gold" selects the premium icon; any other type gets the soft-currency
		// icon.
		currencyIcon.sprite = isGold ? premiumCurrencyIcon : softCurrencyIcon;
	}


	/**
	** Gets called when click gives away the gacha selected. Doesn't call the service.
	*/
	public void OnClickSingleGacha()
	{
		UIAudio.instance.buttonPress.Play ();
		if (callback != null)
		{
			callback(gachaDef, false);
		}
	}
	
	public void OnClickMultiGacha()
	{
		UIAudio.instance.buttonPress.Play ();
		if (callback != null)
		{
			callback(gachaDef, true);
		}
	}
}
