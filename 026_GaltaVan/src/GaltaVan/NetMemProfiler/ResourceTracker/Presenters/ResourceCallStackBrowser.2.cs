/*
 * A compared-snapshot call stack browser narrowed to one tracked resource, held in
 * currentResource. Assigning Resource triggers a new retrieval: BeginRetrieveEntries asks the
 * profiler analyzer for compared call stacks filtered to that resource, and EndRetrieveEntries
 * unpacks the typed result. The sort-entry and view-info overrides pick the count columns. They
 * show plain counts normally and "Associated" counts when ReferrerFilters.MoreCounts() is true,
 * gated by ShowLive, ShowAllocations and whether the resource has a byte size. Reset clears
 * currentResource, so no retrieval is started until a new Resource is assigned.
 */
namespace GaltaVan.NetMemProfiler.ResourceTracker.Presenters {
    public class ResourceCallStackBrowser : ProfilerUi.ComparedCallStackBrowser {
        public ResourceCallStackBrowser(ProfilerUi.IMainPresenter mainPresenter, ProfilerUi.ProfilerBrowserView browserView, ProfilerUi.IProgressView progressView)
            : base(mainPresenter, browserView, progressView) {
        }

        /// <summary>
        /// The base reset runs first; clearing currentResource afterwards makes
        /// BeginRetrieveEntries return null until Resource is set again.
        /// </summary>
        public override void Reset() {
            base.Reset();
            currentResource = null;
        }

        /// <summary>
        /// Always true, so this browser takes the asynchronous Begin/End retrieval path of the base
        /// class.
        /// </summary>
        protected override bool UseAsyncRetrieve {
            get {
                return true;
            }
        }

        /// <summary>
        /// With no resource selected, no operation is started and null is returned. Otherwise the
        /// filter is built from the analyzer and the selected resource, combined with the current
        /// call stack level and function visibility.
        /// </summary>
        protected override GaltaVan.Threading.AsyncOp BeginRetrieveEntries() {
            if (currentResource != null) {
                return this._profilerAnalyzer.GetComparedCallStacksAsync(new GaltaVan.Profiler.Memory.TypeAndResourceFilter(_profilerAnalyzer, currentResource.Resource), this.SelectedLevel, this.FunctionVisibility, true, null);
            } else {
                return null;
            }
        }

        /// <summary>
        /// Returns null when the operation finished without a result. Otherwise e must be the
        /// generic completion args holding a read-only collection of compared call stacks, or the
        /// cast throws InvalidCastException.
        /// </summary>
        protected override System.Collections.Generic.IList<GaltaVan.Profiler.Memory.ComparedInstanceSetCallStack> EndRetrieveEntries(GaltaVan.Threading.OperationCompletedEventArgs e) {
            dbgLogger.Debug("EndRetrieveEntries enter");
            if (e.HasResult) {
                var typedResult
                    = (GaltaVan.Threading.OperationCompletedEventArgs<System.Collections.ObjectModel.ReadOnlyCollection<GaltaVan.Profiler.Memory.ComparedInstanceSetCallStack>>)e;
                dbgLogger.Debug("EndRetrieveEntries leave: " + typedResult.Result.Count);
                return typedResult.Result;
            }

            return null;
        }

        /// <summary>
        /// Every call stack shown here must be a ComparedResourceCallStack, since the cast throws
        /// for any other subclass.
        /// </summary>
        protected override ProfilerUi.InfoBuilder CreateInfoBuilder(GaltaVan.Profiler.Memory.ComparedInstanceSetCallStack callStack, System.TimeSpan timeBetweenSnapshots, bool showPerSec, bool showUtilPercent) {
            return new ProfilerUi.ComparedResourceCallStackText((GaltaVan.Profiler.Memory.ResourceTracker.ComparedResourceCallStack)callStack, timeBetweenSnapshots, showPerSec, showUtilPercent);
        }

        public GaltaVan.Profiler.Memory.ResourceTracker.ComparedResourceInfo Resource {
            get {
                return currentResource;
            }
            // Assigning a value equal to the current one does nothing. Any different value,
            // including null, clears or refetches the entries through RetrieveAndUpdateEntries.
            set {
                if (currentResource != value) {
                    currentResource = value;
                    this.RetrieveAndUpdateEntries();
                }
            }
        }

        /// <summary>
        /// Byte columns appear only for memory resources, or for any resource while none is
        /// selected; the associated branch also allows them when HasAssociatedSize is true. For
        /// example, with ShowLive and ShowAllocations on, a non-memory resource, no extra counts
        /// and isSingleFieldSet false, entries receives LiveInstancesCount, NewLiveInstancesCount
        /// and AllocatedInstancesCount, and secondaryEntries stays empty.
        /// </summary>
        protected override void AppendStandardSortEntries(System.Collections.Generic.List<string> entries, System.Collections.Generic.List<string> secondaryEntries, bool isSingleFieldSet) {
            if (!ReferrerFilters.MoreCounts()) {
                bool memoryResource = currentResource == null || currentResource.Resource.IsMemoryResource;

                if (this.ShowLive) {
                    entries.Add("LiveInstancesCount");
                    entries.Add("NewLiveInstancesCount");
                }

                if (this.ShowAllocations) {
                    entries.Add("AllocatedInstancesCount");

                    if (memoryResource) {
                        entries.Add("AllocatedBytesCount");
                    }
                }

                // Live byte columns join the primary list only for a single field set; otherwise
                // they go to the secondary list.
                System.Collections.Generic.List<string> liveEntries = isSingleFieldSet ? entries : secondaryEntries;

                if (memoryResource && this.ShowLive) {
                    liveEntries.Add("LiveBytesCount");
                    liveEntries.Add("NewLiveBytesCount");
                }
            } else {
                bool memoryResource = currentResource == null || currentResource.Resource.IsMemoryResource || currentResource.HasAssociatedSize;

                if (this.ShowLive) {
                    entries.Add("AssociatedLiveInstancesCount");
                    entries.Add("AssociatedNewLiveInstancesCount");
                }

                if (this.ShowAllocations) {
                    entries.Add("AssociatedAllocatedInstancesCount");

                    if (memoryResource) {
                        entries.Add("AssociatedAllocatedBytesCount");
                    }
                }

                // Same routing as the plain branch, applied to the associated live byte columns.
                System.Collections.Generic.List<string> liveEntries = isSingleFieldSet ? entries : secondaryEntries;

                if (memoryResource && this.ShowLive) {
                    liveEntries.Add("AssociatedLiveBytesCount");
                    liveEntries.Add("AssociatedNewLiveBytesCount");
                }
            }
        }

        /// <summary>
        /// Dispose, heap utilization and leak assertion views all reuse the standard layout with
        /// isSingleFieldSet false, so their live byte columns always go to secondaryEntries.
        /// </summary>
        protected override void AppendDisposeSortEntries(System.Collections.Generic.List<string> entries, System.Collections.Generic.List<string> secondaryEntries) {
            this.AppendStandardSortEntries(entries, secondaryEntries, false);
        }

        protected override void AppendHeapUtilizationSortEntries(System.Collections.Generic.List<string> entries, System.Collections.Generic.List<string> secondaryEntries) {
            this.AppendStandardSortEntries(entries, secondaryEntries, false);
        }

        protected override void AppendLeakAssertionSortEntries(System.Collections.Generic.List<string> entries, System.Collections.Generic.List<string> secondaryEntries) {
            this.AppendStandardSortEntries(entries, secondaryEntries, false);
        }
        
        /// <summary>
        /// Builds the header and contents to match the sort columns, starting with the
        /// creation-context image of the selected entry.
        /// </summary>
        protected override void AppendStandardViewInfo(ProfilerUi.InfoBuilder headerBuilder, ProfilerUi.InfoBuilder contentsBuilder, bool isSingleFieldSet) {
            dbgLogger.Debug("AppendStandardViewInfo enter");
            this.AppendImages(headerBuilder);
            if (!ReferrerFilters.MoreCounts()) {
                bool memoryResource = currentResource == null || currentResource.Resource.IsMemoryResource;

                if (this.ShowLive) {
                    headerBuilder.AppendString("LiveInstancesCount");
                    headerBuilder.AppendString("NewLiveInstancesCount");
                }
                if (this.ShowAllocations) {
                    // In this branch the separator comes before the allocation columns; the
                    // associated branch instead places it after the live counts.
                    headerBuilder.AppendSeparator();
                    headerBuilder.AppendString("AllocatedInstancesCount");
                    if (memoryResource) {
                        headerBuilder.AppendString("AllocatedBytesCount");
                    }
                }

                if (memoryResource && this.ShowLive) {
                    // Live byte columns go to the header only for a single field set, matching the
                    // routing used for sort entries.
                    ProfilerUi.InfoBuilder liveBuilder = isSingleFieldSet ? headerBuilder : contentsBuilder;
                    liveBuilder.AppendString("LiveBytesCount");
                    liveBuilder.AppendString("NewLiveBytesCount");
                }
            } else {
                bool memoryResource = currentResource == null || currentResource.Resource.IsMemoryResource || currentResource.HasAssociatedSize;

                if (this.ShowLive) {
                    headerBuilder.AppendString("AssociatedLiveInstancesCount");
                    headerBuilder.AppendString("AssociatedNewLiveInstancesCount");
                    headerBuilder.AppendSeparator();
                }
                if (this.ShowAllocations) {
                    headerBuilder.AppendString("AssociatedAllocatedInstancesCount");
                    if (memoryResource) {
                        headerBuilder.AppendString("AssociatedAllocatedBytesCount");
                    }
                }

                if (memoryResource && this.ShowLive) {
                    // Unlike the plain branch, associated live byte columns always go to
                    // contentsBuilder, whatever isSingleFieldSet is, and are followed by a
                    // separator.
                    ProfilerUi.InfoBuilder liveBuilder = contentsBuilder;
                    liveBuilder.AppendString("AssociatedLiveBytesCount");
                    liveBuilder.AppendString("AssociatedNewLiveBytesCount");
                    liveBuilder.AppendSeparator();
                }
            }
            dbgLogger.Debug("AppendStandardViewInfo leave");
        }

        /// <summary>
        /// Adds an icon with a tooltip naming the creation context of the selected call stack.
        /// Nothing is added when no entry is selected or the context is not one of the three
        /// listed.
        /// </summary>
        private void AppendImages(ProfilerUi.InfoBuilder headerBuilder) {
            GaltaVan.Profiler.Memory.ComparedInstanceSetCallStack resourceCallStack = this.SelectedEntry;
            if (resourceCallStack != null) {
                switch (resourceCallStack.CallStack.CallContext) {
                    case GaltaVan.Profiler.CallContext.UnmanagedCreation:
                        headerBuilder.AppendImage("UnmanagedInterop.png", "Creation context: Unmanaged interop");
                        break;
                    case GaltaVan.Profiler.CallContext.ManagedCreation:
                        headerBuilder.AppendImage("ManagedRuntime.png", "Creation context: Managed runtime");
                        break;
                    case GaltaVan.Profiler.CallContext.OtherCreation:
                        headerBuilder.AppendImage("OtherUnmanaged.png", "Creation context: Other unmanaged");
                        break;
                    default:
                        // Skip call context
                        break;
                }
            }
        }

        /// <summary>
        /// Each of these three view kinds delegates to the standard layout with isSingleFieldSet
        /// false.
        /// </summary>
        protected override void AppendDisposeViewInfo(ProfilerUi.InfoBuilder headerBuilder, ProfilerUi.InfoBuilder contentsBuilder) {
            this.AppendStandardViewInfo(headerBuilder, contentsBuilder, false);
        }

        protected override void AppendHeapUtilizationViewInfo(ProfilerUi.InfoBuilder headerBuilder, ProfilerUi.InfoBuilder contentsBuilder) {
            this.AppendStandardViewInfo(headerBuilder, contentsBuilder, false);
        }

        protected override void AppendLeakAssertionViewInfo(ProfilerUi.InfoBuilder headerBuilder, ProfilerUi.InfoBuilder contentsBuilder) {
            this.AppendStandardViewInfo(headerBuilder, contentsBuilder, false);
        }
        
        /// <summary>
        /// Adds no behaviour of its own and only forwards the selection to the base class.
        /// </summary>
        protected override void OnEntrySelected(GaltaVan.Profiler.Memory.ComparedInstanceSetCallStack callStack) {
            base.OnEntrySelected(callStack);
        }

        /// <summary>
        /// Shared by all instances and named after the full class name; it writes the enter and
        /// leave debug traces in EndRetrieveEntries and AppendStandardViewInfo.
        /// </summary>
        private static readonly GaltaVan.Diagnostics.ILogger dbgLogger
            = GaltaVan.Diagnostics.LoggerManager.GetLogger(
                    "GaltaVan.NetMemProfiler.ResourceTracker.Presenters.ResourceCallStackBrowser");
    }
}
