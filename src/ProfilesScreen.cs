/*
 * Debug screen that lists the user ids linked to the current account and lets the user switch to
 * one. Init clears old rows and asks the server for linked users; the reply is parsed into
 * ProfileItem records, sorted newest sign-in first, and each record is drawn by cloning the
 * template row. Clicking a row calls SwitchProfile, which loads that user's stats into a
 * confirmation popup. Accepting the popup asks the player to switch accounts and, on success,
 * returns to the debug menu.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Brameren;

public class ProfilesItem : MonoBehaviour
{
	public Text uidText;
	public Text seenText;
	public Text buildText;

	public ProfilesScreen profilesScreen;

	string uid;
	
	public void SetItem(ProfilesScreen.ProfileItem pi)
	{
		uid = pi.uid;
		uidText.text = pi.uid;
		// Marks the row for the account currently in use.
		if (pi.uid == Dataset.userUniqueId)
			uidText.color = Color.green;

		buildText.text = "build:\n" + pi.lastSignInVer + "c" + pi.lastSignInBuild;

		string days;
		// Adding 0.5 before truncating rounds to the nearest unit, and a count must exceed 1 to be
		// used. So 1.6 days reads "2 days ago", while 1.4 days falls through to hours and reads
		// "34 hours ago".
		int days_first = (int)(TimeHelper.daysSince(pi.lastSignIn) + 0.5f);
		if (days_first > 1) days = days_first + " days ago";
		else
		{
			int hours_first = (int)(TimeHelper.hoursSince(pi.lastSignIn) + 0.5f);
			if (hours_first > 1) days = hours_first + " hours ago";
			else
			{
				int mins_first = (int)(TimeHelper.minutesSince(pi.lastSignIn) + 0.5f);
				if (mins_first > 1) days = mins_first + " mins ago";
				else days = "just now";
			}
		}
		seenText.text = "last seen:\n" + days;
	}

	public void OnClick()
	{
		profilesScreen.SwitchProfile(uid);
	}
}

public class ProfilesScreen : MonoBehaviour
{
	public struct ProfileItem
	{
		public string uid;
		public long created;
		public long lastSignIn;
		public int lastSignInBuild;
		public string lastSignInVer;
	}

	string selectedUserId;

	public DebugMenu debugMenu;

	public GameObject template;
	public Transform listRoot;
	public GameObject popupDialog;
	public Text info1;
	public Text info2;
	public Text info3;
	public Text info4;
	public GameObject resultDialog;
	public Text resultText;

	List<ProfileItem> profiles = new List<ProfileItem>();
	
	void Start()
	{
		GetComponent<ScreenHelper>().onBackButton += Back;
	}

	public void Init()
	{
		template.SetActive(false);
		popupDialog.SetActive(false);
		resultDialog.SetActive(false);
		profiles = new List<ProfileItem>();

		// Removes rows from an earlier Init but skips the template, in case it sits under
		// listRoot.
		foreach (Transform c in listRoot)
		{
			var pitem = c.GetComponent<ProfilesItem>();
			if (pitem != null && c.gameObject != template)
			{
				c.gameObject.SetActive(false);
				GameObject.Destroy(c.gameObject);
			}
		}

		MetaGame.meta.userData.Execute("brameren get linked users", 
			(Json json) =>{}, 
			(err, res, ch) => 
         	{
				if (err == null && res.ContainsKey("fbdata"))
				{
					// fbdata is a flat list in which a uid string node is followed by an object
					// node that holds that profile's fields.
					var fbdata = res["fbdata"].value as List<ParseNode>;
					for (int i=0; i < fbdata.Count; i++)
					{
						if (fbdata[i].token != ParseToken.String) continue;
						if (fbdata[i+1].token != ParseToken.Object) continue;

						ProfileItem pi = new ProfileItem();
						pi.uid = fbdata[i].value as string;
						var profileJson = fbdata[i+1].value as List<ParseNode>;
						// Inside the object, each key string is followed by its value node;
						// numbers arrive as long, so the build number is narrowed to int.
						for(int j=0; j < profileJson.Count; j++)
						{
							if (profileJson[j].token != ParseToken.String) continue;

							switch (profileJson[j].value as string)
							{
							case "created":
								pi.created = (long)profileJson[j+1].value;
								break;
							case "lastSignIn":
								pi.lastSignIn = (long)profileJson[j+1].value;
								break;
							case "lastSignInBuild":
								pi.lastSignInBuild = (int)(long)profileJson[j+1].value;
								break;
							case "lastSignInVer":
								pi.lastSignInVer = profileJson[j+1].value as string;
								break;
							}
						}
						profiles.Add(pi);
					}

					// Descending by lastSignIn, so the most recently used profile is at the top.
					profiles.Sort((ProfileItem p1, ProfileItem p2) => p2.lastSignIn.CompareTo(p1.lastSignIn));

					foreach (var pi in profiles)
					{
						Debug.Logf("profile {0}, created={1}, last sign={2}, build={3}c{4}", pi.uid, pi.created, pi.lastSignIn, pi.lastSignInVer, pi.lastSignInBuild);
						var item = (GameObject)Instantiate(template);
						item.transform.SetParent(listRoot, false);
						item.SetActive(true);
						item.GetComponent<ProfilesItem>().SetItem(pi);
					}
				}
			});
	}

	public void Back()
	{
		// Back closes the topmost overlay first and leaves for the debug menu only when neither
		// overlay is open.
		if (popupDialog.activeSelf)
		{
			popupDialog.SetActive(false);
			return;
		}
		if (resultDialog.activeSelf)
		{
			resultDialog.SetActive(false);
			return;
		}

		debugMenu.gameObject.SetActive(true);
		gameObject.SetActive(false);
	}

	public void SwitchProfile(string uid)
	{
		selectedUserId = uid;

		// Locals captured by the reply callback; any stat missing from the reply stays 0.
		int gold=0, cash=0, wrestlers=0, playtime=0, lbb=0;
		MetaGame.meta.userData.Execute("get linked user stats", 
			(Json json) => 
			{
				json.Name("userId").Value(uid);
			}, 
			(err, res, ch) => 
			{
				if (err == null)
				{
					foreach(var kvp in res)
					{
						switch (kvp.Key)
						{
						case "gold":
							gold = (int)(long)kvp.Value.value;
							break;
						case "cash":
							cash = (int)(long)kvp.Value.value;
							break;
						case "wrestlers":
							wrestlers = (int)(long)kvp.Value.value;
							break;
						case "playtime":
							playtime = (int)(long)kvp.Value.value;
							break;
						case "lbb":
							lbb = (int)(long)kvp.Value.value;
							break;
						}
					}

					// Example: a playtime of 5430 seconds gives 1 hour, and 5430 / 60 = 90, then
					// 90 % 60 = 30 minutes, so it shows "1h 30m".
					var hours = playtime / 3600;
					var minutes = (int)(playtime / 60 + 0.5f) % 60;

					//lbb is 0-index e.g. match 0 bout 0.  Match1 bout 2 is lbb 102
					int match = (lbb / 100) + 1;
					int bout = lbb % 100;

					info1.text = string.Format("gold: {0}, cash: {1}", gold, cash);
					info2.text = string.Format("wrestlers: {0}", wrestlers);
					// An lbb of 0 is shown as not started rather than as match 1, bout 0.
					if (lbb == 0)
						info3.text = "championship: not started";
					else
						info3.text = string.Format("championship: match {0}, bout {1}", match, bout);
					info4.text = string.Format("time played: {0}h {1}m", hours, minutes);
				}
				else
				{
					info1.text = err;
					info2.text = string.Empty;
					info3.text = string.Empty;
					info4.text = string.Empty;
				}
				// Opened on both success and error, so a failed request still shows its error
				// text.
				popupDialog.SetActive(true);
			});
	}

	public void OnCancelSwitch()
	{
		popupDialog.SetActive(false);
	}

	public void OnAcceptSwitch()
	{
		popupDialog.SetActive(false);

		// Picking the id already in use shows a message instead of making a switch call.
		if (selectedUserId == Dataset.userUniqueId)
		{
			resultText.text = "already using this profile";
			resultDialog.SetActive(true);
		}
		else
		{
			MetaGame.player.SwitchAccount(selectedUserId,
			                              (bool success) => 
			{
				// By this point both overlays are closed, so Back returns to the debug menu.
				if (success) Back();
				else
				{
				    resultText.text = "error switching accounts";
                    resultDialog.SetActive(true);
				}
			});
		}
	}
}
