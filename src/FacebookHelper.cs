using System;
using System.Collections.Generic;
using Brameren;
using UnityEngine;

/// <summary>
/// Facebook sign-in on top of the FB SDK. After a login the Facebook account is linked to the user
/// on the server ("facebook login"), which answers with the user it was linked to before (prevUid)
/// and the reward for linking ("w:&lt;wrestler id&gt;"), if any.
/// </summary>
public class FacebookHelper : MonoBehaviour
{
	const string readPermissions = "public_profile,email,user_friends";

	public event Action onLogin = delegate {};
	public event Action onLoginError = delegate {};
	public event Action onAvatarLoaded = delegate {};
	public event Action<string> onFirstLogin = delegate {};
	public event Action<string, string> onPreviousAccount = delegate {};

	public string userName;

	string prevFoundAccount;
	List<string> permissions = new List<string>();

	void Awake()
	{
		FB.Init(null);
	}

	public void Login(Action cb)
	{
		FB.Login(readPermissions, delegate(FBResult result) {
			if (!FB.IsLoggedIn)
			{
				onLoginError();
				cb();
				return;
			}
			permissions.AddRange(readPermissions.Split(','));
			FB.API("/me?fields=name", Facebook.HttpMethod.GET, delegate(FBResult me) {
				if (string.IsNullOrEmpty(me.Error))
				{
					var nodes = Parse.Tree(me.Text)[0].value as List<ParseNode>;
					for (int i = 0; i + 1 < nodes.Count; i += 2)
					{
						if ((string) nodes[i].value == "name")
						{
							userName = nodes[i + 1].value as string;
						}
					}
				}
				Link(cb);
			});
		});
	}

	void Link(Action cb)
	{
		MetaGame.meta.userData.Execute("facebook login", delegate(Json json) {
			json.Name("fbId").Value(FB.UserId);
			json.Name("fbToken").Value(FB.AccessToken);
		}, delegate(string err, Dictionary<string, ParseNode> res, List<Dataset.DataChange> changes) {
			if (err != null)
			{
				onLoginError();
				cb();
				return;
			}
			string reward = res.ContainsKey("reward") ? res["reward"].value as string : null;
			prevFoundAccount = res.ContainsKey("prevUid") ? res["prevUid"].value as string : null;
			onLogin();
			if (!string.IsNullOrEmpty(prevFoundAccount) && prevFoundAccount != Dataset.userUniqueId)
			{
				onPreviousAccount(prevFoundAccount, reward);
			}
			else if (!string.IsNullOrEmpty(reward))
			{
				onFirstLogin(reward);
			}
			cb();
		});
	}

	public void Logout()
	{
		FB.Logout();
		permissions.Clear();
		userName = null;
	}

	public bool IsPermitted(string permission)
	{
		return FB.IsLoggedIn && permissions.Contains(permission);
	}

	public void RequestPermission(string permission, Action<bool> cb)
	{
		FB.Login(permission, delegate(FBResult result) {
			var ok = FB.IsLoggedIn && string.IsNullOrEmpty(result.Error);
			if (ok)
			{
				permissions.Add(permission);
			}
			cb(ok);
		});
	}

	/// <summary>
	/// The user this Facebook account was linked to before the last login, or null.
	/// </summary>
	public string GetPrevFoundAccount()
	{
		return prevFoundAccount;
	}
}
