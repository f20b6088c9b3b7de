/*
 * Browses all call stacks with asynchronous retrieval; each entry is either a
 * ComparedTypeCallStack or a ComparedResourceCallStack. Type stacks use the layouts inherited from
 * CallStackBrowserBase, while for other stacks every view kind collapses into the standard layout
 * defined here. The choice follows SelectedEntry, so the details layout changes with the selected
 * stack. UpdateEntries stores the managed and native inclusion flags and reloads the list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using App.Memory.Presenters;
using GaltaVan.Threading;
using GaltaVan.Profiler.Memory;

namespace GaltaVan.NetMemProfiler.Presenters
{
    public partial class AllCallStacksBrowser : CallStackBrowserBase
    {
        public AllCallStacksBrowser(MainPresenter mainPresenter,
            TypeCallStacksView browserView, IProgressView progressView)
            : base(mainPresenter, browserView, progressView)
        {
            // Both allocation kinds are included until UpdateEntries changes them.
            this.m_includeManagedAllocations = true;
            this.m_includeNativeAllocations = true;
        }

        protected override bool UseAsyncRetrieve
        {
            get { return true; }
        }

        /// <summary>
        /// Gets the callstacks retrieved by <see cref="ProfilerBrowser{T}.BeginRetrieveEntries"/>.
        /// </summary>
        protected override IList<ComparedInstanceSetCallStack> EndRetrieveEntries(OperationCompletedEventArgs e)
        {
            // The completion arguments must carry a ReadOnlyCollection of call stacks, or the cast
            // throws InvalidCastException. An operation without a result gives null.
            OperationCompletedEventArgs<ReadOnlyCollection<ComparedInstanceSetCallStack>> completedArgs =
                (OperationCompletedEventArgs<ReadOnlyCollection<ComparedInstanceSetCallStack>>)e;
            return completedArgs.HasResult ? completedArgs.Result : null;
        }

        protected override InfoBuilder CreateInfoBuilder(ComparedInstanceSetCallStack callStack,
            TimeSpan timeBetweenSnapshots, bool showPerSec, bool showUtilPercent)
        {
            // Any entry that is not a type call stack is cast to ComparedResourceCallStack, so an
            // entry of any other type would throw InvalidCastException.
            if (callStack is ComparedTypeCallStack)
            {
                return new ComparedCallStackInfoBuilder((ComparedTypeCallStack)callStack,
                    timeBetweenSnapshots, showPerSec, showUtilPercent);
            }
            else
            {
                return new ComparedResourceCallStackInfoBuilder((GaltaVan.Profiler.Memory.ResourceTracker.ComparedResourceCallStack)callStack,
                    timeBetweenSnapshots, showPerSec, showUtilPercent);
            }
        }

        /// <summary>
        /// For non-type stacks nothing is added unless allocation info is available. Live counts
        /// need diff information, and isSingleFieldSet moves the live byte rows from the contents
        /// into the header after an empty item. For example, with diff information, ShowDiffs off,
        /// no narrow layout and isSingleFieldSet true, the header gets the live count, allocated
        /// count, allocated bytes, an empty item, live bytes and another empty item. The contents
        /// stay empty.
        /// </summary>
        protected override void AppendStandardViewInfo(InfoBuilder headerBuilder, InfoBuilder contentsBuilder, bool isSingleFieldSet)
        {
            if (this.SelectedEntry is ComparedTypeCallStack)
            {
                base.AppendStandardViewInfo(headerBuilder, contentsBuilder, isSingleFieldSet);
                return;
            }


            if (IsAllocationInfoAvailable)
            {
                if (this.HasDiffInformation)
                {
                    headerBuilder.AppendItem("LiveInstancesCount");
                    if (this.ShowDiffs)
                        headerBuilder.AppendItem("NewLiveInstancesCount");
                }
                
                if (NarrowDetailsInfo)
                    headerBuilder.AppendEmptyItem();

                headerBuilder.AppendItem("AllocatedInstancesCount");

                headerBuilder.AppendItem("AllocatedBytesCount");


                InfoBuilder parentBuilder;
                if (isSingleFieldSet)
                {
                    parentBuilder = headerBuilder;
                    parentBuilder.AppendEmptyItem();
                }
                else
                {
                    parentBuilder = contentsBuilder;
                }

                if (HasDiffInformation)
                {
                    parentBuilder.AppendItem("LiveBytesCount");
                    if (this.ShowDiffs)
                    {
                        parentBuilder.AppendItem("NewLiveBytesCount");
                    }

                    parentBuilder.AppendEmptyItem();
                }
            }
        }

        /// <summary>
        /// Non-type stacks have no dispose layout of their own and get the standard one with
        /// isSingleFieldSet false.
        /// </summary>
        protected override void AppendDisposeViewInfo(InfoBuilder headerBuilder, InfoBuilder contentsBuilder)
        {
            if (this.SelectedEntry is ComparedTypeCallStack)
            {
                base.AppendDisposeViewInfo(headerBuilder, contentsBuilder);
                return;
            }

            AppendStandardViewInfo(headerBuilder, contentsBuilder, false);
        }

        /// <summary>
        /// Non-type stacks get the standard layout instead of the generation rows.
        /// </summary>
        protected override void AppendHeapUtilizationViewInfo(InfoBuilder headerBuilder, InfoBuilder contentsBuilder)
        {
            if (this.SelectedEntry is ComparedTypeCallStack)
            {
                base.AppendHeapUtilizationViewInfo(headerBuilder, contentsBuilder);
                return;
            }


            AppendStandardViewInfo(headerBuilder, contentsBuilder, false);
        }

        /// <summary>
        /// Non-type stacks get the standard layout instead of the leak rows.
        /// </summary>
        protected override void AppendLeakAssertionViewInfo(InfoBuilder headerBuilder, InfoBuilder contentsBuilder)
        {
            if (this.SelectedEntry is ComparedTypeCallStack)
            {
                base.AppendLeakAssertionViewInfo(headerBuilder, contentsBuilder);
                return;
            }

            AppendStandardViewInfo(headerBuilder, contentsBuilder, false);
        }

        /// <summary>
        /// Clears the current list. Marks the list as wanting an update, and 
        /// updates the list if it should be visible.
        /// </summary>
        public void UpdateEntries(bool includeManagedAllocations, bool includeNativeAllocations)
        {
            this.m_includeManagedAllocations = includeManagedAllocations;
            this.m_includeNativeAllocations = includeNativeAllocations;
            this.RetrieveAndUpdateEntries();
        }
    }
}
