// Stand-in for the FogBugz bug-report web service client: the report is filled as the callers do, but Submit reaches no server and reports that it was not sent.
using System;
using System.Reflection;

namespace FogBugz
{
    public class BugReport
    {
        private readonly string submitUrlSource;

        /// <param name="submitUrlSource">Where the submission target would be read from.</param>
        /// <param name="defaultDescription">The description until SetException gives one.</param>
        /// <param name="forceNewBug">Kept with the report; there is no server to pass it to.</param>
        public BugReport(string submitUrlSource, string defaultDescription, bool forceNewBug)
        {
            this.submitUrlSource = submitUrlSource;
            this.Description = defaultDescription;
            this.ForceNewBug = forceNewBug;
            this.ExtraInformation = string.Empty;
        }

        public string Description { get; set; }
        public string ExtraInformation { get; set; }
        public string DefaultMsg { get; set; }
        public string Project { get; set; }
        public string Area { get; set; }
        public string Email { get; set; }
        public bool ForceNewBug { get; private set; }

        /// <summary>
        /// Fills Description with the exception's type, message and the entry assembly's version
        /// (formatted by versionFormat with major, minor, build and revision), and ExtraInformation
        /// with the full exception text.
        /// </summary>
        public void SetException(Exception e, bool includeInnerOnly, string versionFormat)
        {
            Exception shown = includeInnerOnly && e.InnerException != null ? e.InnerException : e;
            Assembly entry = Assembly.GetEntryAssembly() ?? typeof(BugReport).Assembly;
            Version v = entry.GetName().Version ?? new Version(0, 0, 0, 0);
            string version = string.Format(versionFormat, v.Major, v.Minor, v.Build, v.Revision);
            this.Description = shown.GetType().FullName + ": " + shown.Message + " (" + version + ")";
            this.ExtraInformation = e.ToString() + Environment.NewLine;
        }

        /// <summary>No bug-report server is reachable from this build: the report is never sent.</summary>
        public string Submit()
        {
            throw new InvalidOperationException("The bug report was not sent: no bug-report server is reachable (" + submitUrlSource + ").");
        }
    }
}
