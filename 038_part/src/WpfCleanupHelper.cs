using System;
using System.Collections.Generic;
using System.Reflection;
using System.Security;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Data;
using System.Windows.Threading;

/// <summary>
/// Runs the WPF data binding cleanup on each live Dispatcher when the native profiler asks for it.
/// </summary>
public class WpfCleanupHelper
{
    /// <summary>
    /// MS.Internal.Data.DataBindEngine.Cleanup, obtained by reflection.
    /// </summary>
    static MethodInfo s_cleanupMethod;

    /// <summary>
    /// MS.Internal.Data.DataBindEngine._currentEngine, obtained by reflection.
    /// </summary>
    static FieldInfo s_currentEngineField;

    /// <summary>
    /// This is used to lock on the `_dispatchers` field before it is copied, and is copied which avoids holding a
    /// lock while cleaning up all Dispatchers.
    /// Obtained by reflection from System.Windows.Threading.Dispatcher.
    /// </summary>
    static FieldInfo s_lockField;
    
    /// <summary>
    /// System.Windows.Threading.Dispatcher._dispatchers, obtained by reflection.
    /// </summary>
    static FieldInfo s_dispatchersField;

    /// <summary>
    /// Cache a managed delegate which will be called when each Dispatcher's queue is processed.
    /// </summary>
    static CleanupDelegate s_cleanupDelegate;

    /// <summary>
    /// Set when each Dispatcher should be cleaned up
    /// </summary>
    static AutoResetEvent s_cleanupEvent;

    /// <summary>
    /// Set once cleanup is completed
    /// </summary>
    static ManualResetEvent s_cleanupFinishedEvent;

    /// <summary>
    /// Cache the number of Dispatchers that contribute to completion of `s_cleanupFinishedEvent`
    /// </summary>
    static int s_nPendingCleanups;

    /// <summary>
    /// Ensures that only a single instance of the wpf-cleanup-helper threads is created from a particular module.
    /// </summary>
    static int started;

    [SecuritySafeCritical]
    public static void Start()
    {
        // Only the first call proceeds; later calls return without creating a second worker thread
        // or another pair of events.
        if (Interlocked.CompareExchange(ref started, 1, 0) != 0)
            return ;

        try
        {
            var dispatcherType = typeof(Dispatcher);
            // With throwOnError false a missing type yields null, and Start then quietly does
            // nothing.
            var dataBindEngineType = typeof(Binding).Assembly.GetType("MS.Internal.Data.DataBindEngine", throwOnError: false);
            if (dataBindEngineType == null)
                return ;

            s_cleanupMethod = dataBindEngineType.GetMethod("Cleanup", BindingFlags.NonPublic | BindingFlags.Instance, null,
                Array.Empty<Type>(), null);
            s_currentEngineField = dataBindEngineType.GetField("_currentEngine", BindingFlags.NonPublic | BindingFlags.Static);
            s_lockField = dispatcherType.GetField("_globalLock", BindingFlags.NonPublic | BindingFlags.Static);
            s_dispatchersField = dispatcherType.GetField("_dispatchers", BindingFlags.NonPublic | BindingFlags.Static);
            
            // All four private members must resolve, otherwise no events are created and no thread
            // is started.
            if (s_cleanupMethod == null || s_currentEngineField == null || s_lockField == null || s_dispatchersField == null)
                return ;

            // The delegate is cached once so each cleanup round reuses it rather than allocating a
            // new one per Dispatcher.
            s_cleanupDelegate = DispatcherCleanup;
            s_cleanupEvent = new AutoResetEvent(false);
            s_cleanupFinishedEvent = new ManualResetEvent(false);

            // Hand both events to the native profiler callback.
            if (!SetWpfCleanupEventHandles(s_cleanupEvent.SafeWaitHandle, s_cleanupFinishedEvent.SafeWaitHandle))
                return ;

            new Thread(Run) {
                // A background thread, so this endless wait loop does not keep the process alive
                // at exit.
                IsBackground = true,
            }.Start();
        }
        catch(Exception)
        {}
    }

    /// <summary>
    /// This is the delegate that is invoked on Dispatcher threads. It cleans up the current data bind engine
    /// and then reports that this Dispatcher has finished.
    /// </summary>
    [SecurityCritical]
    private static void DispatcherCleanup()
    {
        try
        {
            var currentEngine = s_currentEngineField.GetValue(null);
            if (currentEngine != null)
                s_cleanupMethod.Invoke(currentEngine, null);
        }
        catch(Exception)
        {}

        // Runs even when the engine is null or Cleanup throws, so every queued callback decrements
        // the counter exactly once.
        NotifyCleanupFinished();
    }
    
    private static void NotifyCleanupFinished()
    {
        // Once all Dispatchers are cleaned up, this unblocks the profiler who is waiting on s_cleanupFinishedEvent.
        int nRemainingCleanups = Interlocked.Decrement(ref s_nPendingCleanups);
        // The call that brings the count to zero is the last one and releases the waiting
        // profiler.
        if (nRemainingCleanups == 0)
        {
            s_cleanupFinishedEvent.Set();
        } 
        else if (nRemainingCleanups < 0)
        {
            // A negative count means more notifications than were counted; it is clamped to zero
            // and the event is set so the waiter is not left blocked.
            Interlocked.CompareExchange(ref s_nPendingCleanups, 0, nRemainingCleanups);
            s_cleanupFinishedEvent.Set();
        }
    }

    /// <summary>
    /// Waits for the cleanup event, then begins cleanup on each live Dispatcher.
    /// </summary>
    [SecurityCritical]
    private static void Run()
    {
        try
        {
            while (true)
            {
                // AutoResetEvent resets itself, so each signal from the profiler starts exactly
                // one cleanup round.
                s_cleanupEvent.WaitOne();

                var lockObject = s_lockField.GetValue(null);
                // Both values are read before locking; the list is then copied under the same lock
                // object that guards it.
                var dispatchers = s_dispatchersField.GetValue(null) as System.Collections.Generic.List<WeakReference>;

                // Nothing to clean up if either field is not set.
                if (lockObject == null || dispatchers == null)
                    continue;

                // Copy all weak refs so the lock is not held while cleaning up.
                WeakReference[] dispatcherCopy;
                Monitor.Enter(lockObject);
                try
                {
                    dispatcherCopy = dispatchers.ToArray();
                }
                finally
                {
                    Monitor.Exit(lockObject);
                }
                // Reset counter to track number of invocations of s_cleanupDelegate which need to complete on Dispatchers before we continue.
                s_nPendingCleanups = dispatcherCopy.Length;
                if (dispatcherCopy.Length == 0)
                    s_cleanupFinishedEvent.Set();

                // When operations complete on each Dispatcher, the last one to call `NotifyCleanupFinished` will set `s_cleanupFinishedEvent`.
                for (int i = 0; i < dispatcherCopy.Length; ++i)
                {
                    var queuedCallbackForCurrentDispatcher = false;
                    if (dispatcherCopy[i].Target is Dispatcher dispatcher)
                    {
                        try
                        {
                            if (!dispatcher.HasShutdownStarted)
                            {
                                // Send priority places the cleanup ahead of other queued work on
                                // that Dispatcher.
                                dispatcher.BeginInvoke(DispatcherPriority.Send, s_cleanupDelegate);
                                queuedCallbackForCurrentDispatcher = true;
                            }
                        }
                        catch(Exception)
                        {}
                    }

                    // If we did not queue any callback (because the Dispatcher is unreachable, shutting down, or BeginInvoke threw),
                    // then we must notify that this Dispatcher is not being cleaned up by us.
                    if (!queuedCallbackForCurrentDispatcher)
                        NotifyCleanupFinished();
                }
            }
        }
        catch(Exception)
        {
        }
    }

    /// <summary>
    /// Passes the cleanup and cleanup-finished event handles to the native profiler callback.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [DllImport("ProfilerCallback")]
    [return: MarshalAs(UnmanagedType.I1)]
    static extern bool SetWpfCleanupEventHandles(SafeHandle hWpfCleanupEvent, SafeHandle hWpfCleanupFinishedEvent);

    private delegate void CleanupDelegate();
}
