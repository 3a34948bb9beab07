/*
 * Lists belts in one of three modes, set through static fields before the screen is shown: every
 * belt definition, the player's belts for picking one, or a default view. The default view shows
 * belts worn by the player's wrestlers, followed by unworn belts. Picks go through onSelected,
 * optionally after a confirmation popup, and leaving pick mode with back reports null. OnDisable
 * resets the filter and mode flags, so callers set them again before each showing.
 */
using UnityEngine;
using System;

public class BeltsOverview : MonoBehaviour
{
    public delegate void OnSelectedCallback(BeltDef def);
    
    /// <summary>
    /// Starts as an empty handler, so it can be called without a null check.
    /// </summary>
    public static OnSelectedCallback onSelected = (BeltDef def) => { };

    public Transform list;
    public BeltItem beltTemplate;
    public ScreenHelper screenHelper;
    public PopupDialog popup;

    /// <summary>
    /// When set, only the unworn player belts that pass it are listed; worn belts and defs-mode
    /// belts are not filtered.
    /// </summary>
    public static Predicate<BeltDef> filterBelts;

    public static bool selectionMode = false;
    public static bool defsMode = false;

    /// <summary>
    /// Unlike the other flags, this one is not reset on disable.
    /// </summary>
    public static bool confirmSelection = false;
    
    void Start()
    {
        filterBelts = null;
        screenHelper.onBackButton = OnBack;
        MetaGame.Create();
    }

    void OnEnable()
    {
        ClearList(list, beltTemplate);
        popup.gameObject.SetActive(false);

        if (defsMode)
        {
            foreach (var pair in MetaGame.meta.belts)
            {
                CreateItem(list, pair.Value, beltTemplate);
            }
        }
        else
        {
            if (!selectionMode)
            {
                foreach (WrestlerCard card in MetaGame.player.wrestlers)
                {
                    if (card.belt != null)
                    {
                        // Worn belts carry their wrestler, so the row shows the holder and can
                        // open that wrestler's info card.
                        CreateItem(list, card.belt, beltTemplate, card);
                    }
                }
            }

            for (int i = 0; i < MetaGame.player.belts.Count; i++)
            {
                BeltDef def = MetaGame.player.belts[i];

                if (filterBelts == null || filterBelts(def))
                {
                    CreateItem(list, def, beltTemplate);
                }   
            }
        }
    }

    void OnDisable()
    {
        filterBelts = null;
        selectionMode = false;
        defsMode = false;
    }

    void ClearList(Transform list, BeltItem template)
    {
        template.gameObject.SetActive(false);
        foreach (Transform card in list)
        {
            BeltItem item = card.GetComponent<BeltItem>();
            if (item != null && item != template)
            {
                // Hidden first because Destroy only takes effect at the end of the frame, and the
                // new rows are built in the same frame.
                card.gameObject.SetActive(false);
                Destroy(card.gameObject);
            }
        }
    }

    void CreateItem(Transform root, BeltDef def, BeltItem template, WrestlerCard w = null)
    {
        BeltItem card = Instantiate<BeltItem>(template);
        card.transform.SetParent(root, false);

        card.SetBelt(def, w);

        card.gameObject.SetActive(true);
    }
    
    public void OnClick (BeltItem item)
	{
        if(selectionMode || defsMode)
		{
             OnSelected (item);
		} 
		else
		{
			// Rows for unworn belts have no selected card, so clicking them in the default view
			// does nothing.
			if(item.wrestlerContainer.selectedCard != null)
			{
				InfoCardTabController.SetWrestler (item.wrestlerContainer.selectedCard);
				MetaGame.screens.ShowTab ("infocard");
            }
		}
    }

	public void OnSelected(BeltItem item)
	{
		if(!confirmSelection)
		{
            onSelected(item.beltDef);
		}
		else
		{
			popup.Show(TextDef.Get ("confirmequipbelttitle"), TextDef.Get ("confirmequipbelttext"), () => 
			{
                onSelected(item.beltDef);
            }, () => 
			{
                // Declining the confirmation leaves the screen as if back were pressed.
                OnBack();
            });
		}
    }

    void OnBack()
    {
        if (selectionMode)
        {
            // Tells the caller in pick mode that nothing was chosen.
            onSelected(null);
        }

        UIAudio.instance.buttonPress.Play();
        MetaGame.screens.LoadPreviousTab();
    }
}
