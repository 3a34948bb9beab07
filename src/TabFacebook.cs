/*
 * Runs the Facebook tab. It switches between a login upsell and the sharing settings by login
 * state, offers to restore a previously found account, shows the Facebook reward wrestler with its
 * stars, and keeps the two share toggles in PlayerPrefs. Refresh is subscribed to the login and
 * avatar events while the tab is enabled and unsubscribed on disable.
 */
using Brameren;
using UnityEngine;
using UnityEngine.UI;

class TabFacebook : MonoBehaviour
{
    private static readonly string FACEBOOK_URL = "http://fanpage.example/1yWDTtD";

    public GameObject upsell;
    public GameObject settings;
    public GameObject restore;
    public Toggle   shareWrestlers;
    public Toggle   shareBelts;
    public Image    wrestler;
    public Text     wrestlerName;
    public Text     wrestlerDescription;
    public Image[]  stars;
    public Sprite   fullStar;
    public Sprite   emptyStar;

    /// <summary>
    /// True while Refresh sets the toggles, so the toggle handlers ignore the changes this causes
    /// and do not write them back.
    /// </summary>
    private bool    refreshing = false;

    void OnEnable()
    {
        MetaGame.meta.facebook.onLogin          += Refresh;
        MetaGame.meta.facebook.onAvatarLoaded   += Refresh;

        Refresh();

        // The sprite name pads the numeric reward ID to three digits, e.g. ID "7" loads card_007.
        wrestler.sprite = Resources.Load<Sprite>(string.Format("card_{0:000}", (int.Parse(MetaGame.meta.FacebookRewardWrestlerID))));
        var wrestlerDef = MetaGame.meta.wrestlers[MetaGame.meta.FacebookRewardWrestlerID];
        TextDef.Apply(wrestlerName, wrestlerDef.nameEn);
        TextDef.Apply(wrestlerDescription, wrestlerDef.infoBackground); 
        
        // Stars beyond maxTier are hidden, and those below tier are full, e.g. tier 2 with maxTier
        // 4 shows two full and two empty stars.
        for (int i = 0; i < stars.Length; ++i) {
            stars[i].gameObject.SetActive(i < wrestlerDef.maxTier);
            stars[i].sprite = (i < wrestlerDef.tier) ? fullStar : emptyStar;
        }
    }

    void OnDisable()
    {
        MetaGame.meta.facebook.onLogin          -= Refresh;
        MetaGame.meta.facebook.onAvatarLoaded   -= Refresh;
    }

    void Refresh()
    {
        refreshing = true;
        {
            upsell.SetActive(!FB.IsLoggedIn);
            settings.SetActive(FB.IsLoggedIn);

            string prevFoundAcc = MetaGame.meta.facebook.GetPrevFoundAccount();
            // Restore is offered only when a previous account was found and it differs from the
            // current user's ID.
            restore.SetActive(!string.IsNullOrEmpty(prevFoundAcc) && prevFoundAcc != MetaGame.meta.userData.uniqueId);

            // Sharing counts as on (1) when no preference has been stored.
            shareWrestlers.isOn = (PlayerPrefs.GetInt(ShareToFacebook.PREF_SHARE_WRESTLERS, 1) == 1);
            shareBelts.isOn = (PlayerPrefs.GetInt(ShareToFacebook.PREF_SHARE_BELTS, 1) == 1);
        }
        refreshing = false;
    }

    public void OnLogin()
    {
        MetaGame.meta.facebook.Login(delegate()
        {
        });
    }

    public void OnToggleShareWrestlers(bool on)
    {
        if (refreshing)
            return;

        PlayerPrefs.SetInt(ShareToFacebook.PREF_SHARE_WRESTLERS, (on ? 1 : 0));
    }

    public void OnToggleShareBelts(bool on)
    {
        if (refreshing)
            return;

        PlayerPrefs.SetInt(ShareToFacebook.PREF_SHARE_BELTS, (on ? 1 : 0));
    }

    public void OnVisitFacebook()
    {
        Application.OpenURL(FACEBOOK_URL);
    }

    /// <summary>
    /// Switches to the previously found account, then refreshes the tab whether or not the switch
    /// succeeded.
    /// </summary>
    public void OnRestore()
    {
        MetaGame.player.SwitchAccount(MetaGame.meta.facebook.GetPrevFoundAccount(), delegate(bool success)
        {
            // refresh
            Refresh();
        });
    }
}
