using System;
using GaltaVan.Diagnostics;

namespace GaltaVan.Util
{
    /// <summary>
    /// A mini watchdog object that can be used to time certain tasks,
    /// and log a warning/error if a task seems to be going on too long.
    /// </summary>
    public class MiniWatchdog : IDisposable 
    {
        /// <summary>
        /// Creates mini watchdog that checks once per second if the watchdog has timed out
        /// </summary>
        /// <param name="timeout">Required time between reset calls.</param>
        /// <param name="details">Details logged if watchdog times out.</param>
        /// <param name="logger">Logger used for logging in case the watchdog timed out.</param>
        public MiniWatchdog(TimeSpan timeout, string details, ILogger logger)
            : this(timeout, details, logger, TimeSpan.FromSeconds(1))
        { }

        /// <summary>
        /// Creates mini watchdog that checks at the given interval if the watchdog has timed out
        /// </summary>
        /// <param name="timeout">Required time between reset calls.</param>
        /// <param name="details">Details logged if watchdog times out.</param>
        /// <param name="logger">Logger used for logging in case the watchdog timed out.</param>
        /// <param name="monitorInterval">The interval between timer monitoring ticks.</param>
        public MiniWatchdog(TimeSpan timeout, string details, ILogger logger, TimeSpan monitorInterval)
        {
            m_timeout = timeout;
            m_details = details;
            m_logger = logger;
            m_timeoutSeconds = timeout.TotalSeconds;

            // Timeouts under 120 seconds use the tick counter, and longer ones use system time.
            // Presumably this keeps tick wraparound from affecting long timeouts.
            m_useTickCount = timeout < TimeSpan.FromSeconds(120);
            m_timer = new VanillaTimer(new EventHandler(m_timer_Tick), monitorInterval);
            // The timer syncs on this object, the same object Reset locks, so ticks and resets
            // never overlap.
            m_timer.SyncRootObject = this;
            m_timer.Enabled = true;
        }

        private readonly TimeSpan m_timeout;
        private readonly string m_details;
        private readonly ILogger m_logger;
        private readonly bool m_useTickCount;
        private readonly double m_timeoutSeconds;

        private TickCount m_tickLastReset;
        private double m_timeLastReset;
        private bool m_hasTimeLastReset;
        private VanillaTimer m_timer;
        private int m_timeoutCounter;
        private bool m_hasLogged;

        /// <summary>
        /// Resets the watchdog.
        /// </summary>
        public void Reset()
        {
            lock (this)
            {
                if (this.m_useTickCount)
                {
                    TickCount tick = TickCount.Now;
                    this.m_tickLastReset = tick;
                }
                else
                {
                    double curTime = SystemTime.GetSystemDoubleTime();
                    this.m_timeLastReset = curTime;
                }
                this.m_hasTimeLastReset = true;
                this.m_timeoutCounter = 0;
                this.m_hasLogged = false;
            }
        }

        private void m_timer_Tick(object sender, EventArgs e)
        {
            lock (this)
            {
                // The first tick starts the clock if Reset was never called.
                if (!m_hasTimeLastReset)
                    Reset();

                if (m_hasLogged)
                    return;

                bool timedOut;
                if (m_useTickCount)
                {
                    TickCount curTick = TickCount.Now;
                    timedOut = (curTick - m_tickLastReset) > m_timeout;
                }
                else
                {
                    timedOut =
                        SystemTime.GetSystemDoubleTime() - m_timeLastReset >
                        m_timeoutSeconds;
                }

                if (timedOut)
                {
                    this.m_timeoutCounter++;
                    // The time-out must be seen on 10 ticks in a row before it is logged; at the
                    // default 1-second interval, that is about timeout plus 10 seconds.
                    if (m_timeoutCounter >= 10)
                    {
                        // Logged only once until the next Reset clears the flag.
                        this.m_hasLogged = true;
                        m_logger.Error("Watchdog timed out \"" + m_details + "\"");
                    }
                }
                else
                {
                    this.m_timeoutCounter = 0;
                }
            }
        }

        /// <summary>
        /// Stops the watchdog.
        /// </summary>
        public void Dispose()
        {
            // Only the timer is stopped. Reset can still be called but has no effect.
            this.m_timer.Enabled = false;
        }

    }

}
