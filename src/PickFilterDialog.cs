/*
 * Popup for choosing a sort filter and its inverted state on a PickWrestlerFilter handed over by
 * the opener. On enable it plays the open transition, reads the current filter and inversion, and
 * labels one button per filter name, hiding spare buttons. Picking a button or closing writes the
 * index and toggle back, then deactivates itself when the close transition ends.
 */
using UnityEngine;
using UnityEngine.UI;

public class PickFilterDialog : MonoBehaviour
{
	private const string transitionId = "pickFilter";

	public PickWrestlerFilter filter;
	public Toggle inverted;
	public Button[] buttons;
	public UIAnimationHandler animationHandler;

	public GameObject animationRoot;

	private int selectedFilterIndex = -1;

	void OnEnable ()
	{
		animationRoot.SetActive (true);
		animationHandler.OpenScreen (transitionId);

		selectedFilterIndex = filter.GetFilterIndex(filter.GetCurrentFilter());

		inverted.isOn = filter.GetCurrentInvertedState();

		for (int i = 0; i < buttons.Length; i ++)
		{
			if (i < filter.names.Length)
			{
				buttons[i].gameObject.SetActive(true);
				buttons[i].GetComponentInChildren<Text>().text = filter.names[i];
			}
			else
			{
				buttons[i].gameObject.SetActive(false);
			}
		}
	}

	public void OnFilterSelection(Button b)
	{
		selectedFilterIndex = GetSelectedIndex(b);
		
		OnClose();
	}

	private int GetSelectedIndex(Button b)
	{
		for (int i=0; i<buttons.Length; i++)
		{
			if (b == buttons[i])
			{
				return i;
			}
		}

		return -1;
	}

	public void OnClose()
	{
		// Closing without a pick keeps the index read in OnEnable, so only a change of the toggle
		// takes effect.
		filter.SetSelectedFilter(filter.GetFilterForIndex(selectedFilterIndex), inverted.isOn);

		animationHandler.CloseScreen(transitionId, () => { gameObject.SetActive(false); });
	}
}
