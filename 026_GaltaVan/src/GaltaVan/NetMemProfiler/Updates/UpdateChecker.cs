/*
 * Checks for newer releases of the running program at most once a week and, when something new
 * appears, shows a dialog of their notes. CheckForUpdates starts an asynchronous download of a
 * release-notes XML document, and the completion handler parses it. Releases newer than the
 * executing assembly are split into those the current unlock key covers and those dated after it
 * expires, and each group is merged into one summary release. The last check time, the last
 * announced versions and the on/off switch live in one static settings provider shared by every
 * member, and the user's choice in the dialog can switch further checks off.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Net;
using System.Reflection;
using System.Xml;
using GaltaVan.Diagnostics;
using GaltaVan.Mvvm;

using GaltaVan.NetMemProfiler.Updates.Views;

using GaltaVan.ComponentModel;
using GaltaVan.Profiler;
using GaltaVan.NetMemProfiler.Mvvm;
using GaltaVan.NetMemProfiler.Licensing;

namespace GaltaVan.NetMemProfiler.Updates
{
    /// <summary>
    /// All members that do work are static, and the instance constructor has nothing to set up.
    /// </summary>
    public class UpdateChecker
    {
        public enum NoteType
        {
            New,
            Change,
            Fix,
            Other
        }

        /// <summary>
        /// One release read from the notes document, or a merged summary built by MergeReleases.
        /// The setters are internal, so only this assembly fills it.
        /// </summary>
        public class Release : ObservableBase
        {
            public Release()
            {
                // Notes starts empty, so the parser and MergeReleases can add to it without a null
                // check.
                Notes = new List<Note>();
            }

            public Version Version { get; internal set; }

            public DateTime ReleaseDate { get; internal set; }

            /// <summary>
            /// This date, not ReleaseDate, is compared with the unlock key's expiration date to
            /// decide whether the release is available.
            /// </summary>
            public DateTime VersionDate { get; internal set; }

            public List<Note> Notes { get; internal set; }
        }

        public class Note : ObservableBase
        {
            public Note()
            {
            }

            public NoteType Type { get; internal set; }

            /// <summary>
            /// Display text for Type. A value cast from outside the four named members falls to the
            /// default and shows as Unknown.
            /// </summary>
            public string TypeText
            {
                get
                {
                    switch (Type)
                    {
                        case NoteType.Change:
                            return "Change";
                        case NoteType.New:
                            return "New";
                        case NoteType.Fix:
                            return "Fix";
                        case NoteType.Other:
                            return "Other";
                        default:
                            return "Unknown";
                    }
                }
            }

            public string Text { get; internal set; }

            /// <summary>
            /// ParseReleases sets this either to an absolute link built from a "~/" path or to an
            /// empty string, so HasLink is false for notes without a usable link.
            /// </summary>
            public string Link { get; set; }


            public bool HasLink
            {
                get { return !string.IsNullOrEmpty(Link); }
            }

            public string AdditionalInfo { get; internal set; }

            public bool HasAdditionalInfo
            {
                get { return !string.IsNullOrEmpty(AdditionalInfo); }
            }
        }

        /// <summary>
        /// Shared by all static members. It holds the four entries registered in the static
        /// constructor.
        /// </summary>
        private static ProfilerSettingsProvider settings = new ProfilerRegistrySettingsProvider(false);
        /// <summary>
        /// For example, if the last check was three days ago, three days is not more than seven, so
        /// CheckForUpdates does nothing and returns false.
        /// </summary>
        private static readonly TimeSpan UpdateCheckInterval = TimeSpan.FromDays(7);

        /// <summary>
        /// The runtime runs this before any static member is first used, so every indexer lookup
        /// below finds these names. Checking is on by default, and the other three entries start
        /// out null.
        /// </summary>
        static UpdateChecker()
        {
            settings.InitSettings(new ProfilerSettingsProvider.SettingsEntry[]
            {
                new ProfilerSettingsProvider.SettingsEntry("LastUpdateCheck", null),
                new ProfilerSettingsProvider.SettingsEntry("LastCheckAvailableVersion", null),
                new ProfilerSettingsProvider.SettingsEntry("LastCheckUnavailableVersion", null),
                new ProfilerSettingsProvider.SettingsEntry("CheckForUpdates", true)
            });
        }

        public UpdateChecker()
        {
        }

        /// <summary>
        /// Returns true when a download was started, not when updates were found, because the
        /// result arrives later through client_DownloadDataCompleted. Returns false when checks are
        /// switched off, when the interval has not passed, or when a non-fatal exception is thrown.
        /// </summary>
        public static bool CheckForUpdates(IDialogServices dialogServices)
        {
            try
            {
                if ((bool)settings["CheckForUpdates"])
                {
                    DateTime? lastUpdateCheck = LastUpdateCheck;

                    if (lastUpdateCheck == null
                        || DateTime.UtcNow - lastUpdateCheck > UpdateCheckInterval)
                    {
                        // The time is recorded before the download begins, so a failed or
                        // cancelled download still waits a full interval before the next try.
                        LastUpdateCheck = DateTime.UtcNow;

                        using (WebClient client = new WebClient())
                        {
                            // The lambda captures dialogServices so that the completion handler
                            // can show the dialog.
                            client.DownloadDataCompleted += (o, e) => client_DownloadDataCompleted(e, dialogServices);
                            client.DownloadDataAsync(new Uri(ReleaseNotesUrl));
                        }

                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                if (ExceptionManager.IsFatalException(ex))
                    throw;
            }

            return false;
        }

        /// <summary>
        /// Stored as a string in the invariant "u" format. An empty, missing or unparsable value
        /// reads back as null, which makes the next CheckForUpdates call check at once.
        /// </summary>
        private static DateTime? LastUpdateCheck
        {
            get
            {
                string date = settings["LastUpdateCheck"] as string;
                if (!string.IsNullOrEmpty(date))
                {
                    try
                    {
                        return DateTime.Parse(date, CultureInfo.InvariantCulture);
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
                if (value != null)
                    settings["LastUpdateCheck"] = value.Value.ToString("u", CultureInfo.InvariantCulture);
                else
                    settings["LastUpdateCheck"] = null;
            }
        }

        private const string ReleaseNotesUrl = "https://releases.example/releasenotes.xml";

        private const string LinkBaseUrl = "https://releases.example";

        private static void client_DownloadDataCompleted(DownloadDataCompletedEventArgs e, IDialogServices dialogServices)
        {
            try
            {
                // A failed or cancelled download is dropped without notice, and it is not retried
                // until the interval passes.
                if (e.Error == null && !e.Cancelled)
                {
                    XmlDocument doc = new XmlDocument();
                    using (MemoryStream ms = new MemoryStream(e.Result))
                    {
                        XmlReaderSettings settings = new XmlReaderSettings();
                        // With DTD processing prohibited, a document that contains a DTD makes
                        // Load throw, and the catch below ends the handling.
                        settings.DtdProcessing = DtdProcessing.Prohibit;
                        using (XmlReader reader = XmlReader.Create(ms, settings))
                        {
                            doc.Load(reader);
                        }
                    }
                    HandleDownloadedReleaseDoc(doc, dialogServices);
                }
            }
            catch (Exception ex)
            {
                if (ExceptionManager.IsFatalException(ex))
                    throw;
            }
        }

        /// <summary>
        /// Shows the dialog only when the newest available or newest unavailable version differs
        /// from the one stored at the last announcement, so the same release is not announced on
        /// every weekly check. Both stored versions are updated before the dialog opens.
        /// </summary>
        private static void HandleDownloadedReleaseDoc(XmlDocument doc, IDialogServices dialogServices)
        {
            ParseReleases(doc, out Release latestAvailable, out Release latestUnavailable);

            bool shouldShow = false;

            if (latestAvailable != null)
            {
                string latestAvailableVersion = latestAvailable.Version.ToString();
                if (!string.Equals(latestAvailableVersion, settings["LastCheckAvailableVersion"] as string, StringComparison.Ordinal))
                {
                    shouldShow = true;
                    settings["LastCheckAvailableVersion"] = latestAvailableVersion;
                }
            }

            if (latestUnavailable != null)
            {
                string latestUnavailableVersion = latestUnavailable.Version.ToString();
                if (!string.Equals(latestUnavailableVersion, settings["LastCheckUnavailableVersion"] as string, StringComparison.Ordinal))
                {
                    shouldShow = true;
                    settings["LastCheckUnavailableVersion"] = latestUnavailableVersion;
                }
            }

            if (shouldShow)
            {
                var vm = AvailableUpdatesViewModel.Create(latestAvailable, latestUnavailable);
                dialogServices.ShowDialog(vm);

                // Saves the user's choice. If DisableUpdateCheck is true, later CheckForUpdates
                // calls return false without downloading.
                settings["CheckForUpdates"] = !vm.DisableUpdateCheck;
            }
        }

        /// <summary>
        /// Reads every releases/release element and keeps only versions strictly greater than the
        /// executing assembly's version. A missing version, releaseDate or versionDate attribute, a
        /// missing note type or text element, or an unparsable value throws out of this method and
        /// abandons the whole document.
        /// </summary>
        private static void ParseReleases(XmlDocument doc, out Release latestAvailable, out Release latestUnavailable)
        {
            AssemblyName assemblyName = new AssemblyName(Assembly.GetExecutingAssembly().FullName);
            Version currentVersion = assemblyName.Version;

            var availableReleases = new List<Release>();
            var unavailableReleases = new List<Release>();

            var key = UnlockKey.GetCurrent();

            XmlNodeList x = doc.SelectNodes("releases/release");
            foreach (XmlNode n in x)
            {
                n.ToString();
                var version = new Version(n.SelectSingleNode("@version").Value);
                // Utc serialization mode makes both parsed dates UTC values.
                var releaseDate = XmlConvert.ToDateTime(n.SelectSingleNode("@releaseDate").Value, XmlDateTimeSerializationMode.Utc);
                var versionDate = XmlConvert.ToDateTime(n.SelectSingleNode("@versionDate").Value, XmlDateTimeSerializationMode.Utc);

                if (version > currentVersion)
                {
                    Release release = new Release
                    {
                        Version = version,
                        ReleaseDate = releaseDate,
                        VersionDate = versionDate
                    };

                    foreach (XmlNode noteNode in n.SelectNodes("note"))
                    {
                        var additionalInfoNode = noteNode.SelectSingleNode("additionalInfo");
                        string additionalInfo = additionalInfoNode != null ? additionalInfoNode.InnerText : "";

                        var linkNode = noteNode.SelectSingleNode("link");
                        string link = linkNode != null ? linkNode.InnerText.Trim() : "";
                        // Only links starting with "~/" are kept: the tilde is dropped and the
                        // rest is appended to LinkBaseUrl, so "~/notes/x" becomes LinkBaseUrl
                        // followed by "/notes/x". Any other link, including an absolute one,
                        // becomes an empty string.
                        if (link.StartsWith("~/"))
                        {
                            link = LinkBaseUrl + link.Substring(1);
                        }
                        else
                        {
                            link = "";
                        }

                        release.Notes.Add(new Note()
                        {
                            Type = GetNoteType(noteNode.SelectSingleNode("@type").Value),
                            Text = noteNode.SelectSingleNode("text").InnerText.Trim(),
                            Link = link.Trim(),
                            AdditionalInfo = additionalInfo.Trim()
                        });
                    }

                    DateTime releaseTime = versionDate;
                    // A key with no expiration date makes every newer release available.
                    // Otherwise, a release whose versionDate is later than the expiration goes to
                    // the unavailable list.
                    DateTime? keyExpires = key.ExpirationDate;
                    if (keyExpires != null && releaseTime > keyExpires.Value)
                        unavailableReleases.Add(release);
                    else
                        availableReleases.Add(release);
                }
            }

            // For example, with current version 5.0, release 5.1 dated before the key expires and
            // 5.2 dated after, available is [5.1] and unavailable becomes [5.2, 5.1], so the
            // unavailable summary also carries the 5.1 notes.
            if (unavailableReleases.Count > 0)
            {
                // Ensure that the unavailable releases also contain all available releases.
                unavailableReleases.AddRange(availableReleases);
            }

            latestAvailable = MergeReleases(availableReleases);
            latestUnavailable = MergeReleases(unavailableReleases);
        }

        /// <summary>
        /// Matching is case-sensitive, so "Fix" or any unknown string maps to Other.
        /// </summary>
        private static NoteType GetNoteType(string typeString)
        {
            switch (typeString)
            {
                case "change":
                    return NoteType.Change;

                case "fix":
                    return NoteType.Fix;

                case "new":
                    return NoteType.New;

                default:
                    return NoteType.Other;
            }
        }

        /// <summary>
        /// Sorts the list in place, newest version first, since negating CompareTo reverses the
        /// order. It then builds a new release with the version and dates of the newest entry and
        /// the notes of every entry in that order. An empty list gives null, and
        /// HandleDownloadedReleaseDoc then skips that side.
        /// </summary>
        private static Release MergeReleases(List<Release> releases)
        {
            releases.Sort((r1, r2) => -r1.Version.CompareTo(r2.Version));
            if (releases.Count > 0)
            {
                Release rel = releases[0];
                var mergedRelease = new Release()
                {
                    Version = rel.Version,
                    VersionDate = rel.VersionDate,
                    ReleaseDate = rel.ReleaseDate
                };

                foreach (var r in releases)
                {
                    mergedRelease.Notes.AddRange(r.Notes);
                }

                return mergedRelease;
            }

            return null;
        }
    }
}
