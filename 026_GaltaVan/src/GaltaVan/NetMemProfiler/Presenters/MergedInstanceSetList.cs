/*
 * Supplies data-bound profiler views with their values and reacts to UI and session events.
 * MergedInstanceSetList turns each compared instance set row plus a column name into a cell value,
 * choosing by row kind (type, single type, filter or resource) and by view-state flags.
 * Analysis-issue cells come only from a per-type cache that AssignAnalysisResult rebuilds.
 * RecentFilesMenu and TasksPresenter respond to session and environment changes by pushing state
 * into their views and handing user choices to the session's profile-config manager.
 * TasksPresenter keeps the object for the active guide in field v, and the ActiveGuide setter
 * swaps it in a fixed detach, validate, create, attach order.
 */
namespace GaltaVan.NetMemProfiler.Presenters
{
    using System;
    using System.Collections.Generic;
    using ProfilerUi;
    using GaltaVan.Metadata;
    using GaltaVan.Metadata.Managed;
    using GaltaVan.Profiler.Memory;
    using GaltaVan.Profiler.Memory.Analysis;
    using GaltaVan.Profiler.Memory.ResourceTracker;
    internal sealed partial class MergedInstanceSetList : ReadOnlyBindingList
    {
        /// <summary>
        /// Column names and value types for the list; each name is the string GetValue switches on,
        /// and a name with no matching case falls through to GetValue's final return null, leaving
        /// that column blank for every row.
        /// </summary>
        private static readonly ReadOnlyBindingList.PropertyDefinition[] properties = new ReadOnlyBindingList.PropertyDefinition[]{
            new ReadOnlyBindingList.PropertyDefinition("IsResource", typeof(bool)),
            new ReadOnlyBindingList.PropertyDefinition("IsFilter", typeof(bool)),
            new ReadOnlyBindingList.PropertyDefinition("AssemblyOrModule", typeof(string)),
            new ReadOnlyBindingList.PropertyDefinition("AnalysisIssue", typeof(int)),
            new ReadOnlyBindingList.PropertyDefinition("Namespace", typeof(string)),
            new ReadOnlyBindingList.PropertyDefinition("Name", typeof(string)),
            new ReadOnlyBindingList.PropertyDefinition("FullName", typeof(string)),
            new ReadOnlyBindingList.PropertyDefinition("LiveInstancesCount", typeof(int)),
            new ReadOnlyBindingList.PropertyDefinition("NewLiveInstancesCount", typeof(int)),
            new ReadOnlyBindingList.PropertyDefinition("RemovedLiveInstancesCount", typeof(int)),
            new ReadOnlyBindingList.PropertyDefinition("DeltaLiveInstancesCount", typeof(int)),
            new ReadOnlyBindingList.PropertyDefinition("LiveBytesCount", typeof(long)),
            new ReadOnlyBindingList.PropertyDefinition("NewLiveBytesCount", typeof(long)),
            new ReadOnlyBindingList.PropertyDefinition("RemovedLiveBytesCount", typeof(long)),
            new ReadOnlyBindingList.PropertyDefinition("MaxSize", typeof(long)),
            new ReadOnlyBindingList.PropertyDefinition("MinSize", typeof(long)),
            new ReadOnlyBindingList.PropertyDefinition("DeltaLiveBytesCount", typeof(long)),
            new ReadOnlyBindingList.PropertyDefinition("AllocatedInstancesCount", typeof(double)),
            new ReadOnlyBindingList.PropertyDefinition("AllocatedBytesCount", typeof(double)),
            new ReadOnlyBindingList.PropertyDefinition("DisposedInstancesCount", typeof(int)),
            new ReadOnlyBindingList.PropertyDefinition("NewDisposedInstancesCount", typeof(int)),
            new ReadOnlyBindingList.PropertyDefinition("RemovedDisposedInstancesCount", typeof(int)),
            new ReadOnlyBindingList.PropertyDefinition("DeltaDisposedInstancesCount", typeof(int)),
            new ReadOnlyBindingList.PropertyDefinition("UndisposedInstancesCount", typeof(int)),
            new ReadOnlyBindingList.PropertyDefinition("DeltaUndisposedInstancesCount", typeof(int)),
            new ReadOnlyBindingList.PropertyDefinition("FinalizedInstancesCount", typeof(int)),
            new ReadOnlyBindingList.PropertyDefinition("DeltaFinalizedInstancesCount", typeof(int)),
            new ReadOnlyBindingList.PropertyDefinition("MemoryLeakInstancesCount", typeof(int)),
            new ReadOnlyBindingList.PropertyDefinition("DeltaMemoryLeakInstancesCount", typeof(int)),
            new ReadOnlyBindingList.PropertyDefinition("Gen0AllocsCount", typeof(double)),
            new ReadOnlyBindingList.PropertyDefinition("Gen1AllocsCount", typeof(double)),
            new ReadOnlyBindingList.PropertyDefinition("Gen2AllocsCount", typeof(double)),
            new ReadOnlyBindingList.PropertyDefinition("LargeAllocsCount", typeof(double)),
            new ReadOnlyBindingList.PropertyDefinition("UnreachableInstancesCount", typeof(int)),
            new ReadOnlyBindingList.PropertyDefinition("UnreachableBytesCount", typeof(long)),
            new ReadOnlyBindingList.PropertyDefinition("PeakInstancesCount", typeof(int)),
            new ReadOnlyBindingList.PropertyDefinition("PeakBytesCount", typeof(long)),
            new ReadOnlyBindingList.PropertyDefinition("CollectedInstancesCount", typeof(int)),
            new ReadOnlyBindingList.PropertyDefinition("CollectedBytesCount", typeof(long)),
            new ReadOnlyBindingList.PropertyDefinition("HeldInstancesCount", typeof(int)),
            new ReadOnlyBindingList.PropertyDefinition("HeldBytesCount", typeof(long))
        };
        /// <summary>
        /// Gets a cell by switching on the column name after working out the row kind once:
        /// typeInfo and resInfo are null unless the row is that subtype, and most cases branch on
        /// them. A column that does not apply to the row kind returns null rather than zero, so the
        /// cell stays empty instead of showing a misleading count. The component must be a
        /// ComparedInstanceSetInfo, or the opening cast throws.
        /// </summary>
        public override object GetValue(object component, string field)
        {
            ComparedInstanceSetInfo item = ((ComparedInstanceSetInfo)(component));
            // The as casts give null for other row kinds; these two values, with the view-state
            // flags, choose the branch in nearly every case below.
            ComparedTypeInfo typeInfo = item as ComparedTypeInfo;
            ComparedResourceInfo resInfo = item as ComparedResourceInfo;
            switch (field)
            {
                case "IsResource":
                    // True exactly when the row is a ComparedResourceInfo.
                    return (!((resInfo == null)));
                case "IsFilter":
                    return ((item is ComparedFilterInfo));
                // Only single-type rows whose type has an entry in m_cachedTypeIssues get a value;
                // every other row breaks out and ends at the final null.
                case "AnalysisIssue":
                    ComparedSingleTypeInfo issueTypeInfo = item as ComparedSingleTypeInfo;
                    AnalysisIssueList analysisIssues;
                    // The cache holds only types that had at least one issue when
                    // AssignAnalysisResult last ran, so types without issues fall through to null
                    // here.
                    if ((issueTypeInfo != null) && m_cachedTypeIssues.TryGetValue(issueTypeInfo.TypeInfo, out analysisIssues))
                    {
                        return (int)analysisIssues.A;
                    }
                    break;
                case "Namespace":
                    ComparedSingleTypeInfo singleTypeInfo = item as ComparedSingleTypeInfo;
                    if ((singleTypeInfo != null))
                    {
                        // The cell is an IssueRow pairing a CommandMode with text: Default plus
                        // the namespace for managed types, Custom plus the resource's SystemName
                        // for resource rows.
                        return new IssueRow(CommandMode.Default, nameProvider.GetNamespace(singleTypeInfo.TypeInfo));
                    }
                    if ((resInfo != null))
                    {
                        return new IssueRow(CommandMode.Custom, resInfo.Resource.SystemName);
                    }
                    break;
                case "AssemblyOrModule":
                    singleTypeInfo = item as ComparedSingleTypeInfo;
                    if (singleTypeInfo != null)
                    {
                        return new IssueRow(CommandMode.Default, NameFormatter.N(singleTypeInfo.TypeInfo.Assembly));
                    }
                    if ((resInfo != null))
                    {
                        // Modules are looked up only when m_owner.M exists; otherwise
                        // NameFormatter.y receives null.
                        UnmanagedModule[] resourceModules = ((m_owner.M != null) ? m_owner.M.GetResourceModules(resInfo.Resource) : null);
                        return new IssueRow(CommandMode.Custom, NameFormatter.y(resourceModules));
                    }
                    break;
                case "FullName":
                    // FullName is read the same way for every row kind.
                    return item.FullName;
                case "Name":
                    singleTypeInfo = item as ComparedSingleTypeInfo;
                    if ((singleTypeInfo != null))
                    {
                        // Managed types show their nested name from nameProvider, resources their
                        // ResourceName; other row kinds get null.
                        return nameProvider.GetNestedName(singleTypeInfo.TypeInfo);
                    }        
                    if ((resInfo != null))
                    {
                        return resInfo.Resource.ResourceName;
                    }
                    break;
                case "LiveInstancesCount":
                    // When viewState.NM() is true and the row is a resource, the resource's
                    // Associated count replaces the row's own count; every other combination uses
                    // the row's value. The New and Removed instance columns below follow the same
                    // rule.
                    if (((viewState.NM() 
                                && (resInfo != null))))
                    {
                        return resInfo.AssociatedLiveInstancesCount;
                    }
                    return item.LiveInstancesCount;
                case "NewLiveInstancesCount":
                    if (((viewState.NM() 
                                && (resInfo != null))))
                    {
                        return resInfo.AssociatedNewLiveInstancesCount;
                    }
                    return item.NewLiveInstancesCount;
                case "RemovedLiveInstancesCount":
                    if (((viewState.NM() 
                                && (resInfo != null))))
                    {
                        return resInfo.AssociatedRemovedLiveInstancesCount;
                    }
                    return item.RemovedLiveInstancesCount;
                // For resource rows in dual-session mode the delta is blank, and this check runs
                // before the NM test, so NM cannot bring the value back; non-resource rows always
                // get the row's own delta.
                case "DeltaLiveInstancesCount":
                    if ((resInfo != null))
                    {
                        if (m_dualSessions)
                        {
                            return null;
                        }
                        if (viewState.NM())
                        {
                            return resInfo.AssociatedDeltaLiveInstancesCount;
                        }
                    }
                    return item.DeltaLiveInstancesCount;
                // Three tiers: NM mode with a resource row gives the associated bytes; a resource
                // row outside NM mode gives bytes only if IsMemoryResource, else null; any other
                // row gives its own bytes. For example, a non-memory resource with NM off shows an
                // empty cell.
                case "LiveBytesCount":
                    if (((viewState.NM() 
                                && (resInfo != null))))
                    {
                        return resInfo.AssociatedLiveBytesCount;
                    }
                    if ((resInfo != null))
                    {
                        // The cast to long? gives both branches of the conditional a common type
                        // with null.
                        return (resInfo.Resource.IsMemoryResource ? ((long?)item.LiveBytesCount) : null);
                    }
                    return item.LiveBytesCount;
                case "NewLiveBytesCount":
                    if (((viewState.NM() 
                                && (resInfo != null))))
                    {
                        return resInfo.AssociatedNewLiveBytesCount;
                    }
                    if ((resInfo != null))
                    {
                        // This column reads the row's NewBytesCount, and RemovedLiveBytesCount
                        // below reads RemovedBytesCount, so the column names and the member names
                        // differ.
                        return (resInfo.Resource.IsMemoryResource ? ((long?)item.NewBytesCount) : null);
                    }
                    return item.NewBytesCount;
                case "RemovedLiveBytesCount":
                    if (((viewState.NM() 
                                && (resInfo != null))))
                    {
                        return resInfo.AssociatedRemovedLiveBytesCount;
                    }
                    if ((resInfo != null))
                    {
                        return (resInfo.Resource.IsMemoryResource ? ((long?)item.RemovedBytesCount) : null);
                    }
                    return item.RemovedBytesCount;
                case "MaxSize":
                    if (((viewState.NM() 
                                && (resInfo != null))))
                    {
                        // In NM mode a resource without an associated size shows null instead of
                        // AssociatedMaxSize; MinSize below follows the same rule.
                        return (resInfo.HasAssociatedSize ? ((long?)resInfo.AssociatedMaxSize) : null);
                    }
                    if ((resInfo != null))
                    {
                        return (resInfo.Resource.IsMemoryResource ? ((long?)item.MaxSize) : null);
                    }
                    return item.MaxSize;
                case "MinSize":
                    if (((viewState.NM() 
                                && (resInfo != null))))
                    {
                        return (resInfo.HasAssociatedSize ? ((long?)resInfo.AssociatedMinSize) : null);
                    }
                    if ((resInfo != null))
                    {
                        return (resInfo.Resource.IsMemoryResource ? ((long?)item.MinSize) : null);
                    }
                    return item.MinSize;
                case "DeltaLiveBytesCount":
                    // The dual-session check comes first, so a resource row is blank in
                    // dual-session mode even when NM is on.
                    if (((resInfo != null) && m_dualSessions))
                    {
                        return null;
                    }
                    if (((viewState.NM() 
                                && (resInfo != null))))
                    {
                        // Same as MaxSize: HasAssociatedSize false gives null even in NM mode.
                        return (resInfo.HasAssociatedSize ? ((long?)resInfo.AssociatedDeltaLiveBytesCount) : null);
                    }
                    if ((resInfo != null))
                    {
                        return (resInfo.Resource.IsMemoryResource ? ((long?)item.DeltaLiveBytesCount) : null);
                    }
                    return item.DeltaLiveBytesCount;
                case "AllocatedInstancesCount":
                    // Held as double? so it can be divided into a rate below and still carry null
                    // for missing data.
                    double? allocatedInstancesCount;
                    if (((viewState.NM() 
                                && (resInfo != null))))
                    {
                        allocatedInstancesCount = (resInfo.AssociatedAllocatedInstancesCount);
                    }
                    else
                    {                        
                        // A null count stays null instead of being coerced to zero.
                        allocatedInstancesCount = (((ComparedInstanceSetInfo)(item)).AllocatedInstancesCount != null) ? (double?)((ComparedInstanceSetInfo)(item)).AllocatedInstancesCount : null;
                    }
                    // When viewState.MG() is true the count becomes count divided by
                    // timeBetweenSnapShots, e.g. 500 allocations with timeBetweenSnapShots 2 gives
                    // 250. The left operand is double?, so a null count stays null, and a zero
                    // divisor gives Infinity, or NaN for 0/0, instead of an exception.
                    if (viewState.MG())
                    {
                        allocatedInstancesCount = ((double?)(allocatedInstancesCount / timeBetweenSnapShots));
                    }
                    return allocatedInstancesCount;
                case "AllocatedBytesCount":
                    double? allocatedBytesCount;
                    if (((viewState.NM()
                                && (resInfo != null))))
                    {
                        allocatedBytesCount = (resInfo.AssociatedAllocatedBytesCount);
                    }
                    else if ((resInfo == null) || resInfo.Resource.IsMemoryResource)
                    {
                        // Reached for non-resource rows and for memory resources outside NM mode;
                        // non-memory resources fall to the else branch and show null.
                        allocatedBytesCount = (((ComparedInstanceSetInfo)(item)).AllocatedBytesCount.HasValue ? (double?)((ComparedInstanceSetInfo)(item)).AllocatedBytesCount : null);
                    }
                    else
                    {
                        allocatedBytesCount = null;
                    }
                    // The same optional division by timeBetweenSnapShots as the instance column.
                    if (viewState.MG())
                    {
                        allocatedBytesCount = ((double?)(allocatedBytesCount / timeBetweenSnapShots));
                    }
                    return allocatedBytesCount;
                case "DisposedInstancesCount":
                    // The disposal, finalization and leak columns exist only for ComparedTypeInfo
                    // rows; resources, filters and other rows get null.
                    return (typeInfo != null) ? (typeInfo.DisposedInstancesCount) : null;
                case "NewDisposedInstancesCount":
                    return (typeInfo != null) ? (typeInfo.NewDisposedInstancesCount) : null;
                case "RemovedDisposedInstancesCount":
                    return (typeInfo != null) ? (typeInfo.RemovedDisposedInstancesCount) : null;
                case "DeltaDisposedInstancesCount":
                    return (typeInfo != null) ? (typeInfo.DeltaDisposedInstancesCount) : null;
                case "UndisposedInstancesCount":
                    return (typeInfo != null) ? (typeInfo.UndisposedInstancesCount) : null;
                case "DeltaUndisposedInstancesCount":
                    return (typeInfo != null) ? (typeInfo.DeltaUndisposedInstancesCount) : null;
                case "FinalizedInstancesCount":
                    return (typeInfo != null) ? (typeInfo.FinalizedInstancesCount) : null;
                case "DeltaFinalizedInstancesCount":
                    return (typeInfo != null) ? (typeInfo.DeltaFinalizedInstancesCount) : null;
                case "MemoryLeakInstancesCount":
                    return (typeInfo != null) ? (typeInfo.MemoryLeakInstancesCount) : null;
                case "DeltaMemoryLeakInstancesCount":
                    return (typeInfo != null) ? (typeInfo.DeltaMemoryLeakInstancesCount) : null;
                // The four GC allocation columns share one body: non-type rows return null, and
                // the inner switch picks which count to read before one scaling step is applied to
                // all of them.
                case "Gen0AllocsCount":
                case "Gen1AllocsCount":
                case "Gen2AllocsCount":
                case "LargeAllocsCount":
                    if ((typeInfo == null))
                    {
                        return null;
                    }
                    double? gcValue = null;
                    switch (field)
                    {
                        case "Gen0AllocsCount":
                            gcValue = (typeInfo.Gen0AllocsCount != null) ? (double?)typeInfo.Gen0AllocsCount : null;
                            break;
                        case "Gen1AllocsCount":
                            gcValue = (typeInfo.Gen1AllocsCount != null) ? (double?)typeInfo.Gen1AllocsCount : null;
                            break;
                        case "Gen2AllocsCount":
                            gcValue = (typeInfo.Gen2AllocsCount != null) ? (double?)typeInfo.Gen2AllocsCount : null;
                            break;
                        case "LargeAllocsCount":
                            gcValue = (typeInfo.LargeAllocsCount != null) ? (double?)typeInfo.LargeAllocsCount : null;
                            break;
                    }
                    // Averaging takes priority over the rate: when Ml() is true the count is
                    // divided by AllocatedInstancesCount and MG() is not checked. For example,
                    // Gen0AllocsCount 30 with 120 allocated instances gives 0.25.
                    if (viewState.Ml()) // Average allocations
                    {
                        // An allocated count of exactly zero returns null instead of dividing by
                        // zero; a null allocated count skips this and the lifted division then
                        // makes gcValue null.
                        if (((ComparedInstanceSetInfo)(typeInfo)).AllocatedInstancesCount == 0 && ((ComparedInstanceSetInfo)(typeInfo)).AllocatedInstancesCount != null)
                            return null;
                        gcValue = ((double?)(gcValue / ((ComparedInstanceSetInfo)(typeInfo)).AllocatedInstancesCount));
                    }
                    else if(viewState.MG())
                    {
                        // Otherwise, when MG() is true, the count becomes a rate per
                        // timeBetweenSnapShots, as in the allocation columns.
                        gcValue = ((double?)(((double?)(gcValue / timeBetweenSnapShots))));
                    }
                    return gcValue;
                case "UnreachableInstancesCount":
                    // The cast to object gives both branches of the conditional a common type with
                    // null; the remaining columns show a value only for ComparedTypeInfo rows.
                    return typeInfo != null ? (object)(typeInfo.UnreachableInstancesCount) : null;
                case "UnreachableBytesCount":
                    return typeInfo != null ? (object)(typeInfo.UnreachableBytesCount) : null;
                case "PeakInstancesCount":
                    return typeInfo != null ? (object)(typeInfo.PeakInstancesCount) : null;
                case "PeakBytesCount":
                    return typeInfo != null ? (object)(typeInfo.PeakBytesCount) : null;
                case "CollectedInstancesCount":
                    return typeInfo != null ? (object)(typeInfo.CollectedInstancesCount) : null;
                case "CollectedBytesCount":
                    return typeInfo != null ? (object)(typeInfo.CollectedBytesCount) : null;
                case "HeldInstancesCount":
                    return typeInfo != null ? (object)(typeInfo.HeldInstancesCount) : null;
                case "HeldBytesCount":
                    return typeInfo != null ? (object)(typeInfo.HeldBytesCount) : null;
            }
            // Unknown column names, and cases that break because the row kind does not fit, end
            // here with an empty cell.
            return null;
        }
        /// <summary>
        /// Issue lists per managed type, filled only by AssignAnalysisResult and read by the
        /// AnalysisIssue column and GetCachedTypeIssues.
        /// </summary>
        private IDictionary<ManagedType, AnalysisIssueList> m_cachedTypeIssues = new Dictionary<ManagedType, AnalysisIssueList>();
        /// <summary>
        /// Replaces the whole cache: it is cleared first, so types from an earlier analysis never
        /// linger. A null dictionary leaves the cache empty, and entries with a null or empty issue
        /// array are skipped, so every cached entry has at least one issue.
        /// </summary>
        internal void AssignAnalysisResult(IDictionary<ManagedType, FoundAnalysisIssue[]> typeIssues)
        {
            m_cachedTypeIssues.Clear();
            if ((typeIssues != null))
            {
                foreach (KeyValuePair<ManagedType, FoundAnalysisIssue[]> kvp in typeIssues)
                {
                    ManagedType type = kvp.Key;
                    FoundAnalysisIssue[] issues = kvp.Value;
                    if (((issues != null) 
                                && (issues.Length > 0)))
                    {
                        m_cachedTypeIssues.Add(type, new AnalysisIssueList(issues));
                    }
                }
            }
        }
        /// <summary>
        /// Returns null when the type has no entry, because TryGetValue sets the out value to its
        /// default on a miss.
        /// </summary>
        internal AnalysisIssueList GetCachedTypeIssues(ManagedType managedType)
        {
            AnalysisIssueList analysisProblem;
            m_cachedTypeIssues.TryGetValue(managedType, out analysisProblem);
            return analysisProblem;
        }
    }
}
namespace ProfilerUi
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Windows.Forms;
    using GaltaVan.Diagnostics;
    using GaltaVan.Profiler;
    internal sealed partial class RecentFilesMenu : BrowserBase
    {
        /// <summary>
        /// Builds the recent-files entries from the stored strings: at most three entries with
        /// non-empty file names, in stored order, then a fixed Browse entry with an empty path, all
        /// handed to b.Bp in one array.
        /// </summary>
        private void UpdateRecentFiles()
        {
            String[] recentFiles = AppPaths.M.GetStrings(false);
            List<qv> recent = new List<qv>();
            foreach (String file in recentFiles)
            {
                try
                {
                    // Path parsing can throw on a malformed stored path; the catch below skips
                    // that entry so one bad path does not drop the rest.
                    String name = Path.GetFileNameWithoutExtension(file);
                    if (name.Length > 0)
                        recent.Add(new qv(name, file));

                    // The cap is checked after each add, so with five valid paths only the first
                    // three are kept; paths that produced no name do not count toward it.
                    if (recent.Count >= 3)
                        break;
                }
                catch (Exception ex)
                {
                    // Only fatal exceptions, as judged by ExceptionManager, propagate; any other
                    // failure just skips the entry.
                    if (ExceptionManager.IsFatalException(ex))
                        throw;
                }
            }

            // Added last and unconditionally, so the array is never empty even when there are no
            // stored paths.
            recent.Add(new qv("Browse...", ""));
            b.Bp(recent.ToArray());
        }

        /// <summary>
        /// The Free edition disables VisualStudioProjectProfiling and DotNetProfiling and marks the
        /// production-profiling caption as limited to another edition; any other edition enables
        /// both types and uses the plain caption.
        /// </summary>
        private void UpdateEditionState()
        {
            if (GaltaVan.Profiler.ProfilerSettings.Edition == ProfilerEdition.Free)
            {
                b.t(ProfilingType.VisualStudioProjectProfiling, false);
                b.t(ProfilingType.DotNetProfiling, false);
                b.D = "Production code profiling (Professional edition only)";
            }
            else
            {
                b.t(ProfilingType.VisualStudioProjectProfiling, true);
                b.t(ProfilingType.DotNetProfiling, true);
                b.D = "Production code profiling";
            }
        }

        /// <summary>
        /// The base handler runs first, then N, so N sees the updated session.
        /// </summary>
        protected internal override void SessionChanged()
        {
            base.SessionChanged();
            this.N();
        }

        /// <summary>
        /// Same order as SessionChanged: base handling first, then N.
        /// </summary>
        protected internal override void OnEnvironmentChanged()
        {
            base.OnEnvironmentChanged();
            this.N();
        }

        /// <summary>
        /// EditionChanged is a static event, so removing R is what keeps the static event from
        /// holding a reference to this instance after it is disposed.
        /// </summary>
        public override void Dispose()
        {
            ProfilerSettings.EditionChanged -= R;
            base.Dispose();
        }

        /// <summary>
        /// Sends the chosen profiling type to the matching manager method.
        /// VisualStudioStartUpProfiling, VisualStudioExecutableProfiling and any type not listed do
        /// nothing here.
        /// </summary>
        private void OnStartProfiling(object sender, ql args)
        {
            IMainPresenter session = C;
            j.ProfileConfig manager = session.l;

            switch (args.g)
            {
                case ProfilingType.AspNetProfiling:
                    manager.Hz(session);
                    break;
                case ProfilingType.AspNetSimpleBenchmarking:
                case ProfilingType.AspNetSimpleFileBenchmarking:
                case ProfilingType.AspNetStressTest:
                    manager.dW(C);
                    break;
                case ProfilingType.ProductionDotNetProfiling:
                    manager.dJ(C);
                    break;
                case ProfilingType.ProductionAspNetProfiling:
                    manager.dV(C);
                    break;
                case ProfilingType.DotNetProfiling:
                    manager.dp(session);
                    break;
                case ProfilingType.VisualStudioStartUpProfiling:
                case ProfilingType.VisualStudioExecutableProfiling:
                    break;
                case ProfilingType.VisualStudioProjectProfiling:
                    manager.WI(session, true);
                    break;
                case ProfilingType.StartDebuggedApplication:
                    manager.dI(C);
                    break;
                case ProfilingType.VisualStudioStartUpExecutableProfiling:
                    manager.z(session, ProfilingType.VisualStudioStartUpExecutableProfiling, "Profile Visual Studio StartUp Project");
                    break;
            }
        }

        /// <summary>
        /// Passes the path carried by the event, args.c, to the manager together with the current
        /// session.
        /// </summary>
        private void OnRecentFileSelected(object sender, qw args)
        {
            IMainPresenter session = C;
            j.ProfileConfig manager = session.l;

            manager.Vz(session, args.c);
        }
    }

    internal sealed partial class GuideRunnerPresenter : BrowserBase
    {
        /// <summary>
        /// The base receives the session and the parent's N, and the parent is kept in T.
        /// </summary>
        internal GuideRunnerPresenter(IMainPresenter session, SummaryPresenterBase parent)
            : base(session, parent.N)
        {
            T = parent;
        }

        protected internal override void OnInitialize()
        {
            base.OnInitialize();
        }
    }

    internal sealed partial class TasksPresenter : BrowserBase, j.Cl
    {
        /// <summary>
        /// Runs once per type, so every TasksPresenter instance shares one logger.
        /// </summary>
        static TasksPresenter()
        {
            logger = LoggerManager.GetLogger("GaltaVan.NetMemProfiler.Presenters.TasksPresenter");
        }

        private void OnNavigate(object sender, EventArgs args)
        {
            // Passes the default value of j.Kf, not a specific target, to C.ot.
            C.ot(default(j.Kf));
        }

        private void OnRealTimeRefresh(object sender, EventArgs args)
        {
            // Acts only when there is a session that collects in real time; C.V must be a
            // j.IBrowserPresenter, or the cast throws.
            if ((M != null) && M.CollectRealTime)
                ((j.IBrowserPresenter)(C.V)).FA();
        }

        private void OnRunnerCommand(object sender, qY args)
        {
            v.Fc(args.p);
        }

        private void OnGuideSelected(object sender, qi args)
        {
            // Goes through the ActiveGuide setter so that validation and handler swapping happen
            // as they would for any other assignment.
            this.ActiveGuide = args.D;
        }

        private void OnRunnerStatusChanged(object sender, EventArgs args)
        {
            this.UpdateTaskStatuses();
        }

        protected internal override void OnEnvironmentChanged()
        {
            base.OnEnvironmentChanged();
            // View state depends on the environment, so it is recomputed after base handling.
            this.UpdateViewState();
        }

        /// <summary>
        /// Recomputes view state, then rebuilds list t from wZ.q() and pushes it to Q.Bo. Because
        /// the ActiveSession test sits inside the loop, a session that is not an ActiveSession
        /// leaves t empty and Q receives an empty array.
        /// </summary>
        protected internal override void SessionChanged()
        {
            base.SessionChanged();
            this.UpdateViewState();

            t.Clear();
            foreach (var guide in wZ.q())
            {
                ActiveSession session = M as ActiveSession;
                if (session != null)
                    t.Add(guide);
            }

            Q.Bo(t.ToArray());
        }

        /// <summary>
        /// Does nothing while v is null; otherwise, for each item from v.OO(), it passes that item
        /// and the status from v.Ft to Q.z.
        /// </summary>
        private void UpdateTaskStatuses()
        {
            if (v != null)
            {
                foreach (var tt in v.OO())
                {
                    var status = v.Ft(tt);
                    Q.z(tt, status);
                }
            }
        }

        /// <summary>
        /// Read from v, so the getter gives null while no object is held in v.
        /// </summary>
        public j.SettingsEditor ActiveGuide
        {
            get
            {
                if (v == null)
                    return null;
                else
                    return v.OY();
            }
            set
            {
                // Assigning the value already active does nothing, so it does not repeat the
                // detach, the validation or the view update.
                if (value != ActiveGuide)
                {
                    logger.Info("set_ActiveGuide enter");
                    if (v != null)
                    {
                        // The outgoing v gets Ds(null) and Dx with OnRunnerStatusChanged before it
                        // is replaced. The incoming one gets Ds(session) and, at the end, Dr with
                        // the same handler, so these calls must stay paired.
                        v.Ds(null);
                        v.Dx(OnRunnerStatusChanged);
                    }
                    if (value != null)
                    {
                        logger.Info("Setting ActiveGuide");
                        bool valid = true;
                        string message = null;
                        GaltaVan.Profiler.ActiveSession session = M as GaltaVan.Profiler.ActiveSession;
                        // A missing, closed or closing session makes the guide invalid with a
                        // fixed message, without asking the guide.
                        if (session == null || session.State == ActiveSessionState.Closed
                            || session.State == ActiveSessionState.Closing)
                        {
                            logger.Warn("No active session");
                            valid = false;
                            message = "Can only start a profiler guide on an active session.";
                        }
                        else
                        {
                            logger.Info("Validating new guide");
                            // The guide checks itself against the live session and supplies the
                            // message that is shown on failure.
                            valid = value.JI(session, out message);
                        }
                        if (!valid)
                        {
                            logger.Info("Runner cannot be created");
                            // After a failed validation v is null, so no guide stays active even
                            // if one was active before the assignment.
                            MessageBox.Show(message, ".NET Memory Profiler", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                            v = null;
                        }
                        else
                        {
                            logger.Info("Creating runner");
                            v = value.FS(C);
                            v.Ds(session);
                        }
                    }
                    else
                    {
                        logger.Info("Clearing active guide");
                        v = null;
                    }

                    logger.Info("Assigning guide to view");
                    // Q.Bx receives v even when it is null, and statuses are pushed before
                    // OnRunnerStatusChanged is attached, so the view shows current statuses at
                    // once.
                    Q.Bx(v);
                    UpdateTaskStatuses();
                    if (v != null)
                    {
                        v.Dr(OnRunnerStatusChanged);
                    }
                }
            }
        }

        /// <summary>
        /// Q.B is true while the ActiveSession is open, and also when it is closed or closing but v
        /// exists and v.WM() is true; otherwise it is false, including when M is not an
        /// ActiveSession. Q.J mirrors CollectRealTime and is false without an ActiveSession. The
        /// local named v shadows the field, which is why the field is written as this.v.
        /// </summary>
        private void UpdateViewState()
        {
            bool v = false;
            GaltaVan.Profiler.ActiveSession sl = M as GaltaVan.Profiler.ActiveSession;
            if (sl != null)
            {
                if (sl.State != ActiveSessionState.Closed
                            && sl.State != ActiveSessionState.Closing)
                {
                    Q.B = true;
                }
                else if (this.v != null
                            && this.v.WM())
                {
                    Q.B = true;
                }
                else
                {
                    Q.B = false;
                }
                v = sl.CollectRealTime;
            }
            else
            {
                Q.B = false;
            }
            Q.J = v;
        }
    }
}
