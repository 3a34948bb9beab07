/*
 * Builds the reward inbox list from the player's unclaimed messages and handles claiming them.
 * Refresh resets the filter buttons, removes earlier rows, and clones the hidden template once for
 * each message whose claimed flag is zero. If no row was made, it shows the empty-box notice. Each
 * row calls back into OnClaim, which shows an in-progress dialog while the claim request runs. On
 * success the row is marked claimed and a sound plays; on failure a popup appears whose button
 * refreshes the list.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Brameren;

public class RewardInbox : MonoBehaviour
{
    [System.Serializable]
    public class InboxFilterButtonSetup
    {
        public string filterName;
        public string showCategories;
        public RewardInboxFilterButton button;
      
    }

    public RewardInboxMessage messageTemplate;
    public Transform list;
    public InboxFilterButtonSetup[] rewardFilters;

    public GameObject emptyBoxMessage;
    public PopupDialog popup;

    public GameObject refreshIndicator;

    void Start()
    {
        MetaGame.Create();
    }

    void OnTabLoaded() 
    {
        popup.Hide();
        Refresh();
        refreshIndicator.SetActive(false);
    }

    void OnFilterSelection()
    {

    }


    public void Refresh()
    {
        // Hidden first and shown again at the end only if no row was created.
        emptyBoxMessage.SetActive(false);

        for (int i = 0; i < rewardFilters.Length; ++i)
        {   
            SetRewardFilterButton(rewardFilters[i]);
        }

        ClearList(list, messageTemplate);

        bool hasMessage = false;

        foreach (KeyValuePair<int, MessageDef> pair in MetaGame.player.messages)
        {
            if (pair.Value.claimed == 0)
            {
                CreateItem(list, messageTemplate, pair.Value);
                hasMessage = true;
            }

        }

        emptyBoxMessage.SetActive(hasMessage == false);
    }

    void SetRewardFilterButton(InboxFilterButtonSetup setup)
    {
        // The new-message count is always passed as zero here, so every filter shows "+0" with its
        // flag hidden.
        setup.button.SetButton(setup.filterName, 0);
    }

    void ClearList(Transform list, RewardInboxMessage template)
    {
        // The template sits under the same parent, so it is hidden and skipped. Only other
        // children that carry a RewardInboxMessage are removed, and they are deactivated first
        // because Unity delays Destroy until the end of the frame.
        template.gameObject.SetActive(false);

        foreach (Transform child in list)
        {
            RewardInboxMessage rim = child.GetComponent<RewardInboxMessage>();
            if (rim != null && rim != template)
            {
                child.gameObject.SetActive(false);
                GameObject.Destroy(child.gameObject);
            }
        }
    }

    void CreateItem(Transform root, RewardInboxMessage template, MessageDef def)
    {
        RewardInboxMessage item = GameObject.Instantiate(template) as RewardInboxMessage;
        item.transform.SetParent(root, false);
        // Seen is read before it is set to 1, so a message shows its new icon the first time it is
        // listed and its age on every later refresh.
        item.SetButton(def, def.seen == 1, this.OnClaim);
        
        def.seen = 1;
        item.gameObject.SetActive(true);
    }

    void OnClaim(MessageDef def, RewardInboxMessage button)
    {
        MetaGame.screens.ShowDialog("InProgress");

        // The callback's flag is true on failure, and any failure is shown as an expired message;
        // the in-progress dialog is hidden in both cases.
        MetaGame.meta.ClaimInboxRewards(def, (error) =>
        {
            if (!error)
            {
                button.SetClaimed(true);
                PlayRewardSound(def);
            }
            else
            {
                ShowMessageExpired();
            }
            MetaGame.screens.HideDialog("InProgress");
        });


    }

    void PlayRewardSound(MessageDef def)
    {
        string rewardType = string.Empty;
        // Ends holding the key of the last entry enumerated. With no items, the type stays empty
        // and the consumable sound plays.
        foreach (KeyValuePair<string, int> pair in def.items)
        {
            rewardType = pair.Key;
        }

        if(rewardType == "cash")
        {
            UIAudio.instance.claimedCashReward.Play();
        }
        else if (rewardType == "gold")
        {
            UIAudio.instance.claimedGoldReward.Play();
        } else
        {
            UIAudio.instance.claimedConsumableReward.Play();
        }
    }

    void ShowMessageExpired()
    {
        popup.Show(TextDef.Get("rewardinbox", "messageexpiredpopuptitle"),
            TextDef.Get("rewardinbox", "messageexpiredpopupmessage"), 
            () => { Refresh(); popup.Hide(); }); 
    }

    public void OnRefresh()
    {
        // Switching it off before on makes it activate again even if it was already active.
        refreshIndicator.SetActive(false);
        refreshIndicator.SetActive(true);
        Refresh();
    }
}
