using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

/// <summary>
/// Runs per-frame tasks, fixed-step tasks and timed events. It survives scene loads.
/// </summary>
public class Scheduler : SingletonComponent<Scheduler>
{
  // task stuff

  private List<Func<bool>> tasks;

  // fixed timing stuff

  private List<Func<bool>> fixedTimeTasks;

  // event stuff

  private SortedList<float, Action> scheduledEventsGameTime;
  /// <summary>
  /// Keyed by fire time, so index 0 is always the next event due.
  /// </summary>
  private SortedList<float, Action> scheduledEventsRealTime;
  
  // some time jumps when we change pause, which so far has only been to modal - time doesn't pass for stuff like physics, so an enemy might
  // be at their runDistance while the scheduled event happens, which means that the enemy is past the player. So we need a delta.
  private float delta = 0.0001f;

  #region MonoBehaviour
  protected override void Setup()
  {
    tasks = new List<Func<bool>>();
    fixedTimeTasks = new List<Func<bool>>();
    scheduledEventsGameTime = new SortedList<float, Action>();
    scheduledEventsRealTime = new SortedList<float, Action>();

    GameObject.DontDestroyOnLoad(this.gameObject);
  }

	/// <summary>
	/// A good place to do your fixed time rate stuff, uses of this should be few as possible really.. phsyics stuff
	/// and camera controller probably.
	/// </summary>
  void FixedUpdate()
  { 
    // call tasks until they declare themselves complete

    for (int i = fixedTimeTasks.Count - 1; i >= 0; i--) {
      try {
        if (!fixedTimeTasks[i]())
          fixedTimeTasks.RemoveAt(i);
      } catch (Exception e) {
        Debug.LogErrorf("Caught exception in task: {0} - stopping task", e);
        fixedTimeTasks.RemoveAt(i);
      }
    }

    // fire and delete events that have occurred

    while (scheduledEventsGameTime.Count > 0 && Time.time > scheduledEventsGameTime.Keys[0]) {
      Action action = scheduledEventsGameTime.Values[0];
      scheduledEventsGameTime.RemoveAt(0);
      action();
    }
  }

  void Update()
  {
    // call tasks until they declare themselves complete

    for (int i = tasks.Count - 1; i >= 0; i--) {
      try {
        if (!tasks[i]())
          tasks.RemoveAt(i);
      } catch (Exception e) {
        Debug.LogErrorf("Caught exception in task: {0} - stopping task", e);
        tasks.RemoveAt(i);
      }
    }

    // fire and delete events that have occurred

    while (scheduledEventsGameTime.Count > 0 && Time.time > scheduledEventsGameTime.Keys[0]) {
      Action action = scheduledEventsGameTime.Values[0];
      scheduledEventsGameTime.RemoveAt(0);
      action();
    }

    // Real-time events use unscaled time and keep firing while timeScale is 0.
    while (scheduledEventsRealTime.Count > 0 && Time.unscaledTime > scheduledEventsRealTime.Keys[0]) {
      Action action = scheduledEventsRealTime.Values[0];
      scheduledEventsRealTime.RemoveAt(0);
      action();
    }
  }

  #endregion

  #region Task Interface

  public void AddTask(Func<bool> task, bool fixedTime = false)
  {
    if (fixedTime) {
      fixedTimeTasks.Add(task);
    } else {
      tasks.Add(task);
    }
  }
	#endregion
	
  #region Event Interface

  public void ScheduleEvent(Action action, float time, bool realTime)
  {
    SortedList<float, Action> list = realTime ? scheduledEventsRealTime : scheduledEventsGameTime;

    // make sure we don't clobber some other event that has the exact same scheduled time
    while (list.ContainsKey(time)) {
      float next = time + delta;

      // it's possible this won't change time if it's too small, in this case we double delta until we see a change
      while (next == time) {
        delta *= 2;
        next = time + delta;
      }

      time = next;
    }

    // schedule the event
    list[time] = action;
  }

  #endregion


  #region Coroutine Support
  public void StartSchedulerCoroutine(IEnumerator coroutine) { StartCoroutine(coroutine); }
  #endregion

  // debug stuff

  [Button("Dump")]
  public bool debugDump;
  public void Dump()
  {
    Debug.Logf(this, "/({0}): Scheduler dump, gameTime={1}, fixedTime={2}, realTime={3}", this, Time.time, Time.fixedTime, Time.unscaledTime);
    Debug.Logf(this, "/({0}): Scheduler tasks count={1}", this, tasks.Count);
    for (int i = tasks.Count - 1; i >= 0; i--) {
      Debug.Logf(this, "/({0}): Scheduler tasks[i]={1}", this, tasks[i]);
    }

    Debug.Logf(this, "/({0}): Scheduler fixed tasks count={1}", this, fixedTimeTasks.Count);
    for (int i = fixedTimeTasks.Count - 1; i >= 0; i--) {
      Debug.Logf(this, "/({0}): Scheduler fixedTimeTasks[i]={1}", this, fixedTimeTasks[i]);
    }

    Debug.Logf(this, "/({0}): Scheduler scheduledEventsGameTime count={1}", this, scheduledEventsGameTime.Count);
    for (int i = 0; i < scheduledEventsGameTime.Count; i++) {
      Debug.Logf(this, "/({0}): Scheduler scheduledEventsGameTime[{1}]={2} ({3}.{4})", this, scheduledEventsGameTime.Keys[i], scheduledEventsGameTime.Values[i],
                 scheduledEventsGameTime.Values[i].Target, scheduledEventsGameTime.Values[i].Method.Name);
    }

    Debug.Logf(this, "/({0}): Scheduler scheduledEventsRealTime count={1}", this, scheduledEventsRealTime.Count);
    for (int i = 0; i < scheduledEventsRealTime.Count; i++) {
      Debug.Logf(this, "/({0}): Scheduler scheduledEventsRealTime[{1}]={2} ({3}.{4})", this, scheduledEventsRealTime.Keys[i], scheduledEventsRealTime.Values[i],
                 scheduledEventsRealTime.Values[i].Target, scheduledEventsRealTime.Values[i].Method.Name);
    }
  }
}
