/*
 * Shows call stacks for a fixed set of type instances taken from a snapshot comparison, and
 * decides which per-stack counters become sort keys and where each one is displayed.
 * RetrieveEntries fetches the stacks for the stored instance ids at the current StackDepth. The
 * sort-entry methods fill a primary and a secondary list, and the view-info methods fill a header
 * builder and a contents builder, for four modes: standard, dispose, heap utilization and leak
 * assertion. The dispose and leak-assertion modes fall back to the standard layout when their own
 * counters are not included, and heap utilization always uses that layout with isSingleFieldSet
 * false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;

using GaltaVan.Diagnostics;
using GaltaVan.Presenters;

using GaltaVan.Profiler.Memory;

namespace GaltaVan.NetMemProfiler.Presenters
{
    public class InstancesCallStackBrowser : ComparedCallStackBrowser
    {
        /// <summary>
        /// Instance ids given at construction; nothing in this class changes them afterwards.
        /// </summary>
        TypeInstanceId[] objInfos;

        public InstancesCallStackBrowser(ProfilerMainPresenter mainPresenter, ViewModels.CallStacksBrowserViewModel browserViewModel, TypeInstanceId[] objInfos)
            : base(mainPresenter, browserViewModel)
        {
            this.objInfos = objInfos;
        }

        protected override bool UseAsyncRetrieve => false;

        protected override IList<ComparedInstanceSetCallStack> RetrieveEntries()
        {
            // StackDepth is read at each call, so a changed depth takes effect on the next
            // retrieval.
            return Comparison.GetTypeInstancesCallStacks(objInfos, StackDepth);
        }

        /// <summary>
        /// Instance counts always go to entries. The byte, dispose and leak counters also go to
        /// entries when isSingleFieldSet is true, and to secondaryEntries otherwise. With
        /// isSingleFieldSet false and only new/removed data on, entries gets LiveInstancesCount and
        /// NewLiveInstancesCount, and secondaryEntries gets LiveBytesCount and NewLiveBytesCount.
        /// </summary>
        protected override void AppendStandardSortEntries(List<string> entries, List<string> secondaryEntries, bool isSingleFieldSet)
        {
            // Nothing is added when the comparison has no instance call stacks, so both lists stay
            // as the caller passed them.
            if (Comparison.HasInstanceCallStacks)
            {
                entries.Add(nameof(ComparedInstanceSetCallStack.LiveInstancesCount));
                if (HasNewAndRemovedData)
                    entries.Add(nameof(ComparedInstanceSetCallStack.NewLiveInstancesCount));

                var valueSortList = isSingleFieldSet ? entries : secondaryEntries;

                valueSortList.Add(nameof(ComparedInstanceSetCallStack.LiveBytesCount));
                if (HasNewAndRemovedData)
                    valueSortList.Add(nameof(ComparedInstanceSetCallStack.NewLiveBytesCount));

                if (IncludeDisposeAllocs)
                    valueSortList.Add(nameof(ComparedInstanceSetCallStack.DisposedInstancesCount));

                if (IncludeMemLeakAllocs)
                    valueSortList.Add(nameof(ComparedInstanceSetCallStack.MemoryLeakInstancesCount));
            }
        }

        /// <summary>
        /// When dispose counters are included, the live and disposed instance counts become the
        /// primary keys. Every other counter, including the new-instance count, moves to
        /// secondaryEntries.
        /// </summary>
        protected override void AppendDisposeSortEntries(List<string> entries, List<string> secondaryEntries)
        {
            if (!IncludeDisposeAllocs)
            {
                AppendStandardSortEntries(entries, secondaryEntries, false);
            }
            else
            {
                if (HasInstanceCallStacks)
                {
                    entries.Add(nameof(ComparedInstanceSetCallStack.LiveInstancesCount));
                    entries.Add(nameof(ComparedInstanceSetCallStack.DisposedInstancesCount));

                    if (HasNewAndRemovedData)
                        secondaryEntries.Add(nameof(ComparedInstanceSetCallStack.NewLiveInstancesCount));
                   
                    secondaryEntries.Add(nameof(ComparedInstanceSetCallStack.LiveBytesCount));
                    if (HasNewAndRemovedData)
                        secondaryEntries.Add(nameof(ComparedInstanceSetCallStack.NewLiveBytesCount));

                    if (IncludeMemLeakAllocs)
                        secondaryEntries.Add(nameof(ComparedInstanceSetCallStack.MemoryLeakInstancesCount));
                }
            }
        }

        protected override void AppendHeapUtilizationSortEntries(List<string> entries, List<string> secondaryEntries)
        {
            AppendStandardSortEntries(entries, secondaryEntries, false);
        }

        /// <summary>
        /// Follows the same ordering as the dispose mode, with the memory-leak count as the second
        /// primary key; this branch adds its entries without checking for instance call stacks.
        /// </summary>
        protected override void AppendLeakAssertionSortEntries(List<string> entries, List<string> secondaryEntries)
        {
            if (!IncludeMemLeakAllocs)
            {
                AppendStandardSortEntries(entries, secondaryEntries, false);
            }
            else
            {
                entries.Add(nameof(ComparedInstanceSetCallStack.LiveInstancesCount));
                entries.Add(nameof(ComparedInstanceSetCallStack.MemoryLeakInstancesCount));

                if (HasNewAndRemovedData)
                    secondaryEntries.Add(nameof(ComparedInstanceSetCallStack.NewLiveInstancesCount));

                secondaryEntries.Add(nameof(ComparedInstanceSetCallStack.LiveBytesCount));
                if (HasNewAndRemovedData)
                    secondaryEntries.Add(nameof(ComparedInstanceSetCallStack.NewLiveBytesCount));

                if (IncludeDisposeAllocs)
                    secondaryEntries.Add(nameof(ComparedInstanceSetCallStack.DisposedInstancesCount));
            }
        }

        /// <summary>
        /// The header always gets the instance counts. The value counters also go to the header
        /// when isSingleFieldSet is true, and to contentsBuilder otherwise.
        /// </summary>
        protected override void AppendStandardViewInfo(InfoBuilder headerBuilder, InfoBuilder contentsBuilder, bool isSingleFieldSet)
        {
            headerBuilder.Append(nameof(ComparedInstanceSetCallStack.LiveInstancesCount));
            if (HasNewAndRemovedData)
                headerBuilder.Append(nameof(ComparedInstanceSetCallStack.NewLiveInstancesCount));

            // In the narrow layout, the instance counts sit on their own header line ahead of any
            // value counters.
            if (NarrowDetailsInfo)
                headerBuilder.NewLine();

            InfoBuilder valueInfoBuilder = isSingleFieldSet ? headerBuilder : contentsBuilder;

            valueInfoBuilder.Append(nameof(ComparedInstanceSetCallStack.LiveBytesCount));
            if (HasNewAndRemovedData)
                valueInfoBuilder.Append(nameof(ComparedInstanceSetCallStack.NewLiveBytesCount));

            // Ends the bytes line, so the dispose count and then the leak count each start on a
            // new line.
            valueInfoBuilder.NewLine();

            if (IncludeDisposeAllocs)
            {
                valueInfoBuilder.Append(nameof(ComparedInstanceSetCallStack.DisposedInstancesCount));
                valueInfoBuilder.NewLine();
            }

            if (IncludeMemLeakAllocs)
                valueInfoBuilder.Append(nameof(ComparedInstanceSetCallStack.MemoryLeakInstancesCount));
        }

        /// <summary>
        /// The dispose layout puts the live and disposed counts in the header whatever
        /// isSingleFieldSet is, and every other counter goes to contentsBuilder.
        /// </summary>
        protected override void AppendDisposeViewInfo(InfoBuilder headerBuilder, InfoBuilder contentsBuilder)
        {
            if (!IncludeDisposeAllocs)
            {
                AppendStandardViewInfo(headerBuilder, contentsBuilder, false);
            }
            else
            {
                headerBuilder.Append(nameof(ComparedInstanceSetCallStack.LiveInstancesCount));
                headerBuilder.Append(nameof(ComparedInstanceSetCallStack.DisposedInstancesCount));

                if (NarrowDetailsInfo)
                    headerBuilder.NewLine();

                if (HasNewAndRemovedData)
                    contentsBuilder.Append(nameof(ComparedInstanceSetCallStack.NewLiveInstancesCount));

                contentsBuilder.Append(nameof(ComparedInstanceSetCallStack.LiveBytesCount));
                if (HasNewAndRemovedData)
                    contentsBuilder.Append(nameof(ComparedInstanceSetCallStack.NewLiveBytesCount));

                contentsBuilder.NewLine();

                if (IncludeMemLeakAllocs)
                    contentsBuilder.Append(nameof(ComparedInstanceSetCallStack.MemoryLeakInstancesCount));
            }
        }

        protected override void AppendHeapUtilizationViewInfo(InfoBuilder headerBuilder, InfoBuilder contentsBuilder)
        {
            AppendStandardViewInfo(headerBuilder, contentsBuilder, false);
        }

        /// <summary>
        /// The leak layout keeps the live and memory-leak counts in the header and the rest in
        /// contents, with the disposed count last on its own line.
        /// </summary>
        protected override void AppendLeakAssertionViewInfo(InfoBuilder headerBuilder, InfoBuilder contentsBuilder)
        {
            if (!IncludeMemLeakAllocs)
            {
                AppendStandardViewInfo(headerBuilder, contentsBuilder, false);
            }
            else
            {
                headerBuilder.Append(nameof(ComparedInstanceSetCallStack.LiveInstancesCount));
                headerBuilder.Append(nameof(ComparedInstanceSetCallStack.MemoryLeakInstancesCount));

                if (HasNewAndRemovedData)
                    contentsBuilder.Append(nameof(ComparedInstanceSetCallStack.NewLiveInstancesCount));

                contentsBuilder.Append(nameof(ComparedInstanceSetCallStack.LiveBytesCount));
                if (HasNewAndRemovedData)
                    contentsBuilder.Append(nameof(ComparedInstanceSetCallStack.NewLiveBytesCount));
                contentsBuilder.NewLine();

                if (IncludeDisposeAllocs)
                {
                    contentsBuilder.Append(nameof(ComparedInstanceSetCallStack.DisposedInstancesCount));
                    contentsBuilder.NewLine();
                }
            }
        }        

        protected override InfoBuilder CreateInfoBuilder(ComparedInstanceSetCallStack callStack, TimeSpan timeBetweenSnapshots, bool showPerSec, bool showUtilPercent, FormattedTextBuilder contentsBuilder)
        {
            // The cast throws InvalidCastException for any call stack that is not a
            // ComparedTypeCallStack.
            return new CallStackInfoBuilder((ComparedTypeCallStack)callStack, timeBetweenSnapshots,
                showPerSec, showUtilPercent, contentsBuilder);
        }
    }
}
