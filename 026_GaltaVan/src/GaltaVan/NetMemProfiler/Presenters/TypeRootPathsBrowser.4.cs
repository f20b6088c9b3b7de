/*
 * Drives the root-path browser for a set of type instances: it retrieves root paths
 * asynchronously, filters, sorts and formats them, and turns a selected path into a snapshot
 * navigation. SetInstances stores the filter and instance ids, and it, settings changes and
 * preference changes all lead to RetrieveAndUpdateEntries. EndRetrieveEntries records how many
 * instances the result covered before handing back the path list. OnEntriesUpdated then compares
 * that count with the requested ids to choose a truncation notice. RootPathComparer and
 * RootPathInfoBuilder share the same six field ids that FilterEntry and AppendStandardViewInfo
 * use, so a new column id must be added to all of them.
 */
using DevExpress.Utils;
using j;
using M;
using SharedPresentation;
using GaltaVan;
using GaltaVan.Collections;
using GaltaVan.Diagnostics;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.ResourceTracker;
using GaltaVan.Threading;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Forms;
using u;
using GaltaVan.NetMemProfiler.Presenters;
using DevExpress.XtraBars;
using DevExpress.XtraTreeList.Nodes;
using DevExpress.XtraTreeList;
using DevExpress.XtraEditors.Repository;

namespace GaltaVan.NetMemProfiler.Presenters
{
    public partial class TypeRootPathsBrowser : SortableProfilerBrowser<TypeRootPathInfo>, IBrowserPresenter, IEntryBrowser<TypeRootPathInfo>, IEntryCollection<TypeRootPathInfo>, IDisposableComponent, IDisposable
    {
        /// <summary>
        /// Any property change on the root-path settings re-runs retrieval, so every settings edit
        /// rebuilds the list from scratch.
        /// </summary>
        private void settings_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            this.RetrieveAndUpdateEntries();
        }

        public RootPathsSettings Settings
        {
            get
            {
                return m_settings;
            }
        }

        /// <summary>
        /// The try/finally keeps BeginUpdate and EndUpdate paired even if the property setter
        /// throws, so the view is never left stuck in update mode.
        /// </summary>
        private void Comparison_ComparedSnapshotsChanged(object sender, EventArgs e)
        {
            BeginUpdate();
            try
            {
                BrowserView.U = false;
            }
            finally
            {
                EndUpdate();
            }
        }

        /// <summary>
        /// Only command M is handled, and only while a snapshot navigator exists; otherwise
        /// e.Handled stays false. A path entry with exactly one instance jumps straight to that
        /// instance. Any other count, including zero, wraps the instances in an
        /// InstanceSetFilterDefinition and navigates with that filter. When the selection is not a
        /// path entry, navigation is possible only through a GC handle root that carries a
        /// non-empty instance id.
        /// </summary>
        private void itemView_ProcessUICommand(object source, GaltaVan.UI.ProcessUICommandEventArgs e)
        {
            if (object.ReferenceEquals(e.Command, UICommands.M))
            {
                if (this.SnapshotNavigator != null)
                {
                    e.Handled = true;
                    if (m_itemView.S != null)
                    {
                        TypeRootPathEntry entry = m_itemView.S.Entry as TypeRootPathEntry;
                        if (entry != null)
                        {
                            IList<TypeInstanceId> instances = entry.GetInstances();
                            if (instances.Count == 1)
                            {
                                SnapshotNavigator.ND(instances[0], true, true);
                            }
                            else
                            {
                                // The filter name uses N0 formatting, so for 1234 instances and a
                                // current filter named Foo it reads "1,234 instances in root path
                                // of Foo"; without m_filter the "of ..." part is dropped.
                                string filterName;
                                if (m_filter != null)
                                    filterName = string.Format(Culture.Formatter, "{0:N0} instances in root path of {1}", instances.Count, m_filter.Name);
                                else
                                    filterName = string.Format(Culture.Formatter, "{0:N0} instances in root path", instances.Count);
                                TypeInstancesFilterDefinition filter = new InstanceSetFilterDefinition(instances, filterName, K);
                                SnapshotNavigator.Na(filter, true, true);
                            }
                        }
                        else
                        {
                            // The non-entry case: the selected item may be a root whose referrer
                            // is a GC handle, and then the handle instance itself is the
                            // navigation target.
                            GCHandleRootReferrer gcHandleRoot = m_itemView.S.RootReferer as GCHandleRootReferrer;

                            if (gcHandleRoot != null && gcHandleRoot.GcHandleInstanceId != TypeInstanceId.Empty)
                            {
                                SnapshotNavigator.ND(gcHandleRoot.GcHandleInstanceId, true, true);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Marks command M as handled whether or not anything is selected. Enabled and Text are
        /// changed only when there is a selection, so with no selection they keep whatever state
        /// they already had.
        /// </summary>
        private void itemView_UpdateUICommand(object source, GaltaVan.UI.UpdateUICommandEventArgs e)
        {
            if (object.ReferenceEquals(e.Command, UICommands.M))
            {
                e.Handled = true;

                if (m_itemView.S != null)
                {
                    // Enabled only for root items or GC-handle referrers, which are the cases
                    // itemView_ProcessUICommand can act on.
                    e.CommandUpdater.Enabled = (m_itemView.S.ItemType == TypeRootPathItemType.Root || m_itemView.S.RootReferer is GCHandleRootReferrer);

                    TypeRootPathEntry entry = m_itemView.S.Entry as TypeRootPathEntry;
                    // Text depends on the instance count: a single instance gets a resource text
                    // and every other count, zero included, gets "Show details", matching the
                    // single-instance versus filter split when the command runs.
                    if (entry != null && entry.InstancesCount == 1)
                    {
                        e.CommandUpdater.Text = Resources2.TextResource20;
                    }
                    else
                    {
                        e.CommandUpdater.Text = "Show details";
                    }
                }
            }
        }

        /// <summary>
        /// The base runs first so its preference state is current before the entries are retrieved
        /// again.
        /// </summary>
        protected internal override void PreferencesChanged()
        {
            base.PreferencesChanged();
            RetrieveAndUpdateEntries();
        }



        /// <summary>
        /// Narrows the inherited view to ITypeRootPathsView; a view that does not implement that
        /// interface makes every access throw InvalidCastException.
        /// </summary>
        private ITypeRootPathsView BrowserView
        {
            get
            {
                return (ITypeRootPathsView)base.BrowserView;
            }
        }

        /// <summary>
        /// Picks at most one notice once retrieval has finished. Truncation to MaxEntries takes
        /// priority over partial coverage. While retrieving, the notice is set to null, which
        /// clears any earlier one. For example, 500 retrieved out of 800 requested ids, with no
        /// truncation, gives "Root paths only include 500 (of 800) instances.".
        /// </summary>
        protected override void OnEntriesUpdated(IOperationEventArgs<TypeRootPathInfo> e)
        {
            base.OnEntriesUpdated(e);

            string truncationMessageString = null;
            if (!IsRetrieving)
            {
                // A null id list counts as zero instances, so the partial-coverage notice cannot
                // appear before SetInstances has been called.
                int nInstances = m_instanceIds != null ? m_instanceIds.Count : 0;
                if (EntriesTruncated)
                {
                    truncationMessageString = String.Format(
                        Culture.Formatter,
                        "Too many root paths, only the first {0} paths are shown! Root paths need to be truncated to include all instances.",
                        MaxEntries);
                }
                else if (m_nRetrievedInstances < nInstances)
                {
                    truncationMessageString = String.Format(
                        Culture.Formatter,
                        "Root paths only include {0} (of {1}) instances.",
                        m_nRetrievedInstances,
                        nInstances);
                }
            }

            BrowserView.t = truncationMessageString;
        }

        /// <summary>
        /// Stores the instance count covered by the result, or 0 for a null result, for
        /// OnEntriesUpdated to compare against the requested ids. It also sets the view's l flag to
        /// true whenever any root-path truncation mode other than NoTrunc is active.
        /// </summary>
        private void UpdateRetrievedRootPaths(RetrievedTypeRootPaths retrievedPaths)
        {
            if (retrievedPaths != null)
            {
                m_nRetrievedInstances = retrievedPaths.InstanceCount;
            }
            else
            {
                m_nRetrievedInstances = 0;
            }

            BrowserView.l = (m_settings.RootPathTrunc != RootPathTrunc.NoTrunc);
        }

        /// <summary>
        /// A linear scan that returns the first active entry whose RootPath.Matches the given path.
        /// A null argument, or no match, gives null. This lets the same path be found again after a
        /// new list has been retrieved.
        /// </summary>
        public override TypeRootPathInfo FindMatchingEntry(TypeRootPathInfo entry)
        {
            if (entry != null)
            {
                foreach (TypeRootPathInfo rootPath in this.ActiveEntries)
                {
                    if (rootPath.RootPath.Matches(entry.RootPath))
                        return rootPath;
                }
            }

            return null;
        }

        /// <summary>
        /// Keeps an entry only if the counter behind the sort field is positive, e.g. a path with
        /// LiveBytesCount 0 is dropped when sorting by LiveBytesCount. Any unrecognised field id
        /// filters every entry out.
        /// </summary>
        protected override bool FilterEntry(TypeRootPathInfo rootPath, string sortFieldId)
        {
            switch (sortFieldId)
            {
                case "LiveInstancesCount":
                    return rootPath.LiveInstancesCount > 0;
                case "LiveBytesCount":
                    return rootPath.LiveBytesCount > 0;
                case "NewLiveInstancesCount":
                    return rootPath.NewLiveInstancesCount > 0;
                case "NewLiveBytesCount":
                    return rootPath.NewLiveBytesCount > 0;
                case "DisposedInstancesCount":
                    return rootPath.DisposedInstancesCount > 0;
                case "MemoryLeakInstancesCount":
                    return rootPath.MemoryLeakInstancesCount > 0;
            }

            return false;
        }

        protected override bool UseAsyncRetrieve
        {
            get { return true; }
        }

        /// <summary>
        /// The result must be an OperationCompletedEventArgs&lt;RetrievedTypeRootPaths&gt;; any
        /// other result type throws InvalidCastException here. The retrieved count and truncation
        /// flag are recorded before the path list is returned.
        /// </summary>
        protected override IList<TypeRootPathInfo> EndRetrieveEntries(OperationCompletedEventArgs e)
        {
            if (e.HasResult)
            {
                RetrievedTypeRootPaths retrievedPaths = ((OperationCompletedEventArgs<RetrievedTypeRootPaths>)e).Result;
                UpdateRetrievedRootPaths(retrievedPaths);
                return retrievedPaths.GetTypeRootPaths();
            }
            else
                return null;
        }

        /// <summary>
        /// The time span and the per-second and utilisation flags are ignored: root-path text
        /// depends only on the path's own counters.
        /// </summary>
        protected override InfoBuilder CreateInfoBuilder(TypeRootPathInfo callStack, TimeSpan timeBetweenSnapshots, bool showPerSec, bool showUtilPercent)
        {
            return new RootPathInfoBuilder(callStack);
        }

        protected override IComparer<TypeRootPathInfo> CreateComparer(string sortFieldId, bool showUtilPercent)
        {
            return new RootPathComparer(sortFieldId);
        }

        /// <summary>
        /// Live counts always go in the header, and new-live counts join them only when T is set,
        /// after a dv call. The disposed count is framed by dv calls on both sides, and the leak
        /// count is preceded by one. In single-field-set mode those secondary fields stay in the
        /// header; otherwise they go into the contents builder.
        /// </summary>
        protected override void AppendStandardViewInfo(InfoBuilder headerBuilder, InfoBuilder contentsBuilder, bool isSingleFieldSet)
        {
            headerBuilder.Wi("LiveInstancesCount");
            headerBuilder.Wi("LiveBytesCount");
            if (T)
            {
                headerBuilder.dv();
                headerBuilder.Wi("NewLiveInstancesCount");
                headerBuilder.Wi("NewLiveBytesCount");
            }

            InfoBuilder secondaryHeaderBuilder = isSingleFieldSet ? headerBuilder : contentsBuilder;
            if (IncludeDisposeInstances)
            {
                secondaryHeaderBuilder.dv();
                secondaryHeaderBuilder.Wi("DisposedInstancesCount");
                secondaryHeaderBuilder.dv();
            }
            if (IncludeMemLeakInstances)
            {
                secondaryHeaderBuilder.dv();
                secondaryHeaderBuilder.Wi("MemoryLeakInstancesCount");
            }
        }

        /// <summary>
        /// Heap-utilisation mode shows the standard layout, always with isSingleFieldSet false, so
        /// secondary fields land in the contents builder.
        /// </summary>
        protected override void AppendHeapUtilizationViewInfo(InfoBuilder headerBuilder, InfoBuilder contentsBuilder)
        {
            AppendStandardViewInfo(headerBuilder, contentsBuilder, false);
        }

        /// <summary>
        /// Heap-utilisation sorting offers the same fields as standard sorting.
        /// </summary>
        protected override void AppendHeapUtilizationSortEntries(List<string> entries, List<string> secondaryEntries)
        {
            AppendStandardSortEntries(entries, secondaryEntries, false);
        }

        private sealed partial class RootPathComparer : IComparer<TypeRootPathInfo>
        {
            /// <summary>
            /// Stores the field id only; an unknown id is not detected until the first Compare
            /// call, which then throws.
            /// </summary>
            internal RootPathComparer(string sortField)
            {
                this.sortField = sortField;
            }

            /// <summary>
            /// Sorts in descending order: a path with 10 live instances against one with 4 returns
            /// -1, so the larger count comes first, and equal counts return 0. Every value is
            /// widened to long before comparing. An unknown field throws InvalidOperationException
            /// on the first comparison.
            /// </summary>
            public int Compare(TypeRootPathInfo crp1, TypeRootPathInfo crp2)
            {
                long lval1, lval2;

                switch (sortField)
                {
                    case "LiveInstancesCount":
                        lval1 = crp1.LiveInstancesCount;
                        lval2 = crp2.LiveInstancesCount;
                        break;
                    case "LiveBytesCount":
                        lval1 = crp1.LiveBytesCount;
                        lval2 = crp2.LiveBytesCount;
                        break;
                    case "NewLiveInstancesCount":
                        lval1 = crp1.NewLiveInstancesCount;
                        lval2 = crp2.NewLiveInstancesCount;
                        break;
                    case "NewLiveBytesCount":
                        lval1 = crp1.NewLiveBytesCount;
                        lval2 = crp2.NewLiveBytesCount;
                        break;
                    case "MemoryLeakInstancesCount":
                        lval1 = crp1.MemoryLeakInstancesCount;
                        lval2 = crp2.MemoryLeakInstancesCount;
                        break;
                    case "DisposedInstancesCount":
                        lval1 = crp1.DisposedInstancesCount;
                        lval2 = crp2.DisposedInstancesCount;
                        break;
                    default:
                        throw new InvalidOperationException("Unexpected class field");
                }

                if (lval1 < lval2)
                {
                    return 1;
                }
                else if (lval1 > lval2)
                {
                    return -1;
                }
                else
                {
                    return 0;
                }
            }
        }

        private sealed partial class RootPathInfoBuilder : InfoBuilder
        {
            /// <summary>
            /// Passes a default time span and false for both display flags to the base, since root
            /// paths show no rates or utilisation.
            /// </summary>
            internal RootPathInfoBuilder(TypeRootPathInfo rootPath)
                : base(rootPath, default(TimeSpan), false, false)
            {
                this.rootPath = rootPath;
            }

            /// <summary>
            /// A null path renders as "?" for every field. Instance counts are formatted through bb
            /// and byte counts through bO, and any other field id throws InvalidOperationException.
            /// </summary>
            protected override string GetPlainFieldText(string fieldId, CultureInfo cultureInfo)
            {
                if (rootPath == null)
                {
                    return "?";
                }

                switch (fieldId)
                {
                    case "LiveInstancesCount":
                        return NumberFormatting.bb(rootPath.LiveInstancesCount, cultureInfo);
                    case "LiveBytesCount":
                        return NumberFormatting.bO(rootPath.LiveBytesCount, cultureInfo);
                    case "NewLiveInstancesCount":
                        return NumberFormatting.bb(rootPath.NewLiveInstancesCount, cultureInfo);
                    case "NewLiveBytesCount":
                        return NumberFormatting.bO(rootPath.NewLiveBytesCount, cultureInfo);
                    case "MemoryLeakInstancesCount":
                        return NumberFormatting.bb(rootPath.MemoryLeakInstancesCount, cultureInfo);
                    case "DisposedInstancesCount":
                        return NumberFormatting.bb(rootPath.DisposedInstancesCount, cultureInfo);
                    default:
                        throw new InvalidOperationException("Unexpected field");
                }
            }
        }

        /// <summary>
        /// Stores the filter (used later to name navigation filters) and a collection built by JX
        /// from the ids, with null replaced by an empty array, then re-runs retrieval. m_filter and
        /// m_instanceIds are both set before the retrieval starts.
        /// </summary>
        public void SetInstances(TypeInstancesFilterDefinition filter, IList<TypeInstanceId> instanceIds)
        {
            m_filter = filter;
            m_instanceIds = CollectionUtilities.JX<TypeInstanceId>(instanceIds ?? ArrayUtilities<TypeInstanceId>.Empty, false);
            this.RetrieveAndUpdateEntries();
        }

        /// <summary>
        /// Returns the first active path that contains the given instance id, or null if none does;
        /// when paths overlap, the order of ActiveEntries decides which one is returned.
        /// </summary>
        public TypeRootPathInfo FindRootPathWithInstance(TypeInstanceId typeInstanceId)
        {
            foreach (TypeRootPathInfo rootPath in this.ActiveEntries)
            {
                if (rootPath.Contains(typeInstanceId))
                    return rootPath;
            }

            return null;
        }
    }
}
