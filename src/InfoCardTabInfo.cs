/*
 * Fills the personal info tab from the wrestler's definition: portrait, tier stars, age, gender,
 * height, weight, home country flag and background story. It refreshes on SetWrestler while active
 * or else on OnEnable.
 */
using UnityEngine;
using UnityEngine.UI;

public class InfoCardTabInfo : InfoCardTab
{

	[Header("Personal Info panel")]
	public Image mugShot;

	public Image[] wrestlerStars;

	public Text age;

	public Text gender;

	public Text height;

	public Text weight;

	[Header("Country panel")]
	public Image flag;

	public Text locationName;

	[Header("Background panel")]
	public Text story;

	public override void SetWrestler(WrestlerCard w)
	{
		base.SetWrestler(w);
		if (base.gameObject.activeSelf)
		{
			UpdateUI(currentWrestler);
		}
	}

	private void OnEnable()
	{
		if (currentWrestler != null)
		{
			UpdateUI(currentWrestler);
		}
	}

	private void UpdateUI(WrestlerCard w)
	{
		mugShot.sprite = w.def.GetSprite(WrestlerSpriteType.Puck);
		SetStars(wrestlerStars, w.def.tier);
		age.text = w.def.infoAge.ToString();
		// Any value other than "M" shows the FEMALE text.
		if (w.def.infoGender == "M")
		{
			TextDef.Apply(gender, "MALE");
		}
		else
		{
			TextDef.Apply(gender, "FEMALE");
		}
		height.text = w.def.infoHeight;
		weight.text = w.def.infoWeight + " LBS";
		locationName.text = w.def.infoFrom.ToUpper();
		// Looks up a sprite named info_flag_ plus the definition's flag and uses the info_flag_usa
		// sprite when none is found.
		Object obj = Resources.Load(string.Format("info_flag_{0}", w.def.flag), typeof(Sprite));
		if (obj == null)
		{
			obj = Resources.Load(string.Format("info_flag_usa"), typeof(Sprite));
		}
		flag.sprite = obj as Sprite;
		story.text = w.def.infoBackground;
	}

	/// <summary>
	/// Shows the first tier stars; for example, tier 2 with five stars shows two of them.
	/// </summary>
	private void SetStars(Image[] stars, int tier)
	{
		for (int i = 0; i < stars.Length; i++)
		{
			int num = i + 1;
			stars[i].gameObject.SetActive(num <= tier);
		}
	}
}
