using System;
using System.Threading;

namespace GaltaVan.Util {
  /// <summary>
  /// A standard timer, but with a useful property: it uses a global TimerScheduler to optimize thread usage.
  /// If there are many timers, they are all scheduled by a common scheduler. Hence any Tick event handler 
  /// must use as little time as possible.
  /// </summary>
  public class ScheduledTimer : ITimer {
    /// <summary>
    /// Uses the shared Default scheduler unless a constructor or the Scheduler property sets
    /// another.
    /// </summary>
    private TimerScheduler scheduler = TimerScheduler.Default;
    private int msInterval = 1000;
    private bool snappyStart = false;
    private bool isEnabled;
    private object localSyncRoot = new object();
    private event EventHandler TickReal;

    /// <summary>
    /// Tick event. Use add/remove of events instead of += and -=, to ensure that no events are created during the delegate chain updates.
    /// </summary>
    public event EventHandler Tick {
      // The handler list can change only while the timer is stopped, so Scheduler_Tick never reads
      // it in the middle of an update.
      add {
        lock (localSyncRoot) {
          if (isEnabled)
            throw new InvalidOperationException("Cannot add events while timer is running");
          TickReal += value;
        }
      }
      remove {
        lock (localSyncRoot) {
          if (isEnabled)
            throw new InvalidOperationException("Cannot add events while timer is running");
          TickReal -= value;
        }
      }
    }

    /// <summary>
    /// Define a new instance of ScheduledTimer, which uses the Default scheduler.
    /// </summary>
    public ScheduledTimer() {
    }

    /// <summary>
    /// Define a new instance on a given scheduler.
    /// </summary>
    public ScheduledTimer(TimerScheduler scheduler) {
      this.scheduler = scheduler;
    }

    /// <summary>
    /// Define a new instance which will call an event handler at a given millisecond interval.
    /// </summary>
    public ScheduledTimer(EventHandler eventHandler, int msInterval) : this(TimerScheduler.Default, eventHandler, msInterval) {}

    /// <summary>
    /// Define a new instance which will call an event handler at a given interval.
    /// </summary>
    public ScheduledTimer(EventHandler eventHandler, TimeSpan interval) : this(eventHandler, (int)interval.TotalMilliseconds) { }

    /// <summary>
    /// Define a new instance on a given scheduler, which will call an event handler at a given millisecont interval.
    /// </summary>
    public ScheduledTimer(TimerScheduler scheduler, EventHandler eventHandler, int msInterval) {
      this.scheduler = scheduler;
      this.msInterval = msInterval;
      Tick += eventHandler;
    }

    /// <summary>
    /// Define a new instance on a given scheduler, which will call an event handler at a given interval.
    /// </summary>
    public ScheduledTimer(TimerScheduler scheduler, EventHandler eventHandler, TimeSpan interval) : this(scheduler, eventHandler, (int)interval.TotalMilliseconds) { }

    /// <summary>
    /// Is this timer currently running?
    /// </summary>
    public bool Enabled {
      get 
      {
        lock(localSyncRoot)
          return isEnabled; 
      }
      set {
        lock (localSyncRoot) {
          if (isEnabled == value)
            // Already in this state; ignore call
            return;
          isEnabled = value;
          if (isEnabled) {
            // A fresh delegate for the same method and target is used to add and to remove, so the
            // scheduler's Equals test matches it.
            scheduler.AddTimer(new EventHandler(Scheduler_Tick), TimeSpan.FromMilliseconds(msInterval), snappyStart);
          }
          else
            scheduler.RemoveTimer(new EventHandler(Scheduler_Tick));
        }
      }
    }

    /// <summary>
    /// Timer tick interval in milliseconds.
    /// Cannot be changed while the timer is running.
    /// </summary>
    public int Interval {
      get {
        lock (localSyncRoot)
          return msInterval;
      }
      set {
        lock (localSyncRoot) {
          if (isEnabled)
            throw new InvalidOperationException("Cannot change interval while timer is running");
          if (value <= 0)
            throw new ArgumentException("Interval must be positive");
          msInterval = value;
        }
      }
    }

    /// <summary>
    /// Timer scheduler which should be used by this timer. Must not be null.
    /// Cannot be changed while the timer is running.
    /// </summary>
    public TimerScheduler Scheduler {
      get { return scheduler; }
      set {
        lock (localSyncRoot) {
          if (isEnabled)
            throw new InvalidOperationException("Cannot change scheduler while timer is running");
          if (value == null)
            throw new ArgumentNullException("Scheduler must not be null");
          scheduler = value;
        }
      }
    }

    /// <summary>
    /// If true, the first timer event happens at once instead of after one interval.
    /// </summary>
    public bool SnappyStart {
      get {
        return snappyStart;
      }
      set {
        lock (localSyncRoot) {
          if (isEnabled)
            throw new InvalidOperationException("Cannot change snappyStart while timer is running");
          snappyStart = value;
        }
      }
    }

    /// <summary>
    /// Equivalent to setting the Enabled property to true.
    /// </summary>
    public void Start() {
      Enabled = true;
    }

    /// <summary>
    /// Equivalent to setting the Enabled property to false.
    /// </summary>
    public void Stop() {
      Enabled = false;
    }

    private void Scheduler_Tick(object source, EventArgs e) {
      try {
        EventHandler handler = TickReal;
        if (handler != null)
          handler(this, EventArgs.Empty);
      } catch (Exception exception) {
        Unexpected.exception(exception);
        // Any exception from a Tick handler stops this timer. The scheduler then removes the timer
        // from inside its own callback.
        Enabled = false;
      }
    }
  }
}
