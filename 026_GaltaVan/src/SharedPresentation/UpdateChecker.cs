/*
 * Decides whether to fetch a release-notes XML document and starts that download asynchronously.
 * CheckForUpdates reads the static settings provider and downloads only when checking is enabled
 * and the stored last-check time is more than seven days old. The completion callback turns the
 * bytes into an XmlDocument and passes it with the parent window to LoadReleaseNotes. The
 * last-check time is kept as an invariant-culture string behind a nullable property. ReleaseInfo
 * and ReleaseChange hold a release's version, dates and typed changes. Non-fatal exceptions are
 * swallowed, so failures end as "no download".
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Windows.Forms;
using System.Xml;
using DevExpress.Utils;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;
using GaltaVan;
using GaltaVan.Diagnostics;
using GaltaVan.Profiler;

namespace SharedPresentation
{
	public partial class UpdateChecker
	{
		private const string NewsXml = "http://updates.example/releasenotes.xml";
        private static readonly ProfilerSettingsProvider settings = new ProfilerRegistrySettingsProvider(writeSettings:false);
        private static readonly TimeSpan checkUpdatesInterval = TimeSpan.FromDays(7);

		static UpdateChecker()
		{
            // This runs before any static method here is used, so the four keys read by name below
            // are registered first. "CheckForUpdates" defaults to true and the others to null.
            settings.InitSettings(
                new ProfilerSettingsProvider.SettingsEntry("LastUpdateCheck", null),
                new ProfilerSettingsProvider.SettingsEntry("LastCheckAvailableVersion", null),
                new ProfilerSettingsProvider.SettingsEntry("LastCheckUnavailableVersion", null),
                new ProfilerSettingsProvider.SettingsEntry("CheckForUpdates", true));
		}

        public static bool CheckForUpdates(IWin32Window parent)
        {
            try
            {
                // With no stored time, the current time is written here, so this call sees almost
                // zero elapsed time and does not download.
                if (!lastUpdateCheck.HasValue)
                    lastUpdateCheck = DateTime.UtcNow;
                bool checkUpdates = (bool)settings["CheckForUpdates"];
                // Example: a last check eight days ago gives more than seven days, so the download
                // starts. A check exactly seven days ago is not greater, so nothing is downloaded.
                if(checkUpdates &&
                    (!lastUpdateCheck.HasValue ||
                    DateTime.UtcNow - lastUpdateCheck.Value > checkUpdatesInterval))
                {
                    // The time is stored before the download starts, so a download that later
                    // fails still waits a full interval.
                    lastUpdateCheck = DateTime.UtcNow;
                    using (WebClient client = new WebClient())
                    {
                        client.DownloadDataCompleted += delegate(object sender, DownloadDataCompletedEventArgs e)
                        {
                            DownloadDataCompleted(e, parent);
                        };

                        // True means the request was started, not that it succeeded. The result
                        // arrives later in DownloadDataCompleted.
                        client.DownloadDataAsync(new Uri(NewsXml));
                        return true;
                    }
                }
            }
            catch(Exception ex)
            {
                // Exceptions that ExceptionManager classes as fatal are rethrown. All others fall
                // through to return false.
                if(ExceptionManager.IsFatalException(ex))
                    throw;
            }

            return false;
        }

        private static DateTime? lastUpdateCheck
        {
            get
            {
                // A missing, non-string or empty value makes the property return null.
                string dateStr = settings["LastUpdateCheck"] as string;
                if (!String.IsNullOrEmpty(dateStr))
                {
                    try
                    {
                        return DateTime.Parse(dateStr, CultureInfo.InvariantCulture);
                    }
                    catch (Exception ex)
                    {
                        if (ExceptionManager.IsFatalException(ex))
                            throw;
                    }
                }
                return null;
            }
            set
            {
                if (value.HasValue)
                {
                    // The "u" format writes a universal sortable pattern that the
                    // invariant-culture parse in the getter reads back.
                    settings["LastUpdateCheck"] = value.Value.ToString("u", CultureInfo.InvariantCulture);
                }
                else
                {
                    settings["LastUpdateCheck"] = null;
                }
            }
        }

        private static void DownloadDataCompleted(DownloadDataCompletedEventArgs e, IWin32Window parent)
		{
			try
			{
				// Result is read only when there was no error or cancellation, because reading it
				// otherwise throws.
				if(e.Error==null && !e.Cancelled)
				{
					XmlDocument doc = new XmlDocument();

					using (MemoryStream stream = new MemoryStream(e.Result))
					{
						XmlReaderSettings settings = new XmlReaderSettings();
						settings.ProhibitDtd = true;
						using (XmlReader reader = XmlReader.Create(stream, settings))
                            doc.Load(reader);
					}

					// This runs in the download completion callback, not on the call to
					// CheckForUpdates.
					LoadReleaseNotes(doc, parent);
				}
			}
			catch(Exception ex)
			{
                if(ExceptionManager.IsFatalException(ex))
                    throw;
			}
		}

		internal enum ChangeKind
		{
			New,
			Change,
			Fix,
            Other
		}

		/// <summary>
		/// Matching is exact and case-sensitive. For example, "Fix" or null maps to Other.
		/// </summary>
		private static ChangeKind ParseType(string type)
		{
			switch(type)
			{
				case "new":
					return ChangeKind.New;
				case "change":
					return ChangeKind.Change;
				case "fix":
					return ChangeKind.Fix;
				default:
					return ChangeKind.Other;
			}
		}

        internal sealed class ReleaseInfo
        {
            private Version version;
            private DateTime released;
			private DateTime urlUpdated;
            private List<ReleaseChange> updates;

            internal Version Version {
                get { return version; }
                set { version = value; } 
            }
            internal DateTime ReleaseDate {
                get { return released; }
                set { released = value; } 
            }
			internal DateTime ModifiedDate
			{
				get { return this.urlUpdated; }
				set { this.urlUpdated = value; } 
			}

            internal List<ReleaseChange> Updates {
                get { return updates; }
                set { updates = value; } 
            }
        }

        /// <summary>
        /// Text is backed by subjectRef and Description by subject.
        /// </summary>
        internal sealed class ReleaseChange
        {
            private ChangeKind type;
            private string subjectRef;
            private string subject;

            internal ChangeKind Kind
            {
                get { return type; }
                set { type = value; }
            }

            internal string Text
            {
                get { return subjectRef; }
                set { subjectRef = value; }
            }

            internal string Description
            {
                get { return subject; }
                set { subject = value; }
            }
        }
	}

}
