/*
 * Shows a boost button as locked or usable: locking hides the count text, shows the lock icon,
 * swaps in the disabled sprite and blocks taps, while the count line picks a localized have or
 * have-none template formatted with amount.
 */
using UnityEngine;
using UnityEngine.UI;

public class SquadBoostButton : MonoBehaviour
{
	public Image lockIcon;
	public Text have;
	public Text boostText;

	public Button button;

	public Sprite normalButton;
	public Sprite disabledButton;

	public void SetButton( bool locked, int amount )
	{
		have.gameObject.SetActive( !locked );
		lockIcon.gameObject.SetActive( locked );

		button.image.sprite = locked ? disabledButton : normalButton;
		button.interactable = !locked;

		// set text color
		boostText.color = button.interactable ? Color.white : button.colors.disabledColor;


		TextDef.Apply( have, string.Format(
			amount > 0 ? TextDef.Get( "tabsquadselection", "haveboost" ) :
			TextDef.Get( "tabsquadselection", "havenoboost" ), amount ) );
	}


}
