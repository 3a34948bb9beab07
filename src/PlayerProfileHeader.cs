/*
 * Shows the player's cash, gold, rank and rank progress in a header and keeps them current. Once
 * the meta game and the player are ready it draws once, then redraws on every profile change event
 * until destroyed. The two buy buttons open the matching page of the currency store.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class PlayerProfileHeader : MonoBehaviour
{
	public Text money;
	public Text gold;
	public CurrencyStore currencyStore;

	[Header("Rankbar")]
	public AnimatedBar rankBar;
	public Text rank;

	IEnumerator Start()
	{
		while (!MetaGame.ready || !MetaGame.player.ready)
			yield return null;

		PlayerProfile.profileChangeCallback += OnProfileChanged;
		UpdatePlayerInfo(MetaGame.player);
	}

	void OnDestroy()
	{
		PlayerProfile.profileChangeCallback -= OnProfileChanged;
	}

	public void UpdatePlayerInfo(PlayerProfile p)
	{
		if (p == null)
			return;

		money.text = string.Format("{0}", p.cash);
		gold.text = string.Format("{0}", p.gold);

		rank.text = string.Format("RANK <color=#FFFFFF>{0}</color>", p.level);
		rankBar.SetValue(p.levelFraction, false, null);
	}

	void OnProfileChanged(PlayerProfile p)
	{
		UpdatePlayerInfo(p);
	}

	public void OnBuyCash()
	{
		currencyStore.SetUpCashStore();
	}

	public void OnBuyGold()
	{
		currencyStore.SetUpGoldStore();
	}
}
