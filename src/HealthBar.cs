/*
 * A rim health bar whose value, and a lagging drain bar, are stored as image fill amounts mapped
 * into the 0.027 to 0.222 range. SetValue picks the normal or boosted bars and sets the value.
 * Once the drain bar and the value have stayed apart for pauseBeforeDrain seconds, Update moves
 * the drain bar toward the value by drainSpeed each frame. SetTeam picks player or enemy sprites
 * and drain colors.
 */
using UnityEngine;
using UnityEngine.UI;

public class HealthBar : MonoBehaviour
{
	/// <summary>
	/// Fill amounts for empty and full health; values map linearly between these two, so 0.5
	/// becomes 0.1245.
	/// </summary>
	private const float HEALTH_FILL_AMOUNT_MIN = 0.027f;

	private const float HEALTH_FILL_AMOUNT_MAX = 0.222f;

	public Image rimHealthBackground;
	
	public Image rimHealthBar;
	
	public Image rimHealthDrainBar;
	
	public Image rimHealthBoostBar;
	
	public Image rimHealthBoostDrainBar;
	
	public float pauseBeforeDrain = 0.5f;
	
	public float drainSpeed = 0.01f;
	
	public bool isHideable = true;
	
	public Sprite enemyHealthBarSprite;
	
	public Sprite playerHealthBarSprite;
	
	public Sprite enemyHealthBackgroundSprite;
	
	public Sprite playerHealthBackgroundSprite;
	
	public Color enemyDrainColor = Color.white;
	
	public Color playerDrainColor = Color.red;
	
	/// <summary>
	/// Last time the value and the drain bar were within drainSpeed; draining starts
	/// pauseBeforeDrain seconds after that.
	/// </summary>
	private float timeLastEven;
	
	public RectTransform rectTransform { get; private set; }
	
	private bool boosted;

	private void Awake()
	{
		this.rectTransform = base.GetComponent<RectTransform>();
	}

	private void Update()
	{
		// The gap is measured in normalised values, so with drainSpeed 0.01 the drain bar moves 1%
		// of the bar per frame.
		if (Mathf.Abs(this.ActiveValue - this.ActiveDrainValue) > this.drainSpeed)
		{
			if (Time.time > this.timeLastEven + this.pauseBeforeDrain)
			{
				float d = Mathf.Sign(this.ActiveValue - this.ActiveDrainValue);
				// Steps toward the value in either direction, so the drain bar also rises when
				// health goes up.
				this.ActiveDrainValue += this.drainSpeed * d;
			}
		}
		else
		{
			this.timeLastEven = Time.time;
		}
	}

	public void SetValue(float val, bool boosted)
	{
		bool flag = this.boosted;
		this.boosted = boosted;
		this.rimHealthBoostDrainBar.gameObject.SetActive(boosted);
		this.rimHealthBoostBar.gameObject.SetActive(boosted);
		if (boosted)
		{
			// While boosted, the normal bar is kept full.
			this.rimHealthBar.fillAmount = 0.222f;
		}
		this.ActiveValue = val;
		if (flag && !boosted)
		{
			// When boost ends, the normal drain bar starts full and drains down to the new value.
			this.ActiveDrainValue = 1f;
		}
	}

	private float ActiveDrainValue
	{
		get
		{
			// The boosted flag decides which image each property reads and writes.
			Image image = (!this.boosted) ? this.rimHealthDrainBar : this.rimHealthBoostDrainBar;
			return Mathf.InverseLerp(0.027f, 0.222f, image.fillAmount);
		}
		set
		{
			Image image = (!this.boosted) ? this.rimHealthDrainBar : this.rimHealthBoostDrainBar;
			image.fillAmount = Mathf.Lerp(0.027f, 0.222f, value);
		}
	}

	private float ActiveValue
	{
		get
		{
			Image image = (!this.boosted) ? this.rimHealthBar : this.rimHealthBoostBar;
			return Mathf.InverseLerp(0.027f, 0.222f, image.fillAmount);
		}
		set
		{
			Image image = (!this.boosted) ? this.rimHealthBar : this.rimHealthBoostBar;
			image.fillAmount = Mathf.Lerp(0.027f, 0.222f, value);
		}
	}

	public void SetTeam(bool team2)
	{
		this.rimHealthBar.sprite = ((!team2) ? this.playerHealthBarSprite : this.enemyHealthBarSprite);
		this.rimHealthBackground.sprite = ((!team2) ? this.playerHealthBackgroundSprite : this.enemyHealthBackgroundSprite);
		// Both drain bars get the same team color.
		Image image = this.rimHealthBoostDrainBar;
		Color color = (!team2) ? this.playerDrainColor : this.enemyDrainColor;
		this.rimHealthDrainBar.color = color;
		image.color = color;
	}
}
