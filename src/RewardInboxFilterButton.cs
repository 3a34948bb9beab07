/*
 * Shows a filter's localized name and a "+N" new-message count, with the flag visible only when N
 * is above zero.
 */
using UnityEngine;
using UnityEngine.UI;
using Brameren;

public class RewardInboxFilterButton : MonoBehaviour {

    public Text filterName;
    public Text newMessageCount;
    public GameObject newMessageFlag;

    public void SetButton(string name, int newCount)
    {
        filterName.text = TextDef.Get(name);
        newMessageCount.text = string.Format("+{0}", newCount);
        newMessageFlag.SetActive(newCount > 0);
    }
}
