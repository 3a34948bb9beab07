/*
 * A debug menu for previewing wrestler info cards. Start builds one button per in-game character,
 * and the button handlers look a wrestler up by id or by partial character name, or screenshot
 * every definition in turn. A preview fills MetaGame.infoCardWrestlers through
 * InfoCardTabController with every tier and alignment of one character, then opens the "infocard"
 * tab.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class VisualiseMenu : MonoBehaviour
{
    public InputField wrestlerIdInput;
    public InputField characterNameInput;
    public RectTransform inGamePanel;
    public GameObject buttonTemplate;

    private void Start()
    {
        MetaGame.Create();

        var visited = new Dictionary<string, bool>();

        // Sorted by artists, so each character's button is built from its first definition in that
        // order, and visited then stops further buttons for the same character.
        foreach (var w in MetaGame.meta.wrestlers.Values.OrderBy(w => w.artists))
        {
            // artStatus is lowercased with its spaces removed, so "In Game" and "ingame" both
            // count.
            if (!visited.ContainsKey(w.character) && w.artStatus != null && w.artStatus.ToLower().Replace(" ", string.Empty) == "ingame")
            {
                visited[w.character] = true;

                var go = Instantiate(buttonTemplate);
                go.GetComponentInChildren<Text>().text = w.artists + " - " + w.character;
                var b = go.GetComponent<Button>();
                // Copies the loop variable so each listener keeps its own definition instead of
                // sharing one across iterations.
                var wdef = w;
                b.onClick.AddListener(new UnityEngine.Events.UnityAction(() => ShowAllCardsFor(wdef)));
                b.transform.SetParent(inGamePanel, false);
            }
        }
    }

    public string GetWrestlerId()
    {
        return wrestlerIdInput.text;
    }

    private void ShowAllCardsFor(WrestlerDef def)
    {
        MetaGame.infoCardWrestlers = new List<WrestlerCard>();
        // Each of tiers 0 to 5 is tried with every alignment, and combinations that have no
        // definition are skipped.
        var tiers = new[] {0, 1, 2, 3, 4, 5};
        foreach (var tier in tiers)
        {
            foreach (WrestlerAlignment alignment in Enum.GetValues(typeof(WrestlerAlignment)))
            {
                var def1 = WrestlerDef.FindByCharacter(def.character, tier, alignment);
                if (def1 != null)
                {
                    var wrestler = new WrestlerCard(null, def1);
                    InfoCardTabController.SetWrestler(wrestler);
                }
            }
        }
        MetaGame.screens.ShowTab("infocard");
    }

    public void VisualiseButtonPressed()
    {
        var id = GetWrestlerId();
        var def = WrestlerDef.FindById(id);
        if (def == null)
        {
            var cname = characterNameInput.text.ToLower();
            if (!string.IsNullOrEmpty(cname))
            {
                // Runs only when the id lookup failed. It takes the first definition, in the
                // dictionary's enumeration order, whose character contains the typed text ignoring
                // case.
                foreach (var defa in from pair in MetaGame.meta.wrestlers where pair.Value.character.ToLower().Contains(cname) select pair.Value)
                {
                    def = defa;
                    break;
                }
            }
        }

        if (def != null)
        {
            ShowAllCardsFor(def);
        }
    }

    public void DumpButtonPressed()
    {
        EventUtils.StartCoroutine(DumpWrestlers());
    }

    public IEnumerator DumpWrestlers()
    {
        foreach (var def in MetaGame.meta.wrestlers.Values)
        {
            var w = new WrestlerCard(null, def);
            bool done = false;
            InfoCardTabController.SetWrestler(w, go =>
            {
                EventUtils.CallAfter(0.1f, true, () =>
                {
                    Application.CaptureScreenshot("card-tier-" + def.tier + "-" + def.character + "-" + def.id + "-" + def.artists + ".png");
                    MetaGame.screens.LoadPreviousTab();
                    done = true;
                });
            });
            // Waits frame by frame until the screenshot callback has run, so cards are captured
            // one at a time.
            while (!done)
            {
                yield return null;
            }
        }
    }
}
