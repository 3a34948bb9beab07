using UnityEngine;

namespace Play
{
	public static partial class Scenes
	{
		/// <summary>
		/// tabfacebook: the Facebook page (login upsell, share settings, restore, the reward wrestler); its
		/// toggles and buttons are wired straight to the page's handlers.
		/// </summary>
		static void FacebookTab()
		{
			var go = new GameObject("Canvas(tabfacebook)");
			go.AddComponent<Canvas>();
			go.AddComponent<ScreenHelper>();
			Add(go, "TabFacebook");
		}
	}
}
