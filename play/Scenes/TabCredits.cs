/*
 * Builds the credits canvas with a ScreenHelper and a Credits component; the header and name Text
 * entries are created as children of the same list transform.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Play
{
	public static partial class Scenes
	{
		/// <summary>tabcredits: the credits list with its header and name row templates.</summary>
		static void CreditsTab()
		{
			var go = new GameObject("Canvas(tabcredits)");
			go.AddComponent<Canvas>();
			go.AddComponent<ScreenHelper>();
			var credits = go.AddComponent<Credits>();
			credits.list = Child(go, "list").transform;
			credits.headerEntryTemplate = Child(credits.list.gameObject, "header").AddComponent<Text>();
			credits.nameEntryTemplate = Child(credits.list.gameObject, "name").AddComponent<Text>();
		}
	}
}
