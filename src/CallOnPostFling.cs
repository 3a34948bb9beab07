/*
 * Holds a settable callback that is handed a completion action.
 */
using System;
using UnityEngine;

public class CallOnPostFling : MonoBehaviour {
    public Action<Action> onPostFling;
}
