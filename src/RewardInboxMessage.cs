/*
 * Fills one inbox row from a message definition and switches it between a claimable look and a
 * claimed look. SetButton stores the definition and the claim callback, fills in the header, age,
 * category icon and first reward, then applies the claimed state. SetClaimed can be called again
 * later on its own, because it reads the header from the stored definition. The row's OnClaim
 * passes that stored definition and the row itself back to the callback.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Brameren;

public class RewardInboxMessage : MonoBehaviour
{
    public delegate void Claim(MessageDef def, RewardInboxMessage button);

    [System.Serializable]
    public class CategorySetup
    {
        public string categoryName;
        public Sprite sprite;
    }

    [System.Serializable]
    public class RewardSetup
    {
        public string rewardTypeName;
        public Sprite sprite;

    }

    public Text messageHeader;
    public GameObject newIcon;
    public Text timeLeft;

    public Image categoryIcon;

    public Image rewardIcon;
    public Text rewardAmount;

    public Text claimButtontext;
    public Button claimButton;

    public CategorySetup[] categorySetup;
    public RewardSetup[] rewardSetup;

    [Header("header format")]
    public string emphColor = "#FF0000";
    public string emphDisabledColor = "#333333";


    [Header("claimed effects")]
    public Material bwMaterial;
    public Image[] bwImages;
    public GameObject[] disableOnClaimed;
    

    Claim claim;
    MessageDef messageDef;

    public void SetButton(MessageDef def, bool seen, Claim onClaim)
    {
        // Each listed image gets its own copy of bwMaterial, so changing the intensity on one row
        // leaves the other rows alone. Every call makes fresh copies.
        InitiateBWImages();
        messageDef = def;
        claim = onClaim;

        ApplyTextFormat(messageHeader, def.text, messageDef.claimed == 1);

        newIcon.SetActive(!seen);
        // An unseen row shows the new icon in place of the age text.
        timeLeft.gameObject.SetActive(seen);

        // Fractional days are rounded down, so 2.9 days since receipt shows "2 DAYS AGO".
        int days = (int)Mathf.Floor((float)def.receivedTime.daysSince());

        timeLeft.text = string.Format("{0} DAYS\nAGO", days);
        
        Sprite icon = GetIconForCategory(def.category);
        // When no category matches, the sprite already on the image is kept.
        if (icon != null)
        {
            categoryIcon.sprite = icon;
        }

        rewardAmount.text = string.Empty;
        // Only the first enumerated reward is shown. With no items the amount stays empty and the
        // reward icon is left unchanged.
        foreach(KeyValuePair<string, int> pair in def.items)
        {
            rewardAmount.text = pair.Value.ToString();
            rewardIcon.sprite = GetIconForRewardType(pair.Key);
            rewardIcon.gameObject.SetActive(rewardIcon.sprite != null);
            break;
        }

        SetClaimed(def.claimed == 1);
    }

    void ApplyTextFormat(Text text, string s, bool claimed)
    {
        string formatted = s;

        // With the default colors, "<emph>50</emph> gold" becomes "<color=#FF0000>50</color> gold"
        // when unclaimed and uses #333333 when claimed.
        formatted = s.Replace("<emph>", claimed? ("<color=" + emphDisabledColor + ">") : ("<color=" + emphColor + ">"));
        formatted = formatted.Replace("</emph>", "</color>");
        text.text = formatted;
    }

    Sprite GetIconForCategory(string categoryName)
    {
        // Linear search where the first matching entry wins; it returns null when none matches.
        for (int i = 0; i < categorySetup.Length; ++i)
        {
            if (categorySetup[i].categoryName == categoryName)
            {
                return categorySetup[i].sprite;
            }
        }

        return null;
    }

    Sprite GetIconForRewardType(string rewardTypeName)
    {
        for (int i = 0; i < rewardSetup.Length; ++i)
        {
            if (rewardSetup[i].rewardTypeName == rewardTypeName)
            {
                return rewardSetup[i].sprite;
            }
        }

        return null;
    }

    public void OnClaim()
    {
        // Does nothing until SetButton has supplied a callback.
        if(claim != null)
        {
            claim(messageDef, this);
        }
    }

    public void SetClaimed(bool claimed)
    {
        claimButton.interactable = !claimed;
        claimButtontext.text = claimed ? TextDef.Get("CLAIMED") : TextDef.Get("CLAIM!");
        // The amount and the listed images drop to half alpha once claimed.
        rewardAmount.color = new Color(1.0f, 1.0f, 1.0f, claimed ? 0.5f : 1.0f);

        ApplyTextFormat(messageHeader, messageDef.text, claimed);
        SetBWImages(claimed);
     
        for (int i = 0; i < disableOnClaimed.Length; ++i)
        {
            disableOnClaimed[i].SetActive(!claimed);       
        }
    }

    void InitiateBWImages()
    {
        for (int i = 0; i < bwImages.Length; ++i)
        {
            bwImages[i].material = Material.Instantiate(bwMaterial) as Material;
        }
    }

    void SetBWImages(bool claimed)
    {
        // The intensity is set to 0 when claimed and to 1 otherwise, on the material each image
        // renders with.
        int characterIntensityId = Shader.PropertyToID("_bwIntensity"); 
        for (int i = 0; i < bwImages.Length; ++i)
        {
            bwImages[i].materialForRendering.SetFloat(characterIntensityId, claimed ? 0.0f : 1.0f);
            bwImages[i].color = new Color(1.0f, 1.0f, 1.0f, claimed ? 0.5f : 1.0f);
        }

    }

}
