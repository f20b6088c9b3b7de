/*
 * Lists compared allocation call stacks that can come from either managed types or tracked native
 * resources, and fills in their details. Entries are fetched asynchronously from the comparison,
 * filtered by two include flags that UpdateEntries sets before it triggers a new fetch. Each
 * selected entry is checked at run time. Type call stacks use the base class's view info and a
 * CallStackInfoBuilder. All other entries are treated as resource call stacks and get their own
 * info builder and a shared set of count labels. The dispose, heap-utilization and leak-assertion
 * views all fall back to those same standard labels for resource entries.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GaltaVan.NetMemProfiler.Presenters;
using GaltaVan.NetMemProfiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.NetMemProfiler.ViewModels;
using GaltaVan.Profiler.Presenters;
using GaltaVan.NetMemProfiler.ResourceTracker.Presenters;
using GaltaVan.Threading;

namespace GaltaVan.NetMemProfiler.Presenters {
    public class AllCallStacksBrowser : ComparedCallStackBrowser {
        public AllCallStacksBrowser(ProfilerMainPresenter mainPresenter, CallStacksBrowserViewModel browserView)
            : base(mainPresenter, browserView) {
        }

        /// <summary>
        /// Returning true makes the base browser call RetrieveEntriesAsync instead of a synchronous
        /// retrieve.
        /// </summary>
        protected override bool UseAsyncRetrieve {
            get { return true; }
        }

        protected override async Task<IList<ComparedInstanceSetCallStack>> RetrieveEntriesAsync(OpInfoToken opInfo) {
            // The filter is built from the two include flags at call time, so a fetch always
            // reflects the flags most recently stored by UpdateEntries.
            return await this.Comparison.GetComparedCallStacksAsync(new TypeAndResourceFilter(m_includeManagedAllocations, m_includeNativeAllocations), StackDepth, this.FunctionVisibilityLevel, opInfo);
        }

        protected override InfoBuilder CreateInfoBuilder(
            ComparedInstanceSetCallStack callStack,
            TimeSpan timeBetweenSnapshots,
            bool showPerSec, bool showUtilPercent,
            GaltaVan.Presenters.FormattedTextBuilder contentsBuilder) {
                // The else branch casts directly, so every entry that is not a
                // ComparedTypeCallStack must be a ComparedResourceCallStack or the cast throws.
                if (callStack is ComparedTypeCallStack) {
                    return new GaltaVan.NetMemProfiler.CallStackInfoBuilder(
                        (ComparedTypeCallStack)callStack,
                        timeBetweenSnapshots, 
                        showPerSec, showUtilPercent,
                        contentsBuilder);
                }
                else {
                    return new ResourceCallStackInfoBuilder(
                        (GaltaVan.Profiler.Memory.ResourceTracker.ComparedResourceCallStack)callStack,
                        timeBetweenSnapshots,
                        showPerSec,
                        showUtilPercent,
                        contentsBuilder);

                }
        }

        protected override void AppendStandardViewInfo(GaltaVan.NetMemProfiler.InfoBuilder headerBuilder, GaltaVan.NetMemProfiler.InfoBuilder contentsBuilder, bool isSingleFieldSet) {
            // A null selection is not a ComparedTypeCallStack, so it falls through to the resource
            // branch. That branch writes nothing unless HasComparisonCallStacks is true.
            if (this.SelectedEntry is ComparedTypeCallStack) {
                base.AppendStandardViewInfo(headerBuilder, contentsBuilder, isSingleFieldSet);
            } else if (this.HasComparisonCallStacks) {
                if (this.HasInstanceCallStacks) {
                    headerBuilder.Append("LiveInstancesCount");
                    if (this.HasNewAndRemovedData) {
                        headerBuilder.Append("NewLiveInstancesCount");
                    }
                }

                // In narrow layout the live counts and the allocation counts go on separate header
                // lines.
                if (this.NarrowDetailsInfo) {
                    headerBuilder.NewLine();
                }

                headerBuilder.Append("AllocatedInstancesCount");
                headerBuilder.Append("AllocatedBytesCount");
                InfoBuilder builder;
                // With a single field set, the live-bytes labels continue in the header on a new
                // line. Otherwise they start the contents builder.
                if (isSingleFieldSet) {
                    builder = headerBuilder;
                    builder.NewLine();
                } else {
                    builder = contentsBuilder;
                }

                if (this.HasInstanceCallStacks) {
                    builder.Append("LiveBytesCount");
                    if (this.HasNewAndRemovedData) {
                        builder.Append("NewLiveBytesCount");
                    }

                    builder.NewLine();
                }
            }
        }

        protected override void AppendDisposeViewInfo(GaltaVan.NetMemProfiler.InfoBuilder headerBuilder, GaltaVan.NetMemProfiler.InfoBuilder contentsBuilder) {
            if (this.SelectedEntry is ComparedTypeCallStack) {
                base.AppendDisposeViewInfo(headerBuilder, contentsBuilder);
            } else {
                // This calls the override above rather than the base version, so resource entries
                // get the same labels here as in the standard view.
                AppendStandardViewInfo(headerBuilder, contentsBuilder, false);
            }
        }

        protected override void AppendHeapUtilizationViewInfo(GaltaVan.NetMemProfiler.InfoBuilder headerBuilder, GaltaVan.NetMemProfiler.InfoBuilder contentsBuilder) {
            if (this.SelectedEntry is ComparedTypeCallStack) {
                base.AppendHeapUtilizationViewInfo(headerBuilder, contentsBuilder);
            } else {
                AppendStandardViewInfo(headerBuilder, contentsBuilder, false);
            }
        }

        protected override void AppendLeakAssertionViewInfo(GaltaVan.NetMemProfiler.InfoBuilder headerBuilder, GaltaVan.NetMemProfiler.InfoBuilder contentsBuilder) {
            if (this.SelectedEntry is ComparedTypeCallStack) {
                base.AppendLeakAssertionViewInfo(headerBuilder, contentsBuilder);
            } else {
                AppendStandardViewInfo(headerBuilder, contentsBuilder, false);
            }
        }

        /// <summary>
        /// Both flags start true, so fetches before any UpdateEntries call include managed and
        /// native allocations.
        /// </summary>
        bool m_includeManagedAllocations = true;
        bool m_includeNativeAllocations = true;

        public void UpdateEntries(bool includeManagedAllocations, bool includeNativeAllocations) {
            m_includeManagedAllocations = includeManagedAllocations;
            m_includeNativeAllocations = includeNativeAllocations;
            // The flags must be stored before this call because RetrieveEntriesAsync reads them
            // when it builds the filter.
            RetrieveAndUpdateEntries();
        }
    }
}
