/*
 * Holds scene references to a card image, a full-body wrestler and a wrestler card.
 */
using UnityEngine;
using UnityEngine.UI;

public class InspectInfo : MonoBehaviour {
    public Image cardImage;
    public FullBodyWrestler fullBodyWrestler;
    public WrestlerCard wrestlerCard;
}
