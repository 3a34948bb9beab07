/*
 * Builds the gacha store list and runs the purchase flow. OnEnable rebuilds the rows from active
 * packs sorted by order, gated by tutorial progress. A row click goes to ConfirmPurchase, which
 * checks funds and asks for confirmation. AcceptPurchase then requests the cards, adds them to the
 * reveal list and fades to the reveal tab. Row buttons are disabled from the click until a cancel,
 * or until OnTabLoaded re-enables them.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using UnityEngine.Serialization;

public class GachaList : MonoBehaviour 
{
	public GachaItem item;
	public Transform list;

	public ConfirmPurchase confirmPurchase;
	public InsufficientFunds insufficientFunds;
	public PopupDialog oneButtonDialog;

	public Sprite premiumCurrencyIcon;
	public Sprite softCurrencyIcon;

	private GachaPackDef currentGacha;
	bool multiGacha;

	void Start()
	{
		MetaGame.Create();
	}

	void OnEnable()
	{		
		ClearList(list, item);

		// Tutorial counts as complete after the third bout gate or when skipped.
		bool tutorialComplete = MetaGame.tutorial.IsGateCleared(TutorialGate.Bout3Played) || MetaGame.tutorial.skipTutorial;

		foreach(var pack in MetaGame.meta.gachaPacks.OrderBy(pack => pack.order))
		{
			if (!pack.active) continue;

			// The tutorial pack is offered only before completion, the super pack only after.
			if (pack.prefabName == "GachaTutorial" && tutorialComplete) continue;
			if (pack.prefabName == "GachaSuper" && !tutorialComplete) continue;

			CreateItem(list, pack);
		}
	}

	void OnTabLoaded()
	{
		MetaGame.tutorial.OnTutorialEvent(TutorialEvent.GACHA_LOADED);
		EnableButtons(true);
	}
	
	/// <summary>
	/// Keeps the template row but hides it, and destroys other rows. With no template, every child
	/// is destroyed, while rows without a GachaItem survive when a template is given.
	/// </summary>
	private void ClearList(Transform list, GachaItem template)
	{
		if(template != null)
		{
			template.gameObject.SetActive(false);
		}
		foreach(Transform o in list)
		{
			GachaItem itemType = o.GetComponent<GachaItem>();
			if(template == null  || (itemType != null && itemType != template))
			{
				// Deactivated first because Destroy takes effect only at the end of the frame, so
				// the row vanishes immediately.
				o.gameObject.SetActive(false);
				Destroy(o.gameObject);
			}
		}
	}

	private void CreateItem(Transform root, GachaPackDef def)
	{
		GachaItem prefab = Resources.Load<GachaItem>(def.prefabName);
		if (prefab == null)
		{
			Debug.LogWarning("Couldn't find gacha prefab with name " + def.prefabName);
			return;
		}
		GachaItem item = UnityEngine.GameObject.Instantiate(prefab);
		item.transform.SetParent(root, false);

		// Pack header text decides whether this row shows a category header.
		item.SetItem(def, !string.IsNullOrEmpty(def.headerEn), delegate(GachaPackDef gdef, bool selectedMultiGacha) {
			ConfirmPurchase(gdef, selectedMultiGacha);
		});
		item.gameObject.SetActive(true);
	}

	private void EnableButtons(bool val){
		foreach(Transform o in list)
		{
			GachaItem itemType = o.GetComponent<GachaItem>();
			if (itemType.singleGacha){
				itemType.singleGacha.interactable = val;
			}
			if (itemType.multiGacha){
				itemType.multiGacha.interactable = val;
			}
		}
	}

	public void ConfirmPurchase(GachaPackDef def, bool selectedMultiGacha)
	{
		EnableButtons(false);

		multiGacha = selectedMultiGacha;
		this.currentGacha = def;
		// Price and currency come from the multi or single fields according to the button pressed.
		int price = selectedMultiGacha ? def.costAmountMulti : def.costAmount;
		string priceCurrency = selectedMultiGacha ? def.costTypeMulti : def.costType;

		bool priceIsGold = priceCurrency == "Gold";

		if (MetaGame.player.HasSufficientCurrency(price, priceIsGold))
		{
			MetaAnalytics.OnGachaPrompt(def, this.multiGacha);

			if(selectedMultiGacha)
			{
				// Free packs skip the confirmation dialog.
				if (price == 0) AcceptPurchase();
				else confirmPurchase.Show(!priceIsGold, price, "DRAFT WRESTLERS", string.Format("Do you want to purchase a\n{0} (multi)?", def.nameEn), AcceptPurchase, () => EnableButtons(true));
			}
			else
			{
				if (price == 0) AcceptPurchase();
				else confirmPurchase.Show(!priceIsGold, price, "DRAFT WRESTLER", string.Format("Do you want to purchase a\n{0}?", def.nameEn), AcceptPurchase, () => EnableButtons(true));
			}
		}
		else
		{
			// Both dialog outcomes re-enable the row buttons.
			insufficientFunds.Show(!priceIsGold, () => EnableButtons(true), () => EnableButtons(true));
		}
	}
		
	public void AcceptPurchase()
	{
		Debug.Logf(this, "({0}): AcceptPurchase", this);
		// Back is blocked and screens locked until the request answers; both result paths below
		// undo both.
		ScreenHelper.disableBackCount++;
		MetaGame.screens.BlockAll(true);
		MetaGame.screens.ShowDialog("InProgress");		
		MetaGame.meta.GetGacha(currentGacha, multiGacha, delegate(bool success, List<WrestlerCard> list)
		{
			MetaGame.screens.HideDialog("InProgress");

			// A debug-chosen wrestler replaces the results and is cleared, so it applies to one
			// purchase only.
			if (DebugMenu.forceGachaWrestler != null)
			{
				// force this wrestler into the results instead of random
				list.Clear();
				list.Add(DebugMenu.forceGachaWrestler);
				DebugMenu.forceGachaWrestler = null;
			}

			if (success || DebugMenu.forceGachaWrestler != null)
			{
				MetaAnalytics.OnGachaDone(currentGacha, multiGacha, list);

				for (int i = 0; i < list.Count; i++)
				{
					MetaGame.gachaWrestlers.Add(list[i]);
				}
				// The reveal tab is shown only after the fade to black finishes.
				ScreenFader.instance.FadeToBlack(delegate()
				{
					Debug.Logf(this, "({0}): AcceptPurchase - fade complete, show gacha reveal.", this);
					MetaGame.screens.BlockAll(false);
					ScreenHelper.disableBackCount--;
					MetaGame.screens.ShowTab("gacha_reveal");
				});
			}
			else
			{
				Debug.Logf(this, "({0}): AcceptPurchase - error", this);
				MetaGame.screens.BlockAll(false);
				ScreenHelper.disableBackCount--;
				oneButtonDialog.Show("ERROR", "Something went wrong.", delegate()
				{
					oneButtonDialog.Hide();
				});
			}
		});
	}
}
