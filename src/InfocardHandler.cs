/*
 * Opens an info card for a wrestler once the pointer has been held down long enough. Pointer
 * events set a flag and restart a countdown. Update counts it down each frame while long presses
 * are allowed, and when it drops below zero the card is taken from the first linked source that
 * has one and the "infocard" tab is shown. If a static list was filled through AddWrestler, it is
 * passed to the tab so the player can page through those wrestlers, and it is cleared once the tab
 * has loaded.
 */
using UnityEngine;
using UnityEngine.EventSystems;

class InfocardHandler : MonoBehaviour, IPointerDownHandler, IPointerUpHandler {
    public WrestlerContainer    wrestlerContainer;
    public PickWrestlerAvatarButton wrestlerAvatarButton;
    public FullBodyWrestler     fullBodyWrestler;

    public static System.Collections.Generic.List<WrestlerCard> wrestlers = null;

    /// <summary>
    /// Seconds the pointer must stay down before the card opens.
    /// </summary>
    float   waitTime = 0.3f;
    bool    haveTouch = false;
    float   currentTime = 0f;

    static InfoCard.Callback te;

    public void OnPointerDown(PointerEventData eventData) {
        haveTouch = true;

        // Each new press restarts the full wait, so a release followed by another press cannot
        // carry over time from the earlier press.
        currentTime = waitTime;
    }

    public void OnPointerUp(PointerEventData eventData) {
        haveTouch = false;
    }

    /// <summary>
    /// Creates the list on first use; it is static, so every handler adds to and reads from the
    /// same list.
    /// </summary>
    public static void AddWrestler(WrestlerCard w) {
        if (wrestlers == null) {
            wrestlers = new System.Collections.Generic.List<WrestlerCard>();
        }

        wrestlers.Add(w);
    }

    void Update () {
        if (haveTouch &&
            currentTime > 0 && 
            TutorialScreen.instance.AllowLongPresses()) {

            currentTime -= Time.deltaTime;

            // Fires once per press: currentTime is now negative, so the currentTime > 0 check
            // blocks further calls until the next press resets it. For example, 0.3 seconds at
            // 0.016 seconds per frame goes below zero on the 19th frame.
            if (currentTime < 0) {
                OnOpenInfoCard();
            }
        }
    }

    void OnOpenInfoCard() {
        if (GetCard() != null) {
            InfoCard.wrestlerCard = GetCard();

            InfoCard.callback = () => {
                MetaGame.screens.CloseScreen();
            };

            InfoCardTabController.selectedTab = InfoCardTabController.TabType.None;

            MetaGame.screens.ShowTab("infocard", (GameObject go) => {
                if (wrestlers != null) {
                    InfoCardTabController.SetWrestlers(wrestlers, GetCard(), PickWrestlerFilter.Filter.None, false);
                }
                else {
                    InfoCardTabController.SetWrestler(GetCard());
                }
                
                // Cleared inside the tab callback so a later card does not reuse this list.
                wrestlers = null;
            }, false, true);
        }
    }

    /// <summary>
    /// Checks the sources in a fixed priority order: the container's selected card, then the avatar
    /// button, then the full-body wrestler. Returns null when none of them has a card.
    /// </summary>
    WrestlerCard GetCard() {
        if (wrestlerContainer != null && wrestlerContainer.selectedCard != null) {
            return wrestlerContainer.selectedCard;
        }

        if (wrestlerAvatarButton != null && wrestlerAvatarButton.wrestler != null) {
            return wrestlerAvatarButton.wrestler;
        }

        if (fullBodyWrestler != null && fullBodyWrestler.wrestler != null) {
            return fullBodyWrestler.wrestler;
        }

        return null;
    }
}
