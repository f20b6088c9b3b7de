/*
 * Supplies the ignored-issues editor with its storage groups: the default collection, one group
 * per project and one per session, each wrapped in an IgnoredIssuesStorageItemCore over that
 * owner's collection. Items are read from each group's cloned collection, and runtime-marked
 * issues are hidden unless the profiler runs in debug mode. The storage item answers the owner's
 * ShowingCriteriaText event with each issue's long criteria text, subscribing in the constructor
 * and unsubscribing in Dispose.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using GaltaVan.Profiler;
using System.ComponentModel;
using GaltaVan.NetMemProfiler.Presenters;
using GaltaVan.NetMemProfiler.ViewModels;

using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Analysis;
using GaltaVan.Metadata;
using GaltaVan.Diagnostics;
using GaltaVan.NetMemProfiler;

namespace GaltaVan.NetMemProfiler
{
    internal sealed class IgnoredIssuesStorageItem : GroupingObservableStorageItem<IgnoredIssue>
    {
        private IIgnoredIssuesPresenter owner;
        /// <summary>
        /// Debug-mode flag read once at construction; it decides whether runtime issues are listed
        /// and is also passed to the owner.
        /// </summary>
        bool isRuntimeDebug;


        internal IgnoredIssuesStorageItem(IIgnoredIssuesPresenter owner, object ownerObject):
            base(owner, ownerObject)
        {
            this.owner = owner;
            isRuntimeDebug = ProfilerSettings.DebugMode;
            // This subscription is removed in Dispose using an equal delegate.
            this.owner.ShowingCriteriaText += new EventHandler<ShowingCriteriaTextEventArgs>(owner_ShowingCriteriaText);
            this.owner.IsRuntimeDebug = isRuntimeDebug; 
        }

        protected override string AllItemsText
        {
            get
            {
                return "(All ignored issues)";
            }
        }

        protected override string CombinedSessionItemsText
        {
            get
            {
                return "(Combined ignored session issues)";
            }
        }

        protected override StorableStorageItem<IgnoredIssue> CreateProjectStorageItem(
            ProfilerProject project)
        {
            IgnoredIssuesStorageItemCore item = new IgnoredIssuesStorageItemCore(string.Format(ProfilerCulture.Current,
                "Project: {0}", project.NameWithoutExtension), ProfilerStorage.Project,
                project.IgnoredIssues, project);
            return item;
        }

        protected override StorableStorageItem<IgnoredIssue> CreateSessionStorageItem(
            ProfilerSession session)
        {
            IgnoredIssuesStorageItemCore item = new IgnoredIssuesStorageItemCore(string.Format(ProfilerCulture.Current,
                "Session: {0}", session.DisplayName), ProfilerStorage.Session,
                session.IgnoredIssues, session);
            return item;
        }

        protected override StorableStorageItem<IgnoredIssue> CreateDefaultStorageItem(
            MemProfilerApplication application)
        {
            return new IgnoredIssuesStorageItemCore("Default ignored issues", ProfilerStorage.Default,
                MemProfilerApplication.GetCurrent().DefaultIgnoredIssues, MemProfilerApplication.GetCurrent());
        }

        protected override IEnumerable<StorableItem<IgnoredIssue>> GetItems(
            StorableStorageItem<IgnoredIssue> storageItem)
        {
            // The cast holds for groups made by the three Create methods here, which all return
            // IgnoredIssuesStorageItemCore.
            return ((IgnoredIssuesStorageItemCore)storageItem).GetFilteredClonedList(this.isRuntimeDebug);
        }


        /// <summary>
        /// Saves the default collection first and only then raises the change notification, so
        /// listeners see the stored state.
        /// </summary>
        protected override void OnSavingDefaultAnalysisSettings()
        {
            MemProfilerApplication.GetCurrent().SaveDefaultIgnoredIssues();
            MemProfilerApplication.GetCurrent().OnIgnoredIssuesCollectionChanged();
        }

        void owner_ShowingCriteriaText(object sender, ShowingCriteriaTextEventArgs e)
        {
            e.CriteriaText = e.Issue.IgnoredIssue.GetLongCriteriaText(ProfilerCulture.Current);
        }

        /// <summary>
        /// Asks for confirmation; only Yes clears the default group's cloned collection and
        /// refreshes the list, and nothing is saved here.
        /// </summary>
        protected override void ResetCollection()
        {
            MemProfilerApplication core = MemProfilerApplication.GetCurrent();
            DialogResult result = core.ShowMessageBox("Resetting default ignored issues will remove all user customizations.\r\nDo you want to continue?",
                MessageBoxButtons.YesNo, MessageBoxIcon.Warning);

            if (result == DialogResult.Yes)
            {
                this.DefaultItem.ClonedCollection.Clear();
                UpdateIssues();
            }
        }

        public override void Dispose()
        {
            this.owner.ShowingCriteriaText -= new EventHandler<ShowingCriteriaTextEventArgs>(owner_ShowingCriteriaText);
        }
    }

    internal sealed class IgnoredIssuesStorageItemCore : StorableStorageItem<IgnoredIssue>
    {
        internal IgnoredIssuesStorageItemCore(string text, ProfilerStorage storage, IgnoredIssuesCollection sourceCollection,
            object ownerObject)
            : base(text, storage, sourceCollection, ownerObject)
        {
        }

        /// <summary>
        /// Wraps each cloned issue in an IgnoredIssueItem owned by this group, skipping runtime
        /// issues unless isRuntimeDebug is true; the order of the cloned collection is kept.
        /// </summary>
        internal IList<StorableItem<IgnoredIssue>> GetFilteredClonedList(bool isRuntimeDebug)
        {
            IList<IgnoredIssue> list = ClonedCollection;
            List<StorableItem<IgnoredIssue>> filteredList = new List<StorableItem<IgnoredIssue>>();
            foreach (IgnoredIssue issue in list)
            {
                if(isRuntimeDebug || !issue.IsRuntimeIssue)
                    filteredList.Add(new IgnoredIssueItem(this, issue));
            }
            return filteredList;
        }
    }

    /// <summary>
    /// Event data for the owner's request for an issue's criteria text; the handler fills
    /// CriteriaText, which starts as null.
    /// </summary>
    internal sealed class ShowingCriteriaTextEventArgs : EventArgs
    {
        internal readonly IgnoredIssueItem Issue;
        internal string CriteriaText;

        internal ShowingCriteriaTextEventArgs(IgnoredIssueItem issue)
        {
            Issue = issue;
        }
    }
}
