/*
 * Shows the unread message count on an inbox button, capped to "99", with a banner whenever any
 * message is unread. It refreshes on enable and then every updateTime seconds.
 */
using UnityEngine;
using UnityEngine.UI;

public class MapButtonInbox : MonoBehaviour
{
	public Text messageCount;
	public GameObject messageBanner;
	
	public float updateTime = 5;
	
	private float currentUpdateTime = -1;
	
	void UpdateButton()
	{
		messageCount.text = MetaGame.player.GetUnreadMessages() < 99 ? MetaGame.player.GetUnreadMessages().ToString() : "99";
		messageBanner.SetActive(MetaGame.player.GetUnreadMessages() > 0);
	}
	
	void OnEnable()
	{
		UpdateButton();
	}
	
	void Update()
	{
		if(currentUpdateTime > 0) 
		{
			currentUpdateTime -= Time.deltaTime;
		} 
		else 
		{
			currentUpdateTime = updateTime;
			UpdateButton();
		}
	}
}
