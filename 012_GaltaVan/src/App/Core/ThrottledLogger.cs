using System;
using System.Collections;
using System.Threading;

using System.Runtime.CompilerServices;

using GaltaVan.Diagnostics;
using GaltaVan.Util;

namespace App.Core {
    /// <summary> Wraps a logger to avoid log-spamming: repeated messages are
    /// counted and reported periodically.
    /// 
    /// </summary>	
    public class ThrottledLogger : ILogger {
        /// <summary>
        /// Guards every logger's map and the shared logger list; the flusher and all Log calls
        /// serialize on it.
        /// </summary>
        static object padlock = new Object();
        /// <summary>
        /// Loggers are added but never removed, so each stays reachable and is flushed for the life
        /// of the process.
        /// </summary>
        static ArrayList loggerList = new ArrayList();
        /// <summary>
        /// Separate monitor used only to wake the flusher, so waiting never holds padlock.
        /// </summary>
        static object flusherSignal = new Object();
        static bool shutdownRequested;
        bool validStat;
        DateTime lastStat;

        private enum LogLevel {
            Debug,
            Info,
            Warn,
            Error,
            Fatal
        }

        private sealed class ReportKey {
            private object message;
            private LogLevel level;

            internal ReportKey() {

            }

            internal ReportKey(Object msg, LogLevel lvl) {
                message = msg;
                level = lvl;
            }

            internal void Assign(Object msg, LogLevel lvl) {
                message = msg;
                level = lvl;
            }

            public override int GetHashCode() {
                // The hash combines message and level, so the same text at two levels counts as
                // two separate entries.
                return message.GetHashCode() + level.GetHashCode();
            }

            public override bool Equals(Object obj) {
                ReportKey cl = obj as ReportKey;
                return cl != null &&
                    object.Equals(message, cl.message) &&
                    level == cl.level;
            }

        }

        /// <summary>
        /// A simple utility class to record a large number of similar log-entries
        /// </summary>
        private sealed class ReportEntry {
            internal ReportEntry(Object msg, LogLevel lvl) {
                msgStr = msg;
                levelN = lvl;
            }

            internal int recordedLogs;
            internal object msgStr;
            internal LogLevel levelN;
        }

        static ThrottledLogger() {
            Thread vThread = new Thread(new ThreadStart(Flusher));
            vThread.Name = "Logger";
            // Makes the thread a background one, so it does not keep the process alive.
            vThread.IsBackground = true;
            vThread.Start();
        }

        /// <summary>
        /// Stops the background flusher after a last flush of all loggers
        /// </summary>
        public static void Shutdown() {
            lock (flusherSignal) {
                shutdownRequested = true;
                // Wakes the flusher early; it still runs one last pass over all loggers before the
                // loop ends.
                Monitor.PulseAll(flusherSignal);
            }
        }

        /// <summary>
        /// Returns or sets the underlying ILogger for this logger
        /// </summary>
        public ILogger Target {
            set {
                internalLogger = value;
            }
            get {
                return internalLogger;
            }
        }

        private void InternalLog(String msg, Exception ex, LogLevel lvl) {
            ILogger copyLogger = Target;

            if (copyLogger != null) {
                switch (lvl) {
                    case LogLevel.Debug:
                        copyLogger.Debug(msg, ex);
                        break;
                    case LogLevel.Info:
                        copyLogger.Info(msg, ex);
                        break;
                    case LogLevel.Warn:
                        copyLogger.Warn(msg, ex);
                        break;
                    case LogLevel.Error:
                        copyLogger.Error(msg, ex);
                        break;
                    case LogLevel.Fatal:
                        copyLogger.Fatal(msg, ex);
                        break;
                }
            }
        }

        private void Log(String msg, Exception ex, LogLevel lvl) {

            lock (padlock) {

                // Just pass through all exceptions
                if (ex != null) {
                    // Messages carrying an exception are never counted or held back; each one is
                    // written at once.
                    InternalLog(msg, ex, lvl);
                    return;
                }

                // Find ReportEntry
                lkup.Assign(msg, lvl);
                ReportEntry logItem = (ReportEntry)_logMap[lkup];

                if (logItem == null) {
                    logItem = new ReportEntry(msg, lvl);
                    // A fresh key is stored because lkup is reused and would change under the
                    // table.
                    _logMap.Add(new ReportKey(msg, lvl), logItem);
                    // The first occurrence is written immediately; only repeats are held for the
                    // next flush.
                    InternalLog(msg, null, lvl);
                } else {
                    logItem.recordedLogs++;
                }

            }
        }

        private void Flush() {
            lock (padlock) {
                ArrayList toDelete = new ArrayList();
                double tdiff = 0.0;
                DateTime now = DateTime.Now;

                if (validStat) {
                    TimeSpan diff = now - lastStat;
                    tdiff = diff.TotalSeconds;
                }

                // go through all entries
                foreach (ReportEntry logItem in _logMap.Values) {
                    // An entry with no repeats since the last flush is dropped, so the next
                    // occurrence is written immediately again.
                    if (logItem.recordedLogs == 0) {
                        // nothing to record, can delete entry
                        toDelete.Add(new ReportKey(logItem.msgStr, logItem.levelN));
                    } else {
                        string str;
                        // log preceded by an entry showing number of occurrences
                        if (logItem.recordedLogs == 1) {
                            str = logItem.msgStr + " (Delayed report)";
                        } else {
                            System.Text.StringBuilder sb = new System.Text.StringBuilder();
                            sb.Append("#" + logItem.recordedLogs);
                            if (validStat) {
                                // Rate is repeats over seconds since the last flush, e.g. 120
                                // repeats in 60 s reads 2/sec; on the first flush no rate is
                                // shown.
                                sb.Append(" (" + ((double)logItem.recordedLogs / tdiff) + "/sec)");
                            }
                            sb.Append(" " + logItem.msgStr);
                            str = sb.ToString();
                        }
                        logItem.recordedLogs = 0;
                        InternalLog(str, null, logItem.levelN);
                    }
                }

                // delete all the entries we're not using anymore
                for (int i = 0; i < toDelete.Count; i++) {
                    _logMap.Remove(toDelete[i]);
                }

                lastStat = now;
                validStat = true;
            }
        }

        private static void Flusher() {
            while (!shutdownRequested) {
                lock (flusherSignal) {
                    // Waits at most 60 seconds, so flushes happen about once a minute unless
                    // Shutdown wakes it.
                    Monitor.Wait(flusherSignal, TimeSpan.FromSeconds(60));
                }

                // Taken again inside Flush; Monitor locks are re-entrant, so this does not
                // deadlock.
                lock (padlock) {
                    for (int i = 0; i < loggerList.Count; i++) {
                        ThrottledLogger thisWC = (ThrottledLogger)loggerList[i];
                        thisWC.Flush();
                    }
                }
            }
        }

        public ThrottledLogger(ILogger logger) {
            internalLogger = logger;
            _logMap = new Hashtable();
            lkup = new ReportKey();
            lock (padlock) {
                loggerList.Add(this);
            }
        }

        private Hashtable _logMap;
        private ReportKey lkup;
        private ILogger internalLogger;

        /// <summary>
        /// Can we log debug-level information
        /// </summary>
        public bool IsDebugEnabled {
            // Target is read twice, so a concurrent change between the reads may mix two loggers.
            get { return (Target != null) ? Target.IsDebugEnabled : false; }
        }

        /// <summary>
        /// Can we log info-level information
        /// </summary>
        public bool IsInfoEnabled {
            get { return (Target != null) ? Target.IsInfoEnabled : false; }
        }

        /// <summary>
        /// Can we log warning-level information
        /// </summary>
        public bool IsWarnEnabled {
            get { return (Target != null) ? Target.IsWarnEnabled : false; }
        }

        /// <summary>
        /// Can we log error-level information
        /// </summary>
        public bool IsErrorEnabled {
            get { return (Target != null) ? Target.IsErrorEnabled : false; }
        }

        /// <summary>
        /// Can we log fatal-level information
        /// </summary>
        public bool IsFatalEnabled {
            get { return (Target != null) ? Target.IsFatalEnabled : false; }
        }

        /// <summary>
        /// Outputs a debug-message
        /// </summary>
        public void Debug(String str, Exception ex) {
            if (IsDebugEnabled)
                Log(str.ToString(), ex, LogLevel.Debug);
        }

        /// <summary>
        /// Outputs a debug-message
        /// </summary>
        public void Debug(String str) {
            if (IsDebugEnabled)
                Log(str, null, LogLevel.Debug);
        }

        /// <summary>
        /// Outputs a info-level message
        /// </summary>
        public void Info(String str, Exception ex) {
            if (IsInfoEnabled)
                Log(str, ex, LogLevel.Info);
        }

        /// <summary>
        /// Outputs a info-level message
        /// </summary>
        public void Info(String str) {
            if (IsInfoEnabled)
                Log(str, null, LogLevel.Info);
        }

        /// <summary>
        /// Outputs a warn-level message
        /// </summary>
        public void Warn(String str, Exception ex) {
            if (IsWarnEnabled)
                Log(str, ex, LogLevel.Warn);
        }


        /// <summary>
        /// Outputs a warn-level message
        /// </summary>
        public void Warn(String str) {
            if (IsWarnEnabled)
                Log(str, null, LogLevel.Warn);
        }

        /// <summary>
        /// Outputs an error-level message
        /// </summary>
        public void Error(String str, Exception ex) {
            if (IsErrorEnabled)
                Log(str, ex, LogLevel.Error);
        }

        /// <summary>
        /// Outputs an error-level message
        /// </summary>
        public void Error(String str) {
            if (IsErrorEnabled)
                Log(str, null, LogLevel.Error);
        }

        /// <summary>
        /// Outputs a fatal-level message
        /// </summary>
        public void Fatal(String str, Exception ex) {
            if (IsFatalEnabled)
                Log(str, ex, LogLevel.Fatal);
        }

        /// <summary>
        /// Outputs a fatal-level message
        /// </summary>
        public void Fatal(String str) {
            if (IsFatalEnabled)
                Log(str, null, LogLevel.Fatal);
        }
    }
}
