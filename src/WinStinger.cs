/*
 * Shows the win banner and turns on only the winning team's label, hiding the other.
 */
using UnityEngine;

public class WinStinger : MonoBehaviour
{
    public GameObject team1Label;
    public GameObject team2Label;
    public void Show(bool team1Wins)
    {
        gameObject.SetActive(true);
        team1Label.SetActive(team1Wins);
        team2Label.SetActive(!team1Wins);
    }
}
