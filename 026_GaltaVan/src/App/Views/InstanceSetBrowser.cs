/*
 * Chooses which metric fields and sort keys a call-stack browser over a fixed array of type
 * instances shows in each view mode. Each Append…ViewInfo override sends fields to either a header
 * builder or a contents builder. The dispose and leak-assertion variants fall back to the standard
 * layout when their data is not included, so they never show an empty dispose or leak column. The
 * field identifiers written here must match those that the TypeCallStackInfoBuilder from
 * CreateInfoBuilder can render.
 */
using System;
using System.Collections.Generic;

using GaltaVan.Profiler.Memory;

namespace App.Views
{
    public partial class InstanceSetBrowser : CallStackBrowserBase
    {
        /// <summary>
        /// The base receives null where other browsers pass a progress view, so this browser has
        /// none of its own.
        /// </summary>
        public InstanceSetBrowser(StdProfilerMainView mainPresenter, CallStackBrowserView browserView, TypeInstanceId[] instanceIds)
            : base(mainPresenter, browserView, null)
        {
            this.InstanceIds = instanceIds;
        }

        /// <summary>
        /// Reports false to the base class, so entries for this instance set are not fetched
        /// through the asynchronous path.
        /// </summary>
        protected override bool UseAsyncRetrieve
        {
            get { return false; }
        }

        protected override void AppendHeapUtilizationSortEntries(List<string> entries, List<string> secondaryEntries)
        {
            AppendStandardSortEntries(entries, secondaryEntries, false);
        }

        protected override void AppendLeakAssertionSortEntries(List<string> entries, List<string> secondaryEntries)
        {
            // Without memory-leak data the leak sort keys would have nothing to rank, so the
            // standard sort list is used instead.
            if (!IncludeMemLeakAllocs)
            {
                AppendStandardSortEntries(entries, secondaryEntries, false);
                return;
            }

            entries.Add("LiveInstancesCount");
            entries.Add("MemoryLeakInstancesCount");
            // The "new" counts are offered as secondary keys only when the compared snapshots
            // carry new-and-removed data.
            if (HasNewAndRemovedData)
                secondaryEntries.Add("NewLiveInstancesCount");
            secondaryEntries.Add("LiveBytesCount");
            if (HasNewAndRemovedData)
                secondaryEntries.Add("NewLiveBytesCount");
            if (IncludeDisposeAllocs)
                secondaryEntries.Add("DisposedInstancesCount");
        }

        protected override void AppendStandardViewInfo(CallStackInfoBuilder headerBuilder, CallStackInfoBuilder contentsBuilder, bool isSingleFieldSet)
        {
            // Live instance counts always head the standard layout, with the new-instance count
            // beside them when available.
            headerBuilder.AppendField("LiveInstancesCount");
            if (HasNewAndRemovedData)
                headerBuilder.AppendField("NewLiveInstancesCount");
            // In a narrow details pane the header is broken after the instance counts, so byte
            // counts start on their own line.
            if (NarrowDetailsInfo)
                headerBuilder.AppendLine();

            // When isSingleFieldSet is true, every field goes into the header and the contents
            // builder stays untouched.
            CallStackInfoBuilder builder = isSingleFieldSet ? headerBuilder : contentsBuilder;
            builder.AppendField("LiveBytesCount");
            if (HasNewAndRemovedData)
                builder.AppendField("NewLiveBytesCount");
            builder.AppendLine();
            if (IncludeDisposeAllocs)
            {
                builder.AppendField("DisposedInstancesCount");
                builder.AppendLine();
            }
            if (IncludeMemLeakAllocs)
                builder.AppendField("MemoryLeakInstancesCount");
        }

        protected override void AppendDisposeViewInfo(CallStackInfoBuilder headerBuilder, CallStackInfoBuilder contentsBuilder)
        {
            // Without dispose data this view would only repeat the standard fields, so it
            // delegates to the standard layout with isSingleFieldSet false.
            if (!IncludeDisposeAllocs)
            {
                AppendStandardViewInfo(headerBuilder, contentsBuilder, false);
                return;
            }

            // The dispose layout puts the disposed count next to the live count in the header, and
            // all byte and new-instance fields move to the contents.
            headerBuilder.AppendField("LiveInstancesCount");
            headerBuilder.AppendField("DisposedInstancesCount");
            if (NarrowDetailsInfo)
                headerBuilder.AppendLine();

            if (HasNewAndRemovedData)
                contentsBuilder.AppendField("NewLiveInstancesCount");
            contentsBuilder.AppendField("LiveBytesCount");
            if (HasNewAndRemovedData)
                contentsBuilder.AppendField("NewLiveBytesCount");
            contentsBuilder.AppendLine();
            if (IncludeMemLeakAllocs)
                contentsBuilder.AppendField("MemoryLeakInstancesCount");
        }

        protected override void AppendHeapUtilizationViewInfo(CallStackInfoBuilder headerBuilder, CallStackInfoBuilder contentsBuilder)
        {
            AppendStandardViewInfo(headerBuilder, contentsBuilder, false);
        }

        protected override void AppendLeakAssertionViewInfo(CallStackInfoBuilder headerBuilder, CallStackInfoBuilder contentsBuilder)
        {
            // As in the sort entries, the leak layout is used only when leak data exists.
            if (!IncludeMemLeakAllocs)
            {
                AppendStandardViewInfo(headerBuilder, contentsBuilder, false);
                return;
            }

            // The header pairs live instances with leak instances; unlike the dispose layout, no
            // narrow-pane line break is added here.
            headerBuilder.AppendField("LiveInstancesCount");
            headerBuilder.AppendField("MemoryLeakInstancesCount");

            if (HasNewAndRemovedData)
                contentsBuilder.AppendField("NewLiveInstancesCount");
            contentsBuilder.AppendField("LiveBytesCount");
            if (HasNewAndRemovedData)
                contentsBuilder.AppendField("NewLiveBytesCount");
            contentsBuilder.AppendLine();
            if (IncludeDisposeAllocs)
            {
                contentsBuilder.AppendField("DisposedInstancesCount");
                contentsBuilder.AppendLine();
            }
        }

        protected override CallStackInfoBuilder CreateInfoBuilder(ComparedInstanceSetCallStack callStack, TimeSpan timeBetweenSnapshots, bool showPerSec, bool showUtilPercent)
        {
            // The cast throws InvalidCastException if the entry is not a ComparedTypeCallStack, so
            // every entry reaching this browser must be of that type.
            return new TypeCallStackInfoBuilder((ComparedTypeCallStack)callStack, timeBetweenSnapshots, showPerSec, showUtilPercent);
        }
    }
}
