/*
 * Lists call stacks compared between two snapshots, covering both managed type allocations and
 * native resource allocations, and fetches them asynchronously through the profile model.
 * BeginRetrieveEntries starts the comparison with a filter built from the two include flags, and
 * EndRetrieveEntries unpacks the completed operation. Each selected entry is handled by its
 * runtime kind: type call stacks use the base class's builders and view layouts, while resource
 * call stacks get a field presenter and their own count headers. UpdateEntries changes the flags
 * and then starts a fresh retrieval.
 */
namespace GaltaVan.NetMemProfiler.Presenters
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;

    using global::Profiler.Views;

    using GaltaVan.Profiler.Memory;
    using GaltaVan.Profiler.Memory.ResourceTracker;
    using GaltaVan.Threading;

    using ComparedCallStacksOperationCompletedEventArgs = GaltaVan.Threading.OperationCompletedEventArgs<System.Collections.ObjectModel.ReadOnlyCollection<GaltaVan.Profiler.Memory.ComparedInstanceSetCallStack>>;

    public class AllCallStacksBrowser
        : CallStackCompareBrowser
    {
        /// <summary>
        /// Both flags start true, so the first retrieval covers managed and native allocations
        /// together.
        /// </summary>
        public AllCallStacksBrowser(MainPresenter mainPresenter, BrowserView browserView, ProgressView progressView)
            : base(mainPresenter, browserView, progressView)
        {
            m_includeManagedAllocations = true;
            m_includeNativeAllocations = true;
        }

        protected override bool UseAsyncRetrieve
        {
            get
            {
                return true;
            }
        }

        protected override AsyncOp BeginRetrieveEntries()
        {
            // The filter is built from the flags as they stand when retrieval begins, which is why
            // UpdateEntries assigns them before calling RetrieveAndUpdateEntries.
            return profileModel.GetComparedCallStacksAsync(
                new TypeAndResourceFilter(m_includeManagedAllocations, m_includeNativeAllocations),
                SortOptionValue, LocalizedStrings, true, null);
        }

        protected override IList<ComparedInstanceSetCallStack> EndRetrieveEntries(OperationCompletedEventArgs e)
        {
            ComparedCallStacksOperationCompletedEventArgs args = (ComparedCallStacksOperationCompletedEventArgs)e;
            // Null is returned when the operation produced no result; otherwise the caller gets
            // the read-only collection of compared call stacks.
            if (!e.HasResult)
                return null;

            return args.Result;
        }

        protected override InfoBuilder CreateInfoBuilder(ComparedInstanceSetCallStack callStack,
            TimeSpan timeBetweenSnapshots, bool showPerSec, bool showUtilPercent)
        {
            // Any entry that is not a type call stack is cast to a resource call stack, so an
            // entry of neither kind throws InvalidCastException here.
            if (callStack is ComparedTypeCallStack)
                return new CallStackInfoBuilder((ComparedTypeCallStack)callStack,
                    timeBetweenSnapshots, showPerSec, showUtilPercent);
            else
                return new CallStackFieldPresenter((ComparedResourceCallStack)callStack,
                    timeBetweenSnapshots, showPerSec, showUtilPercent);
        }

        protected override void AppendStandardViewInfo(InfoBuilder headerBuilder, InfoBuilder contentsBuilder, bool isSingleFieldSet)
        {
            if (SelectedEntry is ComparedTypeCallStack)
            {
                base.AppendStandardViewInfo(headerBuilder, contentsBuilder, isSingleFieldSet);
            }
            else
            {
                // Resource entries get headers only when instance counts are shown. For example,
                // with ShowCurrent and ShowOld on and isSingleFieldSet false, the header builder
                // gets LiveInstancesCount, NewLiveInstancesCount, AllocatedInstancesCount and
                // AllocatedBytesCount. The contents builder then gets LiveBytesCount,
                // NewLiveBytesCount and a break.
                if (ShowInstanceCounts)
                {
                    if (ShowCurrent)
                    {
                        headerBuilder.AddHeader("LiveInstancesCount");
                        if (ShowOld)
                            headerBuilder.AddHeader("NewLiveInstancesCount");
                    }

                    if (NarrowDetailsInfo)
                        headerBuilder.AddBreak();

                    headerBuilder.AddHeader("AllocatedInstancesCount");
                    headerBuilder.AddHeader("AllocatedBytesCount");

                    InfoBuilder lastBuilder;
                    // For a single field set, the byte headers stay in the header builder after a
                    // break instead of moving to the contents builder.
                    if (isSingleFieldSet)
                    {
                        lastBuilder = headerBuilder;
                        lastBuilder.AddBreak();
                    }
                    else
                    {
                        lastBuilder = contentsBuilder;
                    }

                    if (ShowCurrent)
                    {
                        lastBuilder.AddHeader("LiveBytesCount");
                        if (ShowOld)
                            lastBuilder.AddHeader("NewLiveBytesCount");

                        lastBuilder.AddBreak();
                    }
                }
            }
        }

        protected override void AppendDisposeViewInfo(InfoBuilder headerBuilder, InfoBuilder contentsBuilder)
        {
            if (SelectedEntry is ComparedTypeCallStack)
            {
                base.AppendDisposeViewInfo(headerBuilder, contentsBuilder);
            }
            else
            {
                // Resource entries reuse the standard layout with isSingleFieldSet false, so their
                // byte headers always land in the contents builder.
                AppendStandardViewInfo(headerBuilder, contentsBuilder, false);
            }
        }

        protected override void AppendHeapUtilizationViewInfo(InfoBuilder headerBuilder, InfoBuilder contentsBuilder)
        {
            if (SelectedEntry is ComparedTypeCallStack)
            {
                base.AppendHeapUtilizationViewInfo(headerBuilder, contentsBuilder);
            }
            else
            {
                // Same fallback as the dispose view: resource entries have no heap utilization
                // layout of their own.
                AppendStandardViewInfo(headerBuilder, contentsBuilder, false);
            }
        }

        protected override void AppendLeakAssertionViewInfo(InfoBuilder headerBuilder, InfoBuilder contentsBuilder)
        {
            if (SelectedEntry is ComparedTypeCallStack)
            {
                base.AppendLeakAssertionViewInfo(headerBuilder, contentsBuilder);
            }
            else
            {
                // Same fallback for the leak assertion view.
                AppendStandardViewInfo(headerBuilder, contentsBuilder, false);
            }
        }

        /// <summary>
        /// The flags feed the next BeginRetrieveEntries call, so the refreshed list reflects this
        /// choice.
        /// </summary>
        public void UpdateEntries(bool includeManagedAllocations, bool includeNativeAllocations)
        {
            m_includeManagedAllocations = includeManagedAllocations;
            m_includeNativeAllocations = includeNativeAllocations;
            RetrieveAndUpdateEntries();
        }
    }
}
