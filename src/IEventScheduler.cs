/*
 * Defers an action by a delay, with a flag for real time.
 */
using System;
using UnityEngine;

public interface IEventScheduler {
	void CallAfter(float delay, bool realTime, Action action);
}
