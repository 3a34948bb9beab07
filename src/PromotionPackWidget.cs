/*
 * Shows a countdown for the active promotion pack and opens the pack dialog when pressed. The
 * active pack is looked up on enable and again whenever the pack dialog reports a purchase or a
 * close. The background is shown only while a pack is active, and the label is refreshed about
 * once a second.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class PromotionPackWidget : MonoBehaviour
{
    public Text timeLeft;
    public GameObject background;

    private PromotionPackDef activePromotionPack;
    private float updateTimer = -1f;

    private void OnEnable()
    {
        UpdateActivatedPack();
        
        //for now dialog handles close logic
        PackDialog.onPurchase = OnPackDialogClosed;
        // Both callbacks are static fields set by assignment, so the most recently enabled widget
        // receives them.
        PackDialog.onClose = OnPackDialogClosed;
    }

    private void UpdateActivatedPack()
    {
        activePromotionPack = MetaGame.meta.GetActivePromotionPack();
        background.SetActive(activePromotionPack != null);
    }
    
    private void Update()
    {
        if (activePromotionPack == null)
            return;
        
        if (updateTimer > 0)
        {
            updateTimer -= Time.deltaTime;
            return;
        }
        // Because the timer starts at -1, the first frame draws at once; later refreshes wait one
        // second.
        updateTimer = 1f;
        
        TimeSpan timeDifference = PromotionPackDef.GetTimeLeftForPromotionPack(activePromotionPack);
        
        // Under a day, 2h 5m 9s shows as "02:05:09"; a longer time shows as, for example, "3D 4H
        // 12M", without seconds.
        if (timeDifference.Days == 0)
        {
            timeLeft.text = string.Format("{0:D2}:{1:D2}:{2:D2}", timeDifference.Hours, timeDifference.Minutes, timeDifference.Seconds);
        }
        else
        {
            timeLeft.text = string.Format("{0}D {1}H {2}M", timeDifference.Days, timeDifference.Hours, timeDifference.Minutes);
        }
        
        //deactivation on timer runs out
        if (timeDifference.TotalSeconds < 0)
        {
            timeLeft.text = string.Format("{0:D2}:{1:D2}:{2:D2}", 0,0,0);
            if (background.activeSelf)
                background.SetActive(false);
        }
    }

    public void OnPress()
    {
        PackDialog.promotionPack = activePromotionPack;
        UIAudio.instance.buttonPress.Play();
        MetaGame.screens.ShowDialog("PackDialog");
    }

    void OnPackDialogClosed()
    {
        UpdateActivatedPack();
    }
}
