using System;
using A;

namespace GaltaVan.Profiler
{
    /// <summary>
    /// Process-wide profiler settings: the licensed edition, the debug mode given on the command
    /// line and facts about the operating system.
    /// </summary>
    public static class ProfilerSettings
    {
        /// <summary>
        /// CLSID of the profiler callback component that the runtime loads into profiled processes.
        /// </summary>
        public static readonly Guid ProfilerCallbackClsId = new Guid("D63D7C97-B975-4454-9E4F-8F6CE8F01A38");

        private static bool debugMode;

        /// <summary>
        /// Raised by NotifyEditionChanged, after the licence may have changed the edition.
        /// </summary>
        public static event EventHandler EditionChanged;

        /// <summary>
        /// The smallest edition until a licence gives another.
        /// </summary>
        public static ProfilerEdition Edition
        {
            get { return ProfilerEdition.Standard; }
        }

        /// <summary>
        /// Set by /debugmode on the command line given to Init.
        /// </summary>
        public static bool DebugMode
        {
            get { return debugMode; }
        }

        public static bool IsWin2000
        {
            get
            {
                OperatingSystem os = Environment.OSVersion;
                return os.Platform == PlatformID.Win32NT && os.Version.Major == 5 && os.Version.Minor == 0;
            }
        }

        /// <summary>
        /// Reads the settings given on the command line. Null args keep the defaults.
        /// </summary>
        public static void Init(string[] args)
        {
            ProfilerCommandLine commandLine = new ProfilerCommandLine(args);
            debugMode = commandLine.GetValue(ProfilerArgument.DebugMode) is bool value && value;
        }

        public static void NotifyEditionChanged()
        {
            EventHandler handler = EditionChanged;
            if (handler != null)
                handler(null, EventArgs.Empty);
        }
    }
}
