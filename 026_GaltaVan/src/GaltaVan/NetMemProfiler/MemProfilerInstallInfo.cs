using System;
using Microsoft.Win32;

namespace GaltaVan.NetMemProfiler {
    /// <summary>
    /// An immutable object defining MemProfiler version related information.
    /// </summary>
    internal sealed class MemProfilerInstallInfo {
        /// <summary>
        /// Set only through the private setters, so an instance never changes after construction.
        /// </summary>
        private int iVersion;
        /// <summary>
        /// Gets the main MemProfiler version as a number.
        /// </summary>
        internal int Version {
            get { return iVersion; }
            private set { iVersion = value; }
        }

        private Version iFullVersion;
        /// <summary>
        /// Gets the specific MemProfiler version.
        /// </summary>
        internal Version FullVersion {
            get { return iFullVersion; }
            private set { iFullVersion = value; }
        }

        private DateTime iReleaseDate;
        /// <summary>
        /// Gets the MemProfiler release date.
        /// </summary>
        internal DateTime ReleaseDate {
            get { return iReleaseDate; }
            private set { iReleaseDate = value; }
        }

        // The requirements to fulfill to supports this version of MemProfiler.
        private MemProfilerInstallRequirements iRequirements;
        /// <summary>
        /// Requirements a machine must meet for this version. Read-only, like the other properties.
        /// </summary>
        internal MemProfilerInstallRequirements Requirements {
            get { return iRequirements; }
            private set { iRequirements = value; }
        }

    }
}
