using UnityEngine;
using UnityEngine.UI;

namespace Play
{
	public static partial class Scenes
	{
		/// <summary>
		/// tabinfocard: a wrestler's card. The card (a hidden template in list) has one page per tab, in
		/// tab order: stats (with the sell button), promotion (requirements, belt, promote button and its
		/// dialog), abilities, info; the tab toggles and the sell confirmation belong to the page.
		/// </summary>
		static void TabInfoCard()
		{
			var go = new GameObject("Canvas(tabinfocard)");
			go.AddComponent<Canvas>();
			var helper = Helper(go, ScreenHelper.Action.Custom);
			helper.showRightTitleText = true;
			var info = go.AddComponent<InfoCardTabController>();
			info.screenHelper = helper;
			info.pickWrestlerFilter = SortFilter(Child(go, "sort"));
			info.toggleButtons = new Toggle[4];
			for (int i = 0; i < 4; i++)
				info.toggleButtons[i] = Child(go, ((InfoCardTabController.TabType)i).ToString()).AddComponent<Toggle>();
			info.list = Child(go, "list").transform;
			info.sellDialog = Hidden<TabStoreConfirmation>(go, "sellDialog");

			var card = info.infocardTemplate = Hidden<InfoCardElement>(info.list.gameObject, "card");
			var stats = Child(card.gameObject, "stats").AddComponent<InfoCardTabStats>();
			stats.tierAlignmentPanel = TierPanel(stats.gameObject);
			var promote = Child(card.gameObject, "promotion").AddComponent<InfoCardTabPromote>();
			promote.beltIcons = Sprites(3);
			promote.dialog = Popup(go, "promoteDialog");
			var abilities = Child(card.gameObject, "abilities").AddComponent<InfoCardTabAbilities>();
			abilities.abilityContainers = Abilities(abilities.gameObject, 3);
			card.tabs = new InfoCardTab[] { stats, promote, abilities, Child(card.gameObject, "info").AddComponent<InfoCardTabInfo>() };
		}

		/// <summary>Tier stars and alignment, its icons indexed by alignment.</summary>
		static TierAlignmentPanel TierPanel(GameObject parent)
		{
			var panel = Child(parent, "tierAlignmentPanel").AddComponent<TierAlignmentPanel>();
			panel.alignmentIcons = Sprites(3);
			return panel;
		}

		static AbilityContainer[] Abilities(GameObject parent, int count)
		{
			var containers = new AbilityContainer[count];
			for (int i = 0; i < count; i++)
				containers[i] = Child(parent, "ability" + (i + 1)).AddComponent<AbilityContainer>();
			return containers;
		}
	}
}
