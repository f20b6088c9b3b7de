using System;
using System.Collections;
using System.Globalization;
using System.Threading;

namespace GaltaVan.Util {
  /// <summary>
  /// Use this class wherever timer events must be scheduled, to avoid 
  /// too many threads at once. 
  /// This class manages scheduling of Timer events so they never run at the same time.
  /// It creates one thread that manages all scheduling. 
  /// Hence event handlers belonging to this class should use as little time as possible.
  /// </summary>
  public class TimerScheduler {
    // Time before next event is invoked, to make sure we don't miss it.
    const double WaitMargin = 0.001;

    /// <summary>
    /// The standard instance of a scheduler, where all timer events should be added.
    /// </summary>
    public static readonly TimerScheduler Default;

    /// <summary>
    /// The standard instance of a low priority scheduler, where all timer events should be added.
    /// </summary>
    public static readonly TimerScheduler LowPriority;

    /// <summary>
    /// LowPriority is created here too, so both scheduler threads are named before the first timer
    /// is added. Only Default runs at normal priority.
    /// </summary>
    static TimerScheduler() {
      Default = new TimerScheduler();
      LowPriority = new TimerScheduler(ThreadPriority.Lowest);
      Default.Name = "Default";
      LowPriority.Name = "Low priority";
    }

    /// <summary>
    /// Define a new TimerScheduler with normal priority.
    /// </summary>
    public TimerScheduler() : this(ThreadPriority.Normal) {}

    /// <summary>
    /// Holds TimerData entries in the order they were added. RemoveTimer and GetSyncObject search
    /// it from the end, so the latest match for a handler wins.
    /// </summary>
    ArrayList timers = new ArrayList();                             // TimerData list
    private bool isEnabled;
    /// <summary>
    /// Sentinel head of the schedule list. The real links follow it in ascending timeNextEvent, so
    /// the first one after the head is always the next event due.
    /// </summary>
    Link scheduleHead = new Link();
    // Must define a base time, since DateTime wraps around 31.12.9999. 
    DateTime baseTime = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1, CultureInfo.InvariantCulture.Calendar));
    /// <summary>
    /// Largest time returned so far. GetDoubleTime never returns less than this, so the schedule
    /// only moves forward.
    /// </summary>
    double lastSystemTime;
    private ThreadPriority m_threadPriority;

    /// <summary>
    /// Define a new TimerScheduler.
    /// </summary>
    /// <param name="threadPriority">The priority of the scheduler thread</param>
    public TimerScheduler(ThreadPriority threadPriority) {
      m_threadPriority = threadPriority;
    }

    /// <summary>
    /// An object used to block concurrent access to all methods of the TimerScheduler.
    /// </summary>
    public object SyncRoot { get { return this; } }

    /// <summary>
    /// Name of the scheduler, used to name its thread.
    /// </summary>
    private string name;
    public string Name { get { return name; } set { name = value; } }

    /// <summary>
    /// Starts the thread only if it is not running. Run clears isEnabled under the same lock just
    /// before it exits, so a timer added at that moment starts a fresh thread.
    /// </summary>
    private void MakeSureThreadIsRunning() {
      lock (this) {
        if (isEnabled)
          return;
        isEnabled = true;
        ThreadEx thread = new ThreadEx(new ThreadStart(Run));
        if (name != null)
          thread.Name = "Scheduler \"" + name + "\"";
        else
          thread.Name = "Scheduler <unnamed>";
        thread.Start();
      }
    }

    /// <summary>
    /// Calculate the current time in seconds since the start of the TimerScheduler in double precision.
    /// </summary>
    private double GetDoubleTime() {
      lock (this) {
        DateTime now = DateTime.UtcNow;
        TimeSpan offsetFromBaseTime = now - baseTime;
        double time = offsetFromBaseTime.Ticks / 1e7;      // In seconds
        // If the clock steps back, baseTime is shifted back by the same amount. For example, with
        // lastSystemTime 100 and a reading of 95, baseTime moves 5 s earlier, so later readings
        // continue from 100.
        if (time < lastSystemTime) {                      // It seems to happen that the system clock is moved bask somehow
          baseTime -= TimeSpan.FromSeconds(lastSystemTime - time);
          time = lastSystemTime;                          // Resume from last value
        }
        return (lastSystemTime = time);
      }
    }

    /// <summary>
    /// All Link operations must occur within a lock.
    /// Insert a Link in scheduled order in the linked list.
    /// </summary>
    private void InsertTimerLink(Link link) {
      // Walks past every link due at or before t, so links with equal times keep their insertion
      // order (FIFO).
      Link prev = scheduleHead;
      Link next = prev.next;
      double t = link.timeNextEvent;
      while (next != null && next.timeNextEvent <= t) {
        prev = next;
        next = prev.next;
      }
      // Insert between prev and next
      Link successor = prev.next;
      link.next = successor;
      link.prev = prev;
      prev.next = link;
      if (successor != null) {
        successor.prev = link;
      }
      link.isLinked = true;
    }

    /// <summary>
    /// Links are removed from the linked list prior to event generation.
    /// All Link operations must occur within a lock.
    /// </summary>
    private void RemoveTimerLink(Link link) {
      // The caller must hold the lock, and the link must be in the list. prev is never null here
      // because the sentinel head always comes first.
      link.isLinked = false;
      Link prev = link.prev;
      Link successor = link.next;
      prev.next = successor;
      if (successor != null)
        successor.prev = prev;
      link.prev = null;
      link.next = null;
    }

    /// <summary>
    /// Add a timer to the scheduler, specifying whether its first event should happen instantly or after one interval.
    /// </summary>
    public void AddTimer(EventHandler timerEventHandler, TimeSpan interval, bool snappyStart) {
      lock (this) {
        TimerData timer = new TimerData(timerEventHandler, interval.TotalSeconds);
        timers.Add(timer);
        // Times are in seconds since baseTime. With snappyStart the event is due at once;
        // otherwise it is due one interval later.
        double timeNextEvent = GetDoubleTime() + (snappyStart ? 0.0 : timer.interval);
        timer.link.timeNextEvent = timeNextEvent;
        InsertTimerLink(timer.link);
        MakeSureThreadIsRunning();
        // Wakes Run so it can recompute its wait in case the new link is now the earliest.
        Monitor.PulseAll(this);
      }
    }

    /// <summary>
    /// Add a timer to the scheduler.
    /// </summary>
    public void AddTimer(EventHandler timerEventHandler, TimeSpan interval) {
      AddTimer(timerEventHandler, interval, false);
    }

    /// <summary>
    /// Remove a timer from the scheduler.
    /// </summary>
    public void RemoveTimer(EventHandler timerEventHandler) {
      TimerData removedTimer = null;
      lock (this) {
        int n = timers.Count;
        // Removes only the newest entry whose handler is equal. Delegates are compared by target
        // and method, so a new delegate wrapping the same method matches.
        while (--n >= 0) {
          TimerData timer = (TimerData)timers[n];
          if (timer.eventHandler.Equals(timerEventHandler)) {
            timer.isValid = false;                          // To signal that removal was succesful
            timers.RemoveAt(n);
            if (timer.link.isLinked)
              RemoveTimerLink(timer.link);
            Monitor.PulseAll(this);
            removedTimer = timer;
            break;
          }
        }
      }
      // Wait until the timer event handler is done. A timer event handler may have been called after RemoveTimer was called;
      // thereby the caller of RemoveTimer will not be informed nd may terminate execution before the event handler is done.
      if (removedTimer != null) {
        // Taking and releasing the timer's monitor waits for any handler call in progress on the
        // scheduler thread. If the handler itself calls RemoveTimer on that thread, the monitor is
        // re-entrant, so there is no deadlock.
        lock (removedTimer) {
        }
      }
    }

    /// <summary>
    /// Get the object which is used to synchronize calls to the event with the given eventHandler.
    /// </summary>
    public object GetSyncObject(EventHandler timerEventHandler) {
      lock (this) {
        int n = timers.Count;
        while (--n >= 0) {
          TimerData timer = (TimerData)timers[n];
          if (timer.eventHandler.Equals(timerEventHandler))
            return timer;
        }
      }
      return null;
    }

    /// <summary>
    /// This method does the scheduling and event generation.
    /// It runs in a separate thread.
    /// </summary>
    private void Run() {
      // The thread exits when the list is empty. The next AddTimer starts a new one.
      while (true) {
        Link delayedLink = null;              // If non-null, this indicates that an event must be generated
        lock (this) {
          Link link = scheduleHead.next;
          if (link == null) {
            isEnabled = false;
            break;                  // Exit thread
          } else {
            // Check whether there is a timer particular timer event
            double time = GetDoubleTime();
            double waitTime = link.timeNextEvent - time;
            if (waitTime > 0.0) {
              // Wait returns early on PulseAll from AddTimer or RemoveTimer. The margin makes sure
              // the event is due when the loop checks again.
              Monitor.Wait(this, TimeSpan.FromSeconds(waitTime + WaitMargin));
            } else {
              // Yes, timer event should take place: remove it from the delay queue and generate it later
              RemoveTimerLink(link);
              delayedLink = link;
            }
          }
        }
        if (delayedLink != null) {        // We must generate an event
          bool badEventHandler = false;   // Do we get an exception from the event handler?
          // The handler runs outside the scheduler lock, so other threads can add or remove timers
          // during the call. Only one call per timer can run at a time.
          lock (delayedLink.timer) {
            if (delayedLink.timer.isValid) {
              try {
                delayedLink.timer.eventHandler(this, EventArgs.Empty);
              } catch (Exception e) {
                Unexpected.exception(e);
                badEventHandler = true;
                // Clearing isValid before RemoveTimer makes sure the link is not rescheduled
                // below.
                delayedLink.timer.isValid = false;
              }
            }
          }
          if (badEventHandler)
            RemoveTimer(delayedLink.timer.eventHandler);
          lock (this) {
            // Schedule next time only if it was not removed by bad event handler
            if (delayedLink.timer.isValid) {
              // The next event is timed from when the handler finished, not from when it was due.
              // Intervals therefore drift by the handler's run time.
              delayedLink.timeNextEvent = GetDoubleTime() + delayedLink.timer.interval;
              InsertTimerLink(delayedLink);
            }
          }
        }
      }
    }

    private class TimerData {
      internal EventHandler eventHandler;
      internal double interval;
      internal Link link = new Link();
      internal bool isValid = true;     // Set to false when timer is removed (under protection of TimerData's monitor lock)
      internal TimerData(EventHandler eventHandler, double interval) {
        this.eventHandler = eventHandler;
        this.interval = interval;
        link.timer = this;
      }
    }

    private class Link {
      internal TimerData timer;
      internal double timeNextEvent;
      internal Link prev;
      internal Link next;
      internal bool isLinked;
    }
  }

}
