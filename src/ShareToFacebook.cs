/*
 * Shows a dialog offering to share a newly earned wrestler, or the belt from a completed match, on
 * Facebook. The static ShareWrestler and ShareBelt first check a PlayerPrefs flag, then open the
 * dialog and fill in its message, the share action stored in onShare and the handler for the
 * disable toggle. OnShare makes sure the player is logged in, prompting a login if needed, before
 * running onShare. onShare posts a feed story whose callback closes the dialog. Closing hides the
 * dialog and invokes the caller's onClosed callback, which the static methods also call at once
 * when sharing is turned off.
 */
using UnityEngine;
using Facebook;
using UnityEngine.UI;
using Brameren;

class ShareToFacebook : MonoBehaviour
{
	/// <summary>
	/// Each preference holds 1 while sharing is on and 0 once the player turns it off; both reads
	/// default to 1 when the key is missing.
	/// </summary>
	public static readonly string PREF_SHARE_WRESTLERS = "Facebook:shareWrestlers";
	public static readonly string PREF_SHARE_BELTS = "Facebook:shareBelts";

	/// <summary>
	/// Both entry points set this to an empty string after setup, so the permission request in
	/// OnShare is skipped for them.
	/// </summary>
	private string requiredPermission = string.Empty;

	public GameObject popup;
	public GameObject popupDisabled;

	public Text message;
	public Text disableMessage;

	public Toggle disableToggle;

	public delegate void OnClosedCallback();
	private OnClosedCallback onClosed;

	private delegate void OnShareCallback();
	private OnShareCallback onShare;

	private delegate void OnToggleDisableCallback(bool on);
	private OnToggleDisableCallback onToggleDisable;

	/// <summary>
	/// True from Setup until OnClose; it controls whether the dialog is hidden and whether toggle
	/// changes are forwarded.
	/// </summary>
	private bool showing = false;

	void OnEnable()
	{
		// Raised while this component is enabled and lowered in OnDisable, keeping the shared
		// counter balanced.
		ScreenHelper.disableBackCount++;
	}

	void OnDisable()
	{
		ScreenHelper.disableBackCount--;
	}
	
	void Update()
	{
		// Escape closes the dialog the same way as the close button.
		if(Input.GetKeyUp(KeyCode.Escape))
		{
			OnClose ();
		}
	}

	public void OnShare()
	{
		if (!string.IsNullOrEmpty(requiredPermission) && !MetaGame.meta.facebook.IsPermitted(requiredPermission))
		{
			MetaGame.meta.facebook.RequestPermission(requiredPermission, delegate(bool success)
			                                         {
				// A failed permission request closes the dialog without sharing.
				if (success)
				{
					onShare();
				}
				else
				{
					OnClose ();
				}
			});

			return;
		}

		if(!FB.IsLoggedIn)
		{
			// Need to log in first.

			MetaGame.meta.facebook.onLogin += OnShareLogin;
			MetaGame.meta.facebook.onLoginError += OnShareLoginError;
			MetaGame.meta.facebook.Login(delegate() {});
		}
		else
		{
			onShare();
		}
	}

	public void OnShareLogin()
	{
		MetaGame.meta.facebook.onLogin -= OnShareLogin;
		MetaGame.meta.facebook.onLoginError -= OnShareLoginError;

		onShare();
	}

	public void OnShareLoginError()
	{
		MetaGame.meta.facebook.onLogin -= OnShareLogin;
		MetaGame.meta.facebook.onLoginError -= OnShareLoginError;

		OnClose();
	}

	public void OnClose()
	{
		// The dialog is hidden only if it is still showing, but onClosed is invoked on every call.
		if (showing)
		{
			ScreenManager.instance.HideDialog("ShareToFacebook");
		}
		showing = false;

		if(onClosed != null)
		{
			onClosed();
		}
	}

	public void OnToggleDisable(bool on)
	{
		UIAudio.instance.buttonPress.Play ();

		if (showing)
		{
			onToggleDisable(on);
		}
	}

	private void Setup(OnClosedCallback occ, OnToggleDisableCallback otdc)
	{
		onClosed = occ;
		onToggleDisable = otdc;

		// Resets the panels and the toggle, undoing any switch to the disabled panel made by a
		// toggle handler.
		popup.SetActive(true);
		popupDisabled.SetActive(false);

		disableToggle.isOn = false;

		showing = true;
	}

	public static void ResetPrefs()
	{
		PlayerPrefs.SetInt(PREF_SHARE_WRESTLERS, 1);
		PlayerPrefs.SetInt(PREF_SHARE_BELTS, 1);
	}

	public static void ShareWrestler(WrestlerDef def, bool isNew, OnClosedCallback occ)
	{
		// Nothing is shown for a wrestler that is not new, or when wrestler sharing is off; the
		// caller's callback runs straight away.
		if(PlayerPrefs.GetInt(PREF_SHARE_WRESTLERS, 1) == 0 || !isNew)
		{
				occ();
				return;
		}

		GameObject sharePopup = ScreenManager.instance.ShowDialog("ShareToFacebook");
		
		ShareToFacebook s = sharePopup.GetComponent<ShareToFacebook>();
		
		s.SetupShareWrestler(occ, def);
		s.requiredPermission = string.Empty;
	}

	void SetupShareWrestler(OnClosedCallback occ, WrestlerDef def)
	{
		Setup(occ, OnToggleDisableShareWrestlers);
		
		TextDef.Apply(message, string.Format ("YOU'VE EARNED\n<color=#2244ff>{0}!</color>\n\nDO YOU WANT TO SHARE THIS ACHIEVEMENT WITH YOUR FRIENDS?", def.nameEn.ToUpper()));
		
		onShare = delegate()
		{
			OnShareWrestlerInfo(def);
		};
	}

	void OnShareWrestlerInfo(WrestlerDef def)
	{
		string url = "http://links.example/share";
		string tier = string.Empty;

		// Tier 5 reads as Legendary and tier 4 as Epic, and other tiers get no word; e.g. a tier 4
		// wrestler gives "I Earned the Epic " followed by the name and "!".
		if(def.tier == 5)
		{
			tier = "the Legendary ";
		}
		else if(def.tier == 4)
		{
			tier = "the Epic ";
		}

		string shareName = string.Format("I Earned {0}{1}!", tier, def.nameEn);
		string shareCaption = "CAN YOU BEAT THIS?";
		string shareDescription = def.infoBackground;

		// The picture name uses the wrestler id as a number padded to three digits, so id "7"
		// gives 007; int.Parse throws for an id that is not numeric.
		string sessionImagePath = string.Format("http://cdn.example/tmh/pucks200/puck_{0:000}.png", (int.Parse(def.id)));

		string contentURL = url;

		FB.Feed(
				linkCaption:string.Empty,
				link: contentURL,
				linkName: shareName,
				caption: shareCaption,
				description: shareDescription,
				picture: sessionImagePath,
				mediaSource: string.Empty,
				actionName: string.Empty,
				actionLink: string.Empty,
				reference: string.Empty,
				properties: null,
				callback: delegate(FBResult result)
				{
					// Errors are only logged; the dialog closes when the feed call ends either
					// way.
					if (result.Error != null)
					{
						Debug.Log(result.Error);
					}
					
					OnClose();
				});
	}

	void OnToggleDisableShareWrestlers(bool on)
	{
		// Turning the toggle on stores 0, which turns sharing off; turning it off again stores 1
		// but leaves the panels unchanged.
		PlayerPrefs.SetInt(PREF_SHARE_WRESTLERS, on ? 0 : 1);

		if (on)
		{
			popup.SetActive(false);
			popupDisabled.SetActive(true);

			TextDef.Apply(disableMessage, string.Format("Wrestler sharing can be re-enabled in the Facebook settings menu."));
		}
	}
	
	public static void ShareBelt(MatchDef match, BeltDef belt, OnClosedCallback occ)
	{
		// When belt sharing is off, the caller's callback runs at once and no dialog appears.
		if(PlayerPrefs.GetInt(PREF_SHARE_BELTS, 1) == 0)
		{
			occ();
			return;
		}
		
		GameObject sharePopup = ScreenManager.instance.ShowDialog("ShareToFacebook");
		
		ShareToFacebook s = sharePopup.GetComponent<ShareToFacebook>();
		
		s.SetupShareBelt(occ, match, belt);
		s.requiredPermission = string.Empty;
	}
	
	void SetupShareBelt(OnClosedCallback occ, MatchDef match, BeltDef belt)
	{
		Setup ( occ, OnToggleDisableShareBelts );
		
		TextDef.Apply(message, string.Format("YOU COMPLETED <color=#2244ff>{0}</color>\nand earned\n<color=#2244ff>{1}!</color>\n\n DO YOU WANT TO SHARE THIS ACHIEVEMENT WITH YOUR FRIENDS?", match.nameEn, belt.name));
		
		onShare = delegate()
		{
			OnShareBeltInfo(match, belt);
		};
	}
	
	void OnShareBeltInfo(MatchDef match, BeltDef belt)
	{
		string url = "http://links.example/share";
		string shareName = string.Format("I Earned the {0}!", belt.name);
		string shareCaption = "CAN YOU BEAT THIS?";
		string shareDescription = string.Format("By completing {0}, I earned the {1} belt which I can assign to one of my wrestlers as a bonus!", match.nameEn, belt.name);
		
		// The belt picture is chosen by the belt's tier.
		string sessionImagePath = string.Format("http://cdn.example/tmh/belts/icon_belt_tier_{0}.png", belt.tier);

		string contentURL = url;
		
		FB.Feed(
			linkCaption:string.Empty,
			link: contentURL,
			linkName: shareName,
			caption: shareCaption,
			description: shareDescription, 
			picture: sessionImagePath,
			mediaSource: string.Empty, 
			actionName: string.Empty, 
			actionLink: string.Empty,
			reference: string.Empty, 
			properties: null,
			callback: delegate(FBResult result)
			{
				if (result.Error != null)
				{
					Debug.Log(result.Error);
				}
				
				OnClose();
			});
	}
	
	void OnToggleDisableShareBelts(bool on)
	{
		// Same rule as for wrestlers: on stores 0 and shows the disabled panel, off stores 1.
		PlayerPrefs.SetInt(PREF_SHARE_BELTS, on ? 0 : 1);
		
		if (on)
		{
			popup.SetActive(false);
			popupDisabled.SetActive(true);
			
			TextDef.Apply(disableMessage, string.Format("Belt sharing can be re-enabled in the Facebook settings menu."));
		}
	}
	
}
