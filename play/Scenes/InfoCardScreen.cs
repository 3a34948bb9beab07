/*
 * Builds the infocard scene: a canvas whose InfoCard component gets each part it reads, made as
 * named children of the canvas, its front or its back. Scenes.Child does not add a RectTransform,
 * so components that need one add it themselves. The page template is a separate prefab that only
 * the card references, and the back, both popups and the back's ability template start inactive.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Play
{
	public static partial class Scenes
	{
		/// <summary>
		/// infocard (screen): the older one-card view. The front (header, stats, abilities, sell and belt
		/// buttons) and the back (abilities list, personal info); the list of cards to page through (laid
		/// out in a scroll one card wide), one a prefab; the sprite tables indexed by alignment, role and
		/// tier; popups start hidden.
		/// </summary>
		static void InfoCardScreen()
		{
			var go = new GameObject("Canvas(infocard)");
			go.AddComponent<Canvas>();
			var helper = Helper(go, ScreenHelper.Action.Custom);
			var card = go.AddComponent<InfoCard>();
			card.screenHelper = helper;
			// Each table must hold an entry for every index InfoCard uses: three alignments, six
			// roles and three tiers for each back set; a larger index would fall outside the
			// array.
			card.alignmentIcons = Sprites(3);
			card.roleIcons = Sprites(6);
			card.brawlerBacks = Sprites(3);
			card.submissionBacks = Sprites(3);
			card.powerhouseBacks = Sprites(3);
			card.pickWrestlerFilter = SortFilter(Child(go, "sort"));
			card.popup = Popup(go, "popup");
			card.errPopup = Popup(go, "errPopup");

			var front = card.front = Child(go, "front");
			card.wrestlerName = Label(front, "wrestlerName");
			card.alignment = Label(front, "alignment");
			card.role = Label(front, "role");
			card.tier = Label(front, "tier");
			card.hp = Label(front, "hp");
			card.atk = Label(front, "atk");
			card.range = Label(front, "range");
			card.pwr = Label(front, "pwr");
			card.fans = Label(front, "fans");
			card.xp = Label(front, "xp");
			card.level = Label(front, "level");
			card.sellButton = Child(front, "sellButton").AddComponent<Button>();
			card.sellprize = Label(card.sellButton.gameObject, "sellprize");
			card.beltButton = Child(front, "beltButton").AddComponent<Button>();
			card.beltName = Label(card.beltButton.gameObject, "beltName");
			card.dupesText = Label(front, "dupesText");
			card.cha = Label(front, "cha");
			card.xpBar = Child(front, "xpBar").AddComponent<AnimatedBar>();
			card.fullBodyWrestler = Child(front, "fullBodyWrestler").AddComponent<FullBodyWrestler>();
			card.trainPromoteButton = Child(front, "trainPromoteButton").AddComponent<Button>();
			card.trainPromoetButtonText = Label(card.trainPromoteButton.gameObject, "text");
			card.abilityContainers = Abilities(front, 3);
			card.scroll = Child(front, "scroll").AddComponent<ScrollRect>();
			((RectTransform)card.scroll.transform).sizeDelta = new Vector2(600, 900);
			card.list = Child(card.scroll.gameObject, "list").AddComponent<HorizontalLayoutGroup>();
			// The scroll moves the list's transform, so pages placed under the list move with it.
			card.scroll.content = (RectTransform)card.list.transform;
			// This is made through EngineHost.CreatePrefab and not parented to the canvas here;
			// the card keeps only its InspectInfo component as the template.
			var page = EngineHost.CreatePrefab("inspectInfo");
			page.AddComponent<RectTransform>().sizeDelta = new Vector2(600, 900);
			page.AddComponent<ScrollItem>();
			card.inspectInfoTemplate = page.AddComponent<InspectInfo>();

			// The back's children are created active under an inactive parent, so they all appear
			// once the back is activated.
			card.back = Child(go, "back", false);
			card.backName = Label(card.back, "backName");
			card.age = Label(card.back, "age");
			card.home = Label(card.back, "home");
			card.height = Label(card.back, "height");
			card.weight = Label(card.back, "weight");
			card.details = Label(card.back, "details");
			card.backList = Child(card.back, "backList").transform;
			// The ability template stays inactive inside the active backList.
			card.abilityContainerTemplate = Hidden<AbilityContainer>(card.backList.gameObject, "ability");
			card.backgroundContainer = Child(card.backList.gameObject, "background").transform;
			card.visualisePanel = Child(go, "visualisePanel").AddComponent<RectTransform>();
			card.visualiseContainer = Child(card.visualisePanel.gameObject, "visualiseContainer").AddComponent<WrestlerContainer>();
			card.visualisePuckTemplate = VisualisePuck(go);
			ScaleDebugger(go, card.fullBodyWrestler);
		}
	}
}
