/*
 * Wraps the Scheduler singleton in static helpers: delayed actions become time-keyed events, and
 * per-frame work becomes tasks that Scheduler reruns every Update (or FixedUpdate for the Fixed
 * variants) until they return false. The Until variants negate the predicate, so their task stops
 * once it returns true. CallNextFrame and CallWhen are one-shot tasks built the same way.
 * MultiComplete counts down finished jobs and fires its callback at zero.
 */
using System;
using System.Collections;
using UnityEngine;

public class EventUtils
{
  // syntax sugar

  private static EventScheduler _eventScheduler;

  public static IEventScheduler eventScheduler
  {
    get
    {
      // Created on first access and then reused; its CallAfter only forwards to the static
      // CallAfter.
      if (_eventScheduler == null) {
        _eventScheduler = new EventScheduler();
      }

      return _eventScheduler;
    }
  }

  public class EventScheduler : IEventScheduler
  {
    public void CallAfter(float delaySeconds, bool realTime, Action action)
    {
      EventUtils.CallAfter(delaySeconds, realTime, action);
    }
  }

  public static void CallAfter(float delaySeconds, bool realTime, Action action)
  {
    // The due time is the current clock plus the delay, read from unscaled time when realTime is
    // set so a zero timeScale does not hold it back; Scheduler fires it on the first Update where
    // that clock is strictly greater.
    Scheduler.instance.ScheduleEvent(action, (realTime ? Time.unscaledTime : Time.time) + delaySeconds, realTime);
  }
  
  public static void CallNextFrame(Action action) {
    EventUtils.CallUntilFalse(() => {
      action();
      return false;
    });
  }

  public static void CallUntilFalse(Func<bool> task) {
    Scheduler.instance.AddTask(task);
  }

  public static void CallUntil(Func<bool> task) {
    Scheduler.instance.AddTask(
      () => {
        return !task();
      });
  }

  public static void CallWhile(Func<bool> task) {
    EventUtils.CallUntilFalse(task);
  }

  public static void FixedCallUntilFalse(Func<bool> task) {
    Scheduler.instance.AddTask(task, true);
  }

  public static void FixedCallUntil(Func<bool> task) {
    Scheduler.instance.AddTask(
      () => {
        return !task();
      }, true);
  }

  public static void FixedCallWhile(Func<bool> task) {
    EventUtils.FixedCallUntilFalse(task);
  }

  public static void CallWhen(Func<bool> condition, Action task) {
    EventUtils.CallUntilFalse(() => {
      if (condition()) {
        task();
        return false;
      }
      
      return true;
    });
  }

  // MultiComplete: helper to trigger on complete when multiple independent events have completed
  public struct MultiComplete
  {
    public int numToComplete;
    public Action onComplete;

    public MultiComplete(int numToComplete, Action onComplete)
    {
      this.onComplete = onComplete;
      this.numToComplete = numToComplete;
    }

    public void AddOneToComplete()
    {
      numToComplete++;
    }

    public void CompleteOne()
    {
      // Fires only on the exact step to zero: starting at 2, the second CompleteOne calls
      // onComplete and a third goes to -1 silently; as a struct, each copy keeps its own count.
      if (--numToComplete == 0) {
        onComplete();
      }
    }
  }

  public static void StartCoroutine(IEnumerator coroutine) {
    Scheduler.instance.StartSchedulerCoroutine(coroutine);
  }
}
