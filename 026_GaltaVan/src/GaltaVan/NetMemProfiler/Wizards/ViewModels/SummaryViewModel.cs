/*
 * Builds the plain-text session settings summary shown on a wizard page. UpdateSettings stores the
 * session settings, collection rules and real-time layouts and rebuilds SummaryText from them.
 * ChangeSettings opens the property pages on those same stored objects and rebuilds the text
 * afterwards. GenerateSettingsSummary checks the settings in a fixed order and writes one line per
 * item, each starting with "- ". Enabled tracking features are gathered into a single "- Enable
 * ..." line through the Append helper.
 */
using System;
using System.Text;
using GaltaVan.NetMemProfiler.Wizards;

namespace GaltaVan.NetMemProfiler.Wizards.ViewModels
{
    public class SummaryViewModel : WizardPageViewModel
    {
        public SummaryViewModel()
        {
            PageTitle = "Session settings summary";
        }


        /// <summary>
        /// Only UpdateSettings and ChangeSettings in this class assign this text.
        /// </summary>
        public virtual string SummaryText { get; protected set; }

        public void ChangeSettings()
        {
            // Both objects must already be stored, so a call made before UpdateSettings does
            // nothing.
            if (Settings != null && CollectionRules != null)
            {
                ProfilerApplication.Current.ShowPropertyPages(Settings, CollectionRules, RealTimeLayouts);
                // The text is rebuilt after the pages return, so it reflects the current state of
                // the stored Settings and CollectionRules objects.
                SummaryText = GenerateSettingsSummary();
            }
        }

        internal GaltaVan.Profiler.SessionSettings Settings { get; set; }

        internal GaltaVan.Profiler.Memory.DataCollectionRuleCollection CollectionRules { get; set; }
        internal GaltaVan.Profiler.RealTime.Presenters.RealTimeLayoutsStorage RealTimeLayouts { get; set; }


        internal void UpdateSettings(GaltaVan.Profiler.SessionSettings settings,
            GaltaVan.Profiler.Memory.DataCollectionRuleCollection collectionRules,
            GaltaVan.Profiler.RealTime.Presenters.RealTimeLayoutsStorage realTimeLayouts)
        {
            // All three values are stored before the summary is generated, because
            // GenerateSettingsSummary reads them through the properties. A null settings argument
            // yields an empty summary.
            Settings = settings;
            CollectionRules = collectionRules;
            RealTimeLayouts = realTimeLayouts;
            SummaryText = GenerateSettingsSummary();
        }






        /// <summary>
        /// Returns an empty string when Settings is null; otherwise it concatenates the lines in
        /// the order checked below.
        /// </summary>
        string GenerateSettingsSummary()
        {
            if (Settings == null)
                return "";
            StringBuilder sb = new StringBuilder();

            // Collects the names of enabled features, separated by commas. For example, Limited
            // tracking with the dispose tracker and root identification gives "- Enable limited
            // instance tracking, dispose tracker, root identification".
            StringBuilder detailsb = new StringBuilder();
            // An InstanceTracking value outside these three cases adds no name.
            switch (Settings.InstanceTracking)
            {
                case GaltaVan.Profiler.InstanceTracking.None:
                    Append("no instance tracking", detailsb);
                    break;
                case GaltaVan.Profiler.InstanceTracking.Limited:
                    Append("limited instance tracking", detailsb);
                    break;
                case GaltaVan.Profiler.InstanceTracking.Full:
                    Append("full instance tracking", detailsb);
                    break;
            }

            if (Settings.EnableDisposeTracker)
                Append("dispose tracker", detailsb);

            if (Settings.EnableRootIdentification)
                Append("root identification", detailsb);

            if (Settings.TrackHeapUtilization)
                Append("heap utilization tracker", detailsb);

            if (Settings.EnableResourceTracker)
                Append("unmanaged resources tracker", detailsb);

            
            // The Enable line is written only if at least one feature name was collected.
            if (detailsb.Length > 0)
                sb.Append("- Enable " + detailsb.ToString() + Environment.NewLine);



            if (Settings.DisableInlining)
                sb.Append("- Disable inlining" + Environment.NewLine);

            // The else belongs to the inner if, so IncludeInstanceData is consulted only when
            // autosave is on.
            if (Settings.AutomaticallySaveSnapShots)
                if (Settings.IncludeInstanceData)
                    sb.Append("- Autosave snapshots (with instance data)" + Environment.NewLine);
                else
                    sb.Append("- Autosave snapshots" + Environment.NewLine);

            // The interval is formatted with the profiler's culture. An interval of 5 gives "-
            // Automatically collect snapshot every 5 minutes".
            if (Settings.AutoCollectSnapshots)
                sb.AppendFormat(GaltaVan.Profiler.Presenters.ProfilerCultureInfo.CurrentCulture, "- Automatically collect snapshot every {0} minutes\r\n", Settings.AutoCollectInterval);

            switch (Settings.SessionEndAction)
            {
                case GaltaVan.Profiler.SessionEndAction.AskUser:
                    sb.Append("- Prompt about saving session\r\n");
                    break;
                case GaltaVan.Profiler.SessionEndAction.DiscardSession:
                    sb.Append("- Do not save session\r\n");
                    break;
                case GaltaVan.Profiler.SessionEndAction.SaveSession:
                    sb.Append("- Automatically save session\r\n");
                    break;
            }


            // AppDomain and thread tracking is listed only for Professional and higher editions.
            // None adds no line.
            if (GaltaVan.Profiler.ProfilerSettings.Edition >= GaltaVan.Profiler.ProfilerEdition.Professional)
            {
                switch (Settings.AppDomainThreadTracking)
                {
                    case GaltaVan.Profiler.AppDomainThreadTracking.None:
                        break;
                    case GaltaVan.Profiler.AppDomainThreadTracking.AppDomainsOnly:
                        sb.Append("- Track AppDomains\r\n");
                        break;
                    case GaltaVan.Profiler.AppDomainThreadTracking.AppDomainsAndThreads:
                        sb.Append("- Track AppDomains and threads\r\n");
                        break;
                }
            }

            if (Settings.CollectRealTime)
                sb.Append("- Collect real-time data\r\n");

            // Leak actions other than these two add no line.
            switch (Settings.MemLeakAction)
            {
                case GaltaVan.Profiler.MemoryLeakAction.AskUser:
                    sb.Append("- Prompt when memory leaks are detected by assertions\r\n");
                    break;
                case GaltaVan.Profiler.MemoryLeakAction.PerformActions:
                    sb.Append("- Automatically perform actions when memory leaks are detected by assertions\r\n");
                    break;
            }


            // This line depends on the collection rules, not on the session settings.
            if (CollectionRules.CollectInstances)
                sb.Append("- Collect instance fields data\r\n");


            // A native stack walk is listed only when the resource tracker is also enabled; the
            // stack walk setting on its own adds nothing.
            if (Settings.CallStacksSettings.PerformNativeStackWalk && Settings.EnableResourceTracker)
                sb.Append("- Perform native stack walks\r\n");

            return sb.ToString();
        }

        /// <summary>
        /// Adds the ", " separator only when the builder already has text, so the first item has no
        /// leading comma.
        /// </summary>
        static void Append(string text, StringBuilder sb)
        {
            if (sb.Length > 0)
                sb.Append(", ");
            sb.Append(text);
        }

    }


}
