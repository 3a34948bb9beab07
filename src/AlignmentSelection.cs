/*
 * Lets the player pick face or heel for the wrestler in promotingWrestler, and shows on each
 * button the ability that choice would grant. Callers fill the static fields before the screen is
 * enabled. A choice sends the promotion request, and on success the before and after cards go to
 * the promotion stinger screen.
 */
using UnityEngine;
using UnityEngine.UI;

public class AlignmentSelection : MonoBehaviour 
{
	public Text description;

	public AbilityContainer faceButton;
	public AbilityContainer heelButton;

	public Image faceImage;
	public Image heelImage;

    public static WrestlerDef faceWrestler;
    public static WrestlerDef heelWrestler;

    public static WrestlerCard promotingWrestler;

	void Start()
	{
		MetaGame.Create ();
		// Clicks on nearly transparent pixels of the two portraits are ignored, so only the
		// visible figure reacts.
		faceImage.eventAlphaThreshold = 0.01f; 
		heelImage.eventAlphaThreshold = 0.01f; 
	}

	void OnEnable ()
	{
		EnableAlignmentButtons (true);

		if(promotingWrestler != null)
		{
			TextDef.Apply(description, string.Format ("Choose the alignment for \n"));
			description.text += promotingWrestler.def.nameEn;
		}

        if(faceWrestler != null)
		{
            SetAbilityButton(faceButton, faceWrestler);
		}

        if (heelWrestler != null)
		{
            SetAbilityButton(heelButton, heelWrestler);
		}
    }

    void SetAbilityButton(AbilityContainer button, WrestlerDef wdef)
    {
        // When no new ability is returned, the button keeps whatever it showed before.
        AbilityDef def = MetaGame.meta.GetNewAbility(promotingWrestler.def, wdef);
        if (def != null)
        {
            button.SetAbility(def, wdef);
        }
    }

	public void OnFaceSelection()
	{
		ExecutePromotion (WrestlerAlignment.Face);
	}

	public void OnHeelSelection()
	{
		ExecutePromotion (WrestlerAlignment.Heel);
	}

	void EnableAlignmentButtons(bool enabled)
	{
		faceButton.button.interactable = enabled;
		heelButton.button.interactable = enabled;
	}

	void ExecutePromotion (WrestlerAlignment alignment)
	{
		// Buttons stay off while the request runs, so a second click cannot start another
		// promotion; OnEnable turns them back on.
		EnableAlignmentButtons (false);
        
        // Snapshot taken before the promotion changes the card; dupes and xp are copied by hand
        // after the constructor.
        WrestlerCard oldWrestler = new WrestlerCard(promotingWrestler);
		oldWrestler.dupes = promotingWrestler.dupes;
		oldWrestler.xp = promotingWrestler.xp;
		MetaGame.meta.PromoteWrestler (promotingWrestler, alignment, (bool success, WrestlerCard promotedWrestler) => 
		{
			if(!success)
				return;

			PromotionStinger.oldWrestler = oldWrestler;
			PromotionStinger.newWrestler = promotedWrestler;

			MetaGame.screens.ShowScreen("tabpromotionstinger");
		});
	}
}
