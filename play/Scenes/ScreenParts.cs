using UnityEngine;
using UnityEngine.UI;

namespace Play
{
	/// <summary>
	/// Stands for a page's open and close clips: the frame after the handler starts one, the clip's last
	/// animation event (OnOpenAnimationDone / OnCloseAnimationDone) reaches the handler.
	/// </summary>
	public class ScreenClips : MonoBehaviour
	{
		public UIAnimationHandler handler;

		void Update()
		{
			if (handler.isOpening)
				handler.OnOpenAnimationDone();
			if (handler.isClosing)
				handler.OnCloseAnimationDone();
		}
	}

	/// <summary>The pieces many pages carry: popups (hidden until shown), animated roots, sprite tables.</summary>
	public static partial class Scenes
	{
		static UIAnimationHandler Animated(GameObject go)
		{
			var handler = go.AddComponent<UIAnimationHandler>();
			handler.animator = go.AddComponent<Animator>();
			go.AddComponent<ScreenClips>().handler = handler;
			return handler;
		}

		static T Hidden<T>(GameObject parent, string name) where T : Component
		{
			return Child(parent, name, false).AddComponent<T>();
		}

		/// <summary>A popup with one button group for each Show.</summary>
		static PopupDialog Popup(GameObject parent, string name)
		{
			var popup = Hidden<PopupDialog>(parent, name);
			popup.buttonGroup1 = Child(popup.gameObject, "oneButton");
			popup.buttonGroup2 = Child(popup.gameObject, "twoButtons");
			return popup;
		}

		/// <summary>"Not enough gold/cash", leading to the page's (hidden) currency store.</summary>
		static InsufficientFunds Funds(GameObject parent, CurrencyStore store)
		{
			var funds = Hidden<InsufficientFunds>(parent, "insufficientFunds");
			funds.currencyStore = store;
			return funds;
		}

		static Text Label(GameObject parent, string name)
		{
			return Child(parent, name).AddComponent<Text>();
		}

		static Sprite[] Sprites(int count)
		{
			var sprites = new Sprite[count];
			for (int i = 0; i < count; i++)
				sprites[i] = new Sprite();
			return sprites;
		}

		static ScreenHelper Helper(GameObject go, ScreenHelper.Action back)
		{
			var helper = go.AddComponent<ScreenHelper>();
			helper.backButtonAction = back;
			return helper;
		}
	}
}
