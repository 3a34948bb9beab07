/*
 * Base for the info card tabs: stores the wrestler a tab shows and forwards sell requests to one
 * static callback shared by every tab.
 */
using UnityEngine;

public class InfoCardTab : MonoBehaviour
{
	public delegate void SellCallback(WrestlerCard w);

	internal WrestlerCard currentWrestler;

	public static SellCallback sellCallback = null;

	public virtual void SetWrestler(WrestlerCard w)
	{
		currentWrestler = w;
	}

	public void SetSellCallback(SellCallback cb)
	{
		sellCallback = cb;
	}

	public void OnSell()
	{
		if (sellCallback != null)
		{
			sellCallback(currentWrestler);
		}
	}
}
