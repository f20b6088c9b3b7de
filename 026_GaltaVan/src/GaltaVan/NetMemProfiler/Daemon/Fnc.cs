/*
 * Holds the details of one profiling session as settable properties. They are filled from a
 * PredefinedProfilerSession through CopyFrom and turned into bytes through SaveTo.
 */
using System;
using System.IO;

namespace GaltaVan.NetMemProfiler.Daemon
{
    /// <summary>
    /// Represents basic information about a profiling session.
    /// </summary>
    internal sealed partial class Fnc {
        private int daemonId;

        /// <summary>
        /// All initial state comes from CopyFrom, and the constructor sets nothing else.
        /// </summary>
        public Fnc(PredefinedProfilerSession source) {
            this.CopyFrom(source);
        }

        public ProfilerDaemonInfo Daemon { get; set; }
        public ProfilerSessionSettings Settings { get; set; }
        public ProfiledProcessInfo Process { get; set; }

        public string SessionName { get; set; }

        public string SavedFilename { get; set; }

        public string WorkspacePath { get; set; }
        public string ApplicationName { get; set; }

        public int ApplicationId { get; set; }
        public int SessionId { get; set; }
        public ProfilerSessionStatus SessionStatus { get; set; }
        public ApplicationProfileMode ProfilingMode { get; set; }
        public bool IsConnected { get; set; }
        public bool IsLive { get; set; }
        public bool IsAttached { get; set; }
        public int ProcessId { get; set; }
        public DateTime? SessionEnd { get; set; }
        public bool IsFinished { get; set; }
        public DateTime? UtcStartTime { get; set; }
        public DateTime? UtcEndTime { get; set; }
        private Version appVersion;

        public Version ApplicationVersion {
            get { return this.appVersion; }
            // The private setter means only code inside this class can change the version.
            private set { this.appVersion = value; }
        }

        /// <summary>
        /// Runs SaveTo against a writer over an in-memory stream and returns what it wrote.
        /// </summary>
        public byte[] GetData() {
            using(MemoryStream ms = new MemoryStream()) {
                using(BinaryWriter wr = new BinaryWriter(ms)) {
                    // The writer is disposed before ToArray so that all its output is in the
                    // stream. MemoryStream.ToArray still returns the bytes after the stream has
                    // been closed.
                    this.SaveTo(wr);
                }
                ms.Flush();
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Always false for this class.
        /// </summary>
        public bool IsStateSession {
            get { return false; }
        }
    }
}
