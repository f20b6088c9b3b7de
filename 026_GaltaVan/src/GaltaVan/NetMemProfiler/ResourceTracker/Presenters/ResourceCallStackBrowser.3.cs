/*
 * Lists the compared call stacks that created one chosen resource, and picks which count fields
 * the sort list and the details panel offer for it. Assigning Resource stores it and starts a
 * reload. The reload runs asynchronously: BeginRetrieveEntries asks the profile model for call
 * stacks filtered to that resource, and EndRetrieveEntries unwraps the typed result. Which fields
 * appear depends on associated-size mode, on the showLive and showAllocs flags, and on whether the
 * resource counts as memory. The dispose, heap-utilization and leak-assertion variants all reuse
 * the standard layout with isSingleFieldSet false.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.Collections.Generic;
using GaltaVan.Diagnostics;
using GaltaVan.Threading;
using Profiler.Views;
using GaltaVan.Profiler.Memory.ResourceTracker;

namespace GaltaVan.NetMemProfiler.ResourceTracker.Presenters
{
	public class ResourceCallStackBrowser : CallStackCompareBrowser
	{
        /// <summary>
        /// Shared by all instances; writes only the enter and leave debug traces in
        /// EndRetrieveEntries and AppendStandardViewInfo.
        /// </summary>
        private static Logger dbgLogger = LoggerManager.GetLogger("GaltaVan.NetMemProfiler.ResourceTracker.Presenters.ResourceCallStackBrowser");

        /// <summary>
        /// Null until Resource is assigned, and again after Reset. While null, BeginRetrieveEntries
        /// starts nothing, and the sort and view builders treat the resource as a memory resource,
        /// so byte fields are still offered.
        /// </summary>
        private ComparedResourceInfo currentResource;

        public ResourceCallStackBrowser( 
            MainPresenter mainPresenter, 
            BrowserView browserView, ProgressView progressView)
            : base( mainPresenter, browserView, progressView)
        {
        }

        public override void Reset()
        {
            // The base is reset first, then the resource is cleared, so a later retrieval yields
            // nothing until a new resource is assigned.
            base.Reset();
            
            currentResource = null;
        }

        #region Protected methods

        /// <summary>
        /// Goes with the BeginRetrieveEntries and EndRetrieveEntries overrides below; the
        /// instance-set presenter, which returns false, supplies RetrieveEntries instead.
        /// </summary>
        protected override bool UseAsyncRetrieve
        {
            get
            {
                return true;
            }
        }

        protected override AsyncOp BeginRetrieveEntries()
        {
            // The filter combines the profile model with the selected resource, and the query uses
            // the current sort option and localized strings. With no resource, null is returned
            // and no operation starts.
            if (currentResource != null)
                return this.profileModel.GetComparedCallStacksAsync(new TypeAndResourceFilter( this.profileModel, currentResource.Resource ), 
                    SortOptionValue, LocalizedStrings, true, null);
            else
                return null;
        }

        protected override IList<ComparedInstanceSetCallStack> EndRetrieveEntries( OperationCompletedEventArgs e )
        {
            dbgLogger.Debug( "EndRetrieveEntries enter" );
            // A completed operation that carries no result gives a null entry list rather than an
            // empty one.
            if (!e.HasResult)
                return null;
            else
            {
                // The cast assumes the operation produced a ReadOnlyCollection of compared call
                // stacks; any other result type throws InvalidCastException here.
                OperationCompletedEventArgs<ReadOnlyCollection<ComparedInstanceSetCallStack>> opResult = ( OperationCompletedEventArgs<ReadOnlyCollection<ComparedInstanceSetCallStack>> )e;
                dbgLogger.Debug( "EndRetrieveEntries leave: " + opResult.Result.Count );
                return opResult.Result;
            }

        }

        protected override InfoBuilder CreateInfoBuilder( ComparedInstanceSetCallStack callStack, TimeSpan timeBetweenSnapshots, bool showPerSec, bool showUtilPercent )
        {
            // Every entry must be a ComparedResourceCallStack, which holds for entries from the
            // resource-filtered retrieval; any other entry type makes the cast throw.
            return new CallStackFieldPresenter( ( ComparedResourceCallStack )callStack, timeBetweenSnapshots, showPerSec, showUtilPercent );
        }

        #endregion

        #region Public properties

        public ComparedResourceInfo Resource
        {
            get
            {
                return currentResource;
            }

            set
            {
                // Assigning a value equal to the current one does nothing, so reselecting the same
                // resource does not query again.
                if (currentResource != value)
                {
                    // The field is stored before the reload because BeginRetrieveEntries reads
                    // currentResource to build its filter.
                    currentResource = value;
                    RetrieveAndUpdateEntries();
                }
            }
        }
        #endregion

        #region Private members

        /// <summary>
        /// In normal mode, byte fields need a memory resource; in associated-size mode, a resource
        /// with an associated size also qualifies. Example: a non-memory resource with
        /// HasAssociatedSize, with showAllocs set, gets AssociatedAllocatedInstancesCount and
        /// AssociatedAllocatedBytesCount in associated mode, but only AllocatedInstancesCount in
        /// normal mode.
        /// </summary>
        protected override void AppendStandardSortEntries( List<string> entries, List<string> secondaryEntries, bool isSingleFieldSet)
        {
            if (!this.ViewSettings.IsAssociatedSizeMode())
            {
                bool isMemoryResource = currentResource == null || currentResource.Resource.IsMemoryResource;

                if (this.showLive)
                {
                    entries.Add("LiveInstancesCount");
                    entries.Add("NewLiveInstancesCount");
                }

                if (this.showAllocs)
                {
                    entries.Add("AllocatedInstancesCount");
                    if (isMemoryResource)
                        entries.Add( "AllocatedBytesCount" );
                }


                // With a single field set, the live byte counts join the primary list after the
                // instance counts; otherwise they go to the secondary list.
                List<string> secField = isSingleFieldSet ? entries : secondaryEntries;

                if (isMemoryResource && this.showLive)
                {
                    secField.Add("LiveBytesCount");
                    secField.Add("NewLiveBytesCount");
                }
            }
            else
            {
                bool isMemoryResource = 
                    currentResource == null || currentResource.Resource.IsMemoryResource || 
                    currentResource.HasAssociatedSize;

                if (this.showLive)
                {
                    entries.Add("AssociatedLiveInstancesCount");
                    entries.Add("AssociatedNewLiveInstancesCount");
                }

                if (this.showAllocs)
                {
                    entries.Add("AssociatedAllocatedInstancesCount");
                    if (isMemoryResource)
                        entries.Add( "AssociatedAllocatedBytesCount" );
                }


                List<string> secField = isSingleFieldSet ? entries : secondaryEntries;

                if (isMemoryResource && this.showLive)
                {
                    secField.Add("AssociatedLiveBytesCount");
                    secField.Add("AssociatedNewLiveBytesCount");
                }
            }
        }

        /// <summary>
        /// Passing false sends the live byte fields to the secondary list; the same holds for the
        /// two overrides below.
        /// </summary>
        protected override void AppendDisposeSortEntries( List<string> entries, List<string> secondaryEntries )
        {
            AppendStandardSortEntries( entries, secondaryEntries, false );
        }

        protected override void AppendHeapUtilizationSortEntries( List<string> entries, List<string> secondaryEntries )
        {
            AppendStandardSortEntries( entries, secondaryEntries, false );
        }

        protected override void AppendLeakAssertionSortEntries( List<string> entries, List<string> secondaryEntries)
        {
            AppendStandardSortEntries( entries, secondaryEntries, false );
        }

        /// <summary>
        /// The header first gets the creation-context image, then the count fields. The two modes
        /// differ in layout. Normal mode breaks the line before the allocation counts and routes
        /// live bytes by isSingleFieldSet. Associated mode breaks the line after the live counts
        /// and always writes live bytes to contentsBuilder.
        /// </summary>
        protected override void AppendStandardViewInfo( InfoBuilder headerBuilder, InfoBuilder contentsBuilder, bool isSingleFieldSet )
        {
            dbgLogger.Debug( "AppendStandardViewInfo enter" );
            AppendImages( headerBuilder );
            if (!this.ViewSettings.IsAssociatedSizeMode())
            {
                bool isMemoryResource = currentResource == null || currentResource.Resource.IsMemoryResource;

                if (this.showLive)
                {
                    headerBuilder.AppendEntry("LiveInstancesCount");
                    headerBuilder.AppendEntry("NewLiveInstancesCount");
                }

                if (this.showAllocs)
                {
                    headerBuilder.NewLine();
                    headerBuilder.AppendEntry("AllocatedInstancesCount");
                    if (isMemoryResource)
                        headerBuilder.AppendEntry("AllocatedBytesCount");

                }


                if (isMemoryResource && this.showLive)
                {
                    InfoBuilder outputBuilder = isSingleFieldSet ? headerBuilder : contentsBuilder;
                    outputBuilder.AppendEntry("LiveBytesCount");
                    outputBuilder.AppendEntry("NewLiveBytesCount");
                }
            }
            else
            {
                bool isMemoryResource = currentResource == null || currentResource.Resource.IsMemoryResource
                    || currentResource.HasAssociatedSize;

                if (this.showLive)
                {
                    headerBuilder.AppendEntry("AssociatedLiveInstancesCount");
                    headerBuilder.AppendEntry("AssociatedNewLiveInstancesCount");
                    headerBuilder.NewLine();
                }

                if (this.showAllocs)
                {
                    headerBuilder.AppendEntry("AssociatedAllocatedInstancesCount");
                    if (isMemoryResource)
                        headerBuilder.AppendEntry("AssociatedAllocatedBytesCount");

                }


                if (isMemoryResource && this.showLive)
                {
                    contentsBuilder.AppendEntry("AssociatedLiveBytesCount");
                    contentsBuilder.AppendEntry("AssociatedNewLiveBytesCount");
                    contentsBuilder.NewLine();
                }
            }
            dbgLogger.Debug( "AppendStandardViewInfo leave" );
        }

        private void AppendImages( InfoBuilder headerBuilder)
        {
            // The image reflects the selected entry's creation context. Nothing is added when
            // there is no selection or when the context is none of the three listed.
            ComparedInstanceSetCallStack selectedEntry = this.SelectedEntry;
            if (selectedEntry != null)
                switch (selectedEntry.CallStack.CallContext )
                {
                    case CallContext.UnmanagedInterop:
                        headerBuilder.AppendImage( "UnmanagedInterop.png", "Creation context: Unmanaged interop");
                        break;
                    case CallContext.ManagedRuntime:
                        headerBuilder.AppendImage( "ManagedRuntime.png", "Creation context: Managed runtime");
                        break;
                    case CallContext.UnmanagedRuntime:
                        headerBuilder.AppendImage( "OtherUnmanaged.png", "Creation context: Other unmanaged");
                        break;
                    default:
                        break;
                }
        }

        protected override void AppendDisposeViewInfo( InfoBuilder headerBuilder, InfoBuilder contentsBuilder )
        {
            // Fixed at false, so byte fields always land in contentsBuilder or the secondary area;
            // the next two overrides do the same.
            AppendStandardViewInfo( headerBuilder, contentsBuilder, false );
        }

        protected override void AppendHeapUtilizationViewInfo( InfoBuilder headerBuilder, InfoBuilder contentsBuilder )
        {
            AppendStandardViewInfo( headerBuilder, contentsBuilder, false );
        }

        protected override void AppendLeakAssertionViewInfo( InfoBuilder headerBuilder, InfoBuilder contentsBuilder)
        {
            AppendStandardViewInfo( headerBuilder, contentsBuilder, false );
        }

        protected override void OnEntrySelected( ComparedInstanceSetCallStack callStack )
        {
            // Only forwards to the base; this override is the place to add resource-specific
            // selection handling.
            base.OnEntrySelected( callStack );
        }
        #endregion
    }
}
