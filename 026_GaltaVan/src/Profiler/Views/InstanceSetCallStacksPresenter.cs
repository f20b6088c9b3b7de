/*
 * Compares the call stacks of a fixed set of type instances given at construction, fetching them
 * synchronously with the current sort option. The sort lists and the details layout depend on
 * showDiff, showLive, NarrowDetailsInfo and whether dispose or memory-leak allocations are
 * included. The dispose and leak-assertion variants put their own count next to the live count in
 * the primary area, and fall back to the standard layout when their flag is off.
 */
using System;
using System.Collections.Generic;
using GaltaVan.Profiler.Memory;

namespace Profiler.Views
{
    public class InstanceSetCallStacksPresenter : CallStackCompareBrowser
    {
        /// <summary>
        /// Only the array reference is kept; each retrieval passes it as it stands.
        /// </summary>
        private TypeInstanceId[] typeInstanceIds;

        public InstanceSetCallStacksPresenter( MainPresenter mainPresenter, BrowserView objectType, TypeInstanceId[] typeInstanceIds  )
            : base( mainPresenter, objectType, null )
        {
            this.typeInstanceIds = typeInstanceIds;
        }

        #region Protected methods

        protected override bool UseAsyncRetrieve
        {
            get
            {
                return false;
            }
        }

        protected override IList<ComparedInstanceSetCallStack> RetrieveEntries()
        {
            // Runs synchronously and uses whatever sort option is current at the time of the call.
            return profileModel.GetTypeInstancesCallStacks( typeInstanceIds, SortOptionValue );
        }

        protected override void AppendStandardSortEntries( List<string> entries, List<string> secondaryEntries, bool isSingleFieldSet )
        {
            // Without instance call stacks nothing is added, so the sort lists stay empty.
            // Example: with showDiff set, both include flags off and isSingleFieldSet false,
            // entries gets LiveInstancesCount and NewLiveInstancesCount, and secondaryEntries gets
            // LiveBytesCount and NewLiveBytesCount.
            if (profileModel.HasInstanceCallStacks)
            {
                entries.Add("LiveInstancesCount");
                if (this.showDiff)
                    entries.Add("NewLiveInstancesCount");


                // With a single field set, byte, dispose and leak counts follow the instance
                // counts in the primary list.
                List<string> outputEntries = isSingleFieldSet ? entries : secondaryEntries;

                outputEntries.Add("LiveBytesCount");
                if (this.showDiff)
                    outputEntries.Add("NewLiveBytesCount");
                if (IncludeDisposeAllocs)
                    outputEntries.Add("DisposedInstancesCount");
                if (IncludeMemLeakAllocs)
                    outputEntries.Add("MemoryLeakInstancesCount");

            }

        }

        protected override void AppendDisposeSortEntries( List<string> entries, List<string> secondaryEntries )
        {
            if (!IncludeDisposeAllocs)
            {
                AppendStandardSortEntries( entries, secondaryEntries, false );
                return;
            }

            // With dispose allocations included but showLive off, no entries are added at all.
            if (this.showLive)
            {
                entries.Add("LiveInstancesCount");
                entries.Add("DisposedInstancesCount");
                if (this.showDiff)
                    secondaryEntries.Add("NewLiveInstancesCount");

                secondaryEntries.Add("LiveBytesCount");
                if (this.showDiff)
                    secondaryEntries.Add("NewLiveBytesCount");
                if (IncludeMemLeakAllocs)
                    secondaryEntries.Add("MemoryLeakInstancesCount");

            }
        }

        protected override void AppendHeapUtilizationSortEntries( List<string> entries, List<string> secondaryEntries )
        {
            AppendStandardSortEntries( entries, secondaryEntries, false );
        }

        protected override void AppendLeakAssertionSortEntries( List<string> entries, List<string> secondaryEntries )
        {
            if (!IncludeMemLeakAllocs)
            {
                AppendStandardSortEntries( entries, secondaryEntries, false );
                return;
            }

            // Unlike the dispose variant, this does not check showLive or HasInstanceCallStacks,
            // so the leak fields are always listed.
            entries.Add("LiveInstancesCount");
            entries.Add("MemoryLeakInstancesCount");
            if (this.showDiff)
                secondaryEntries.Add("NewLiveInstancesCount");

            secondaryEntries.Add("LiveBytesCount");
            if (this.showDiff)
                secondaryEntries.Add("NewLiveBytesCount");
            if (IncludeDisposeAllocs)
                secondaryEntries.Add("DisposedInstancesCount");
        }

        protected override void AppendStandardViewInfo( InfoBuilder headerBuilder, InfoBuilder contentsBuilder, bool isSingleFieldSet )
        {
            headerBuilder.AppendEntry("LiveInstancesCount");
            if (this.showDiff)
                headerBuilder.AppendEntry("NewLiveInstancesCount");

            // In the narrow layout the instance counts get their own header line.
            if (NarrowDetailsInfo)
                headerBuilder.NewLine();

            // A single field set puts every remaining count in the header; otherwise they go to
            // the contents area.
            InfoBuilder outputBuilder = isSingleFieldSet ? headerBuilder : contentsBuilder;
            outputBuilder.AppendEntry("LiveBytesCount");
            if (this.showDiff)
                outputBuilder.AppendEntry("NewLiveBytesCount");

            outputBuilder.NewLine();
            
            if (IncludeDisposeAllocs)
            {
                outputBuilder.AppendEntry("DisposedInstancesCount");
                outputBuilder.NewLine();
            }

            if (IncludeMemLeakAllocs)
            {
                outputBuilder.AppendEntry("MemoryLeakInstancesCount");
            }

        }

        protected override void AppendDisposeViewInfo( InfoBuilder headerBuilder, InfoBuilder contentsBuilder )
        {
            if (!IncludeDisposeAllocs)
            {
                AppendStandardViewInfo( headerBuilder, contentsBuilder, false );
                return;
            }

            // The header pairs the live count with the disposed count; the diff, byte and leak
            // counts move to the contents area.
            headerBuilder.AppendEntry("LiveInstancesCount");
            headerBuilder.AppendEntry("DisposedInstancesCount");

            if (NarrowDetailsInfo)
                headerBuilder.NewLine();

            if (this.showDiff)
                contentsBuilder.AppendEntry("NewLiveInstancesCount");

            contentsBuilder.AppendEntry("LiveBytesCount");
            if (this.showDiff)
                contentsBuilder.AppendEntry("NewLiveBytesCount");

            contentsBuilder.NewLine();

            if (IncludeMemLeakAllocs)
                contentsBuilder.AppendEntry("MemoryLeakInstancesCount");

        }

        protected override void AppendHeapUtilizationViewInfo( InfoBuilder headerBuilder, InfoBuilder contentsBuilder )
        {
            AppendStandardViewInfo( headerBuilder, contentsBuilder, false );
        }

        protected override void AppendLeakAssertionViewInfo( InfoBuilder headerBuilder, InfoBuilder contentsBuilder )
        {
            if (!IncludeMemLeakAllocs)
            {
                AppendStandardViewInfo( headerBuilder, contentsBuilder, false );
                return;
            }

            // Unlike the dispose layout, there is no narrow-mode line break after the header pair.
            headerBuilder.AppendEntry("LiveInstancesCount");
            headerBuilder.AppendEntry("MemoryLeakInstancesCount");
            if (this.showDiff)
                contentsBuilder.AppendEntry("NewLiveInstancesCount");

            contentsBuilder.AppendEntry("LiveBytesCount");
            if (this.showDiff)
                contentsBuilder.AppendEntry("NewLiveBytesCount");

            contentsBuilder.NewLine();

            if (IncludeDisposeAllocs)
            {
                contentsBuilder.AppendEntry("DisposedInstancesCount");
                contentsBuilder.NewLine();
            }
        }

        protected override InfoBuilder CreateInfoBuilder( ComparedInstanceSetCallStack entry, TimeSpan timeBetweenSnapshots, bool showPerSec, bool showUtilPercent )
        {
            // Every entry must be a ComparedTypeCallStack, which holds for entries from
            // GetTypeInstancesCallStacks; any other entry type makes the cast throw.
            return new CallStackInfoBuilder( (ComparedTypeCallStack)entry, 
                timeBetweenSnapshots, showPerSec, showUtilPercent );
        }

        #endregion
    }
}
