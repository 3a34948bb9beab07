/*
 * Holds one wrestler for a tabbed info panel. SetElement stores the wrestler, arrow visibility and
 * the sell, next and previous callbacks. SetTab shows only the tab whose index matches the enum
 * value and hands it the wrestler and sell callback, while SetWrestler pushes a new wrestler into
 * every tab. The arrow handlers forward to the stored callbacks and do nothing when none was
 * given.
 */
using UnityEngine;

public class InfoCardElement : MonoBehaviour
{
	public delegate void Callback();

	public UnityEngine.UI.Text wname;
	public UnityEngine.UI.Button leftArrow;
	public UnityEngine.UI.Button rightArrow;
	public InfoCardTab[] tabs;

	public WrestlerCard currentWrestler;

	InfoCardTab.SellCallback sellCallback;
	Callback nextButton;
	Callback previousButton;
	
	public void SetElement(WrestlerCard w, bool showLeftArrow, bool showRightArrow, InfoCardTab.SellCallback sellCb, Callback next, Callback previous)
	{
		currentWrestler = w;
		UpdateUI(currentWrestler);
		
		leftArrow.gameObject.SetActive(showLeftArrow);
		rightArrow.gameObject.SetActive(showRightArrow);
		
		sellCallback = sellCb;
		
		nextButton = next;
		previousButton = previous;
	}
	
	public void SetTab(InfoCardTabController.TabType tab)
	{
		for(int i=0; i<tabs.Length; i++)
		{
			// Tab enum values serve as indices into tabs, so the array order must match the enum
			// order.
			tabs[i].gameObject.SetActive(i==(int)tab);
			if(tabs[i].gameObject.activeSelf)
			{
				tabs[i].SetWrestler(currentWrestler);
				tabs[i].SetSellCallback(sellCallback);
			}
		}
	}
	
	void UpdateUI(WrestlerCard w)
	{
		wname.text = w.def.nameEn;
	}
	
	public void SetWrestler(WrestlerCard w)
	{
		currentWrestler = w;
		UpdateUI(currentWrestler);
		for(int i=0; i<tabs.Length; i++)
		{
			tabs[i].SetWrestler(currentWrestler);
		}
	}

	public void OnNextButton()
	{
		if(nextButton != null)
		{
			nextButton();
		}
	}
	
	public void OnPreviousButton()
	{
		if(previousButton != null)
		{
			previousButton();
		}
	}
}
