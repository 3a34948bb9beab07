/*
 * Builds the reward inbox page's canvas. TabRewardInbox adds the RewardInbox component and hands
 * it two filter setups made by InboxFilter and a hidden message row made by InboxMessage under the
 * list.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Play
{
	public static partial class Scenes
	{
		/// <summary>
		/// tabrewardinbox (the map's inbox opens tab "rewardinbox", the text table RewardInbox reads): the filter
		/// buttons, a row per unclaimed message under list beside the hidden row template (text, age or "new",
		/// the first reward and its amount, the claim button), the empty-inbox note and a popup.
		/// </summary>
		static void TabRewardInbox()
		{
			var go = new GameObject("Canvas(tabrewardinbox)");
			go.AddComponent<Canvas>();
			Helper(go, ScreenHelper.Action.Back).screenTitle = "INBOX";
			var inbox = go.AddComponent<RewardInbox>();
			var filters = Child(go, "filters");
			// Each categories string is comma-separated: ALL covers gift and news, GIFTS only
			// gift.
			inbox.rewardFilters = new[] { InboxFilter(filters, "ALL", "gift,news"), InboxFilter(filters, "GIFTS", "gift") };
			inbox.refreshIndicator = Child(go, "refreshIndicator", false);
			inbox.list = Child(go, "list").transform;
			// The template stays hidden under the list it fills, so rows built from it share that
			// parent.
			inbox.messageTemplate = InboxMessage(inbox.list.gameObject);
			inbox.emptyBoxMessage = Child(go, "emptyBoxMessage", false);
			inbox.emptyBoxMessage.AddComponent<Text>().text = "NO MESSAGES";
			inbox.popup = Popup(go, "popup");
		}

		/// <summary>
		/// Gives a filter button its name text, new-message count and hidden new flag, and pairs it
		/// with its categories.
		/// </summary>
		static RewardInbox.InboxFilterButtonSetup InboxFilter(GameObject parent, string name, string categories)
		{
			var button = Child(parent, name).AddComponent<RewardInboxFilterButton>();
			button.filterName = Child(button.gameObject, "name").AddComponent<Text>();
			button.newMessageCount = Child(button.gameObject, "newCount").AddComponent<Text>();
			button.newMessageFlag = Child(button.gameObject, "newFlag", false);
			// The filter's name is both the child object's name and the setup's filterName, e.g.
			// "GIFTS".
			return new RewardInbox.InboxFilterButtonSetup { filterName = name, showCategories = categories, button = button };
		}

		static RewardInboxMessage InboxMessage(GameObject list)
		{
			var message = Child(list, "message", false).AddComponent<RewardInboxMessage>();
			var go = message.gameObject;
			// The category icon is the row object's own Image, not a child's.
			message.categoryIcon = go.AddComponent<Image>();
			message.messageHeader = Child(go, "text").AddComponent<Text>();
			// The age of a message shows in the "age" child's text, wired to timeLeft.
			message.newIcon = Child(go, "new");
			message.timeLeft = Child(go, "age").AddComponent<Text>();
			message.rewardIcon = Child(go, "rewardIcon").AddComponent<Image>();
			message.rewardAmount = Child(go, "rewardAmount").AddComponent<Text>();
			message.claimButton = Child(go, "claim").AddComponent<Button>();
			message.claimButtontext = Child(message.claimButton.gameObject, "text").AddComponent<Text>();
			// Two reward kinds, gold and cash, each mapped by name to an empty new Sprite.
			message.rewardSetup = new[] {
				new RewardInboxMessage.RewardSetup { rewardTypeName = "gold", sprite = new Sprite() },
				new RewardInboxMessage.RewardSetup { rewardTypeName = "cash", sprite = new Sprite() },
			};
			return message;
		}
	}
}
