/*
 * Lists compared call stacks covering both managed types and native resources, fetched
 * asynchronously through N.GetComparedCallStacksAsync with a TypeAndResourceFilter built from two
 * include flags. The flags start true in the constructor and are replaced by UpdateEntries, which
 * then triggers a new retrieval that reads them. Each entry is either a ComparedTypeCallStack or a
 * ComparedResourceCallStack. The type decides which info builder is created and which detail
 * layout is used. Type entries get the inherited layouts. Resource entries always get this class's
 * reduced standard layout.
 */
namespace GaltaVan.NetMemProfiler.Presenters
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using GaltaVan.Profiler.Memory;
    using GaltaVan.Profiler.Memory.ResourceTracker;
    using GaltaVan.Threading;
    using ProfilerUi;

    public class AllCallStacksBrowser : ComparedCallStackBrowser
    {
        /// <summary>
        /// Both kinds of allocation are enabled at construction, so the first retrieval returns
        /// type and resource call stacks together until UpdateEntries narrows it.
        /// </summary>
        public AllCallStacksBrowser(IMainPresenter mainPresenter, ProfilerBrowserView browserView, IProgressView progressView)
            : base(mainPresenter, browserView, progressView)
        {
            m_includeManagedAllocations = true;
            m_includeNativeAllocations = true;
        }

        #region Public Methods

        /// <summary>
        /// Fixed at true for this browser; the BeginRetrieveEntries and EndRetrieveEntries
        /// overrides below supply the asynchronous fetch.
        /// </summary>
        protected override bool UseAsyncRetrieve
        {
            get { return true; }
        }

        /// <summary>
        /// The filter is rebuilt from the current include flags on every call, so flags set by
        /// UpdateEntries apply from the next retrieval on. The frame depth and function visibility
        /// come from the inherited SelectedLevel and FunctionVisibility.
        /// </summary>
        protected override AsyncOp BeginRetrieveEntries()
        {
            return N.GetComparedCallStacksAsync(
                new TypeAndResourceFilter(m_includeManagedAllocations, m_includeNativeAllocations),
                SelectedLevel, FunctionVisibility, true, null);
        }

        protected override IList<ComparedInstanceSetCallStack> EndRetrieveEntries(OperationCompletedEventArgs e)
        {
            OperationCompletedEventArgs<ReadOnlyCollection<ComparedInstanceSetCallStack>> evCC;
            // The cast runs before HasResult is checked, so e must be the generic completion type
            // carrying a ReadOnlyCollection even when the operation produced nothing; any other
            // type throws InvalidCastException.
            evCC = (OperationCompletedEventArgs<ReadOnlyCollection<ComparedInstanceSetCallStack>>)e;
            // A completion without a result yields null rather than an empty list.
            if (!e.HasResult)
                return null;
            else
                return evCC.Result;
        }

        protected override InfoBuilder CreateInfoBuilder(ComparedInstanceSetCallStack callStack, TimeSpan timeBetweenSnapshots, bool showPerSec, bool showUtilPercent)
        {
            // Anything that is not a ComparedTypeCallStack is cast to ComparedResourceCallStack,
            // so any third subtype of ComparedInstanceSetCallStack would throw
            // InvalidCastException here.
            if (callStack is ComparedTypeCallStack)
            {
                // For types
                return new TypeInfoBuilder(
                    (ComparedTypeCallStack)callStack, timeBetweenSnapshots,
                    showPerSec, showUtilPercent);
            }
            else
            {
                // For resources
                return new ComparedResourceCallStackText(
                    (ComparedResourceCallStack)callStack, timeBetweenSnapshots,
                    showPerSec, showUtilPercent);
            }
        }

        /// <summary>
        /// Resource entries get a shorter layout than the inherited one: no dispose,
        /// heap-utilization or memory-leak fields, and the allocated counts are added without a
        /// HasAllocationInfo check.
        /// </summary>
        protected override void AppendStandardViewInfo(InfoBuilder headerBuilder, InfoBuilder contentsBuilder, bool isSingleFieldSet)
        {
            if (this.SelectedEntry is ComparedTypeCallStack)
            {
                base.AppendStandardViewInfo(headerBuilder, contentsBuilder, isSingleFieldSet);
            }
            else
            {
                // When s is false, nothing is appended for a resource entry.
                if (this.s)
                {
                    if (this.i)
                    {
                        headerBuilder.u("LiveInstancesCount");

                        if (this.Q)
                            headerBuilder.u("NewLiveInstancesCount");
                    }
                    if (this.NarrowDetailsInfo)
                        headerBuilder.u();

                    headerBuilder.u("AllocatedInstancesCount");
                    headerBuilder.u("AllocatedBytesCount");

                    InfoBuilder targetBuilder;
                    // With a single field set, the live-bytes group stays in the header after an
                    // extra no-argument u call. Otherwise it goes to contentsBuilder with no
                    // leading call. For example, isSingleFieldSet false with i and Q true puts
                    // LiveBytesCount and NewLiveBytesCount into contentsBuilder.
                    if (isSingleFieldSet)
                    {
                        targetBuilder = headerBuilder;
                        targetBuilder.u();
                    }
                    else
                    {
                        targetBuilder = contentsBuilder;
                    }

                    if (this.i)
                    {
                        targetBuilder.u("LiveBytesCount");
                        if (this.Q)
                            targetBuilder.u("NewLiveBytesCount");
                        targetBuilder.u();
                    }
                }
            }
        }

        /// <summary>
        /// Resource entries have no dispose-specific layout; the call goes to this class's
        /// AppendStandardViewInfo, which checks SelectedEntry again and takes the resource branch
        /// with isSingleFieldSet false.
        /// </summary>
        protected override void AppendDisposeViewInfo(InfoBuilder headerBuilder, InfoBuilder contentsBuilder)
        {
            if (this.SelectedEntry is ComparedTypeCallStack)
            {
                base.AppendDisposeViewInfo(headerBuilder, contentsBuilder);
            }
            else
            {
                this.AppendStandardViewInfo(headerBuilder, contentsBuilder, false);
            }
        }

        protected override void AppendHeapUtilizationViewInfo(InfoBuilder headerBuilder, InfoBuilder contentsBuilder)
        {
            // Same dispatch as the dispose view: types use the inherited layout, and resources
            // reuse the reduced standard layout with non-header fields in contentsBuilder.
            if (this.SelectedEntry is ComparedTypeCallStack)
            {
                base.AppendHeapUtilizationViewInfo(headerBuilder, contentsBuilder);
            }
            else
            {
                this.AppendStandardViewInfo(headerBuilder, contentsBuilder, false);
            }
        }

        protected override void AppendLeakAssertionViewInfo(InfoBuilder headerBuilder, InfoBuilder contentsBuilder)
        {
            // Same dispatch again, so a resource entry shows identical details in the standard,
            // dispose, heap-utilization and leak-assertion views.
            if (this.SelectedEntry is ComparedTypeCallStack)
            {
                base.AppendLeakAssertionViewInfo(headerBuilder, contentsBuilder);
            }
            else
            {
                this.AppendStandardViewInfo(headerBuilder, contentsBuilder, false);
            }
        }
        /// <summary>
        /// The flags must be stored before RetrieveAndUpdateEntries runs, because
        /// BeginRetrieveEntries reads them when it builds the filter.
        /// </summary>
        public void UpdateEntries(bool includeManagedAllocations, bool includeNativeAllocations)
        {
            this.m_includeManagedAllocations = includeManagedAllocations;
            this.m_includeNativeAllocations = includeNativeAllocations;
            this.RetrieveAndUpdateEntries();
        }

        #endregion Public Methods
    }
}
