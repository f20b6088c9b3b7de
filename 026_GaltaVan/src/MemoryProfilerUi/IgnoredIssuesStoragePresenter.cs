/*
 * Builds the storage entries that hold ignored issues at three levels (application default,
 * project and session) and hands them to the base presenter. Each entry wraps the matching
 * IgnoredIssues collection together with its owner. The debug flag is read once in the constructor
 * and passed both to the window and to every item enumeration. A window event handler fills in the
 * long criteria text of an issue. ResetDefaults asks for confirmation before emptying the cloned
 * collection, and Dispose removes the handler added in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using s;
using GaltaVan.NetMemProfiler.Presenters;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Analysis;

namespace MemoryProfilerUi
{
    internal sealed class IgnoredIssuesStoragePresenter : StorablePresenterBase<IgnoredIssue>
    {
        private readonly ReferencesSettings window;
        /// <summary>
        /// Captured once at construction, so later changes to ProfilerSettings.DebugMode do not
        /// reach this presenter or its window.
        /// </summary>
        private readonly bool debugMode;

        internal IgnoredIssuesStoragePresenter(ReferencesSettings buffersWindow, object view)
            : base(buffersWindow, view)
        {
            this.window = buffersWindow;
            this.debugMode = ProfilerSettings.DebugMode;
            // Until Dispose removes this handler, the window's event holds a reference to this
            // presenter.
            this.window.t += OnWindowPropertyChanged;
            this.window.K = debugMode; 
        }

        protected override String AllIssuesTitle
        {
            get
            {
                return @"(All ignored issues)";
            }
        }

        protected override String CombinedSessionTitle
        {
            get
            {
                return @"(Combined ignored session issues)";
            }
        }

        protected override StorableStorageItem<IgnoredIssue> CreateProjectStorage(ProfilerProject project)
        {
            // The label is formatted with Localization.C; a project whose NameWithoutExtension is
            // "App" gets "Project: App".
            IgnoredIssueStorage sessionEntry =
                new IgnoredIssueStorage(String.Format(Localization.C, "Project: {0}",
                                                           project.NameWithoutExtension),
                                                           ProfilerStorage.Project,
                                                           project.IgnoredIssues,
                                                           project);

            return sessionEntry;
        }

        protected override StorableStorageItem<IgnoredIssue> CreateSessionStorage(ProfilerSession session)
        {
            IgnoredIssueStorage sessionEntry = new IgnoredIssueStorage(String.Format(Localization.C, "Session: {0}", session.DisplayName),
                                                                ProfilerStorage.Session,
                                                                session.IgnoredIssues, 
                                                                session);

            return sessionEntry;
        }

        protected override StorableStorageItem<IgnoredIssue> CreateDefaultStorage(ApplicationHost profiler)
        {
            // The default collection comes from the application host returned by
            // ApplicationHost.rF(), cast to ProfilerApplicationCore; a host of any other type
            // throws InvalidCastException.
            return new IgnoredIssueStorage("Default ignored issues", 
                ProfilerStorage.Default,
                ((ProfilerApplicationCore)ApplicationHost.rF()).DefaultIgnoredIssues,
                ApplicationHost.rF());
        }

        protected override IEnumerable<StorableItem<IgnoredIssue>> GetStorageItems(StorableStorageItem<IgnoredIssue> storageItem)
        {
            // Every Create method here returns an IgnoredIssueStorage, so this cast holds for
            // entries made by this presenter; an entry of another type would throw.
            IgnoredIssueStorage issuesEntry = (IgnoredIssueStorage) storageItem;
            return issuesEntry.Tm(debugMode);
        }

        protected override void SaveDefaults()
        {
            ((ProfilerApplicationCore)ApplicationHost.rF()).SaveDefaultIgnoredIssues();
            ApplicationHost.rF().rT();
        }

        void OnWindowPropertyChanged(Object sender, IgnoredIssueEventArgs e)
        {
            // Fills e.i with the long criteria text of the issue carried in e.w, formatted with
            // Localization.C.
            e.i = e.w.IgnoredIssue.GetLongCriteriaText(Localization.C);
        }

        protected override void ResetDefaults()
        {
            ApplicationHost host = ApplicationHost.rF();
            DialogResult result =
                host.c(
                        "Resetting default ignored issues will remove all user customizations.\r\nDo you want to continue?",
                        MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation);
            // Any answer other than Yes leaves the collection untouched; on Yes it is emptied
            // through ICollection<IgnoredIssue> and then nX is called.
            if (result == DialogResult.Yes)
            {
                ((ICollection<IgnoredIssue>)p.ClonedCollection).Clear();
                nX();
            }
        }

        public override void Dispose()
        {
            // Removes the handler subscribed in the constructor, so that the window no longer
            // calls into this presenter.
            window.t -= OnWindowPropertyChanged;
        }
    }
}
