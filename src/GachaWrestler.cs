/*
 * Represents one unrevealed slot on the selection screen. It holds a pulled card, shows a
 * silhouette and a glow for the card's tier, and reports taps to its owner through two callbacks.
 * The first tap selects the slot and raises the selection callback; a tap while selected deselects
 * it and raises the confirm callback. ClearWrestler empties and hides the slot, and isRevealed
 * reports that emptiness.
 */
using UnityEngine;

public class GachaWrestler : MonoBehaviour
{
    public GameObject[] tierGlowsMale;
    public GameObject[] tierGlowsFemale;
    public GameObject maleSilhouette;
    public GameObject femaleSilhouette;
    public Animator animator;

    WrestlerCard currentWrestler;
    public delegate void Callback(GachaWrestler gw, WrestlerCard w);
    public Callback selectionConfirmedCallback;

    public delegate void SelectionCallback(GachaWrestler gw);
    public SelectionCallback selectionCallback;

    bool selected =false;

    internal bool isRevealed
    {
        get
        {
            return currentWrestler == null;
        }
    }

    public void SetWrestler(WrestlerCard w, SelectionCallback selection, Callback selectionConfirm)
    {
        DisableAllTierGlows();
        currentWrestler = w;
        selectionConfirmedCallback = selectionConfirm;
        selectionCallback = selection;
        EnableGlowForTier(true, currentWrestler.def.tier);

        // Any infoGender other than "M" uses the female silhouette, and EnableGlowForTier picks
        // the female glow set the same way.
        maleSilhouette.SetActive(w.def.infoGender == "M");
        femaleSilhouette.SetActive(w.def.infoGender == "M" ? false : true);
    }

    public void OnClick()
    {
        if (selected)
        {
            OnDeselection();
            if (selectionConfirmedCallback != null)
            {
                selectionConfirmedCallback(this, currentWrestler);
            }
        }
        else
        {
            OnSelection();
        }
    }

    public void OnConfirmSelection()
    {
        if (selected == false) return;
        if (selectionConfirmedCallback != null)
        {
            selectionConfirmedCallback(this, currentWrestler);
        }
    }

    public void OnSelection()
    {
        selected = true;
        animator.SetBool("selected", selected);
        if (selectionCallback != null)
        {
            selectionCallback(this);
        }
    }

    private void OnDeselection()
    {
        selected = false;
        // The animator is only updated while the object is active.
        if (gameObject.activeSelf)
        {
            animator.SetBool("selected", selected);
        }
    }

    public void Deselect()
    {
        if (selected)
        {
            OnDeselection();
        }
    }

    /// <summary>
    /// When the app resumes from a pause, a selected slot is deselected without confirming.
    /// </summary>
    void OnApplicationPause(bool pause)
    {
        if (!pause && selected)
        {
            Deselect();
        }
    }

    void DisableAllTierGlows()
    {
        for (int i = 0; i < tierGlowsMale.Length; i++)
        {
            tierGlowsMale[i].SetActive(false);
        }

        for (int i = 0; i < tierGlowsFemale.Length; i++)
        {
            tierGlowsFemale[i].SetActive(false);
        }
    }

    /// <summary>
    /// Glow arrays are indexed by tier minus one, so tier 1 uses element 0.
    /// </summary>
    void EnableGlowForTier(bool enabled, int tier)
    {
        if (currentWrestler.def.infoGender == "M")
        {
            tierGlowsMale[tier - 1].SetActive(enabled);
        }
        else
        {
            tierGlowsFemale[tier - 1].SetActive(enabled);
        }
    }

    public void ClearWrestler()
    {
        currentWrestler = null;
        gameObject.SetActive(false);
    }
}
