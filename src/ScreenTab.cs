/*
 * Marks a tab root for destruction once another tab is shown.
 */
using UnityEngine;

internal class ScreenTab : MonoBehaviour
{
    public bool unloadOnHide;
}
