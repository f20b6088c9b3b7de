/*
 * Lists the call stacks that created instances of one selected resource in a snapshot comparison.
 * It also decides which count fields the browser offers for sorting and shows for the selected
 * entry. Setting Resource stores the resource and starts a retrieval that filters the comparison
 * by that resource. Reset clears the resource, so no entries come back until one is set again. The
 * sort-entry and view-info methods apply the same rules: AssociateMemory picks plain or Associated
 * field ids, and byte fields appear only for memory resources, or, when associating, for resources
 * with an associated size.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using GaltaVan.Diagnostics;
using GaltaVan.Threading;
using GaltaVan.NetMemProfiler.Presenters;
using GaltaVan.NetMemProfiler.ViewModels;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.Presenters;
using GaltaVan.Profiler.Memory.ResourceTracker;


namespace GaltaVan.NetMemProfiler.ResourceTracker.Presenters
{
    /// <summary>
    /// Presenter class for the call stack browser, i.e. the class that maintains the list of call stacks, the 
    /// sort order and that does the actual retrieval of the call stack info.
    /// </summary>
    public class ResourceCallStackBrowser : ComparedCallStackBrowser
    {
        #region Constructors.

        public ResourceCallStackBrowser(
            ProfilerMainPresenter mainPresenter,
            CallStacksBrowserViewModel browserViewmodel)
            : base(mainPresenter, browserViewmodel)
        {
        }

        #endregion Constructors.

        #region Private types.

        /// <summary>
        /// Debug logger named after this class's full name; AppendStandardViewInfo logs its entry
        /// and exit through it.
        /// </summary>
        private static readonly ILogger dbgLogger = LoggerManager.GetLogger( "GaltaVan.NetMemProfiler.ResourceTracker.Presenters.ResourceCallStackBrowser" );

        #endregion Private types.

        #region Public properties.

        /// <summary>
        /// Resets all caches.
        /// Should primarily be called when the snapshot/comparison or a filter/browser settings change.
        /// May also be called when it's necessary to clear all memory from call stacks 
        /// that is no longer selected because of less memory intensity.
        /// </summary>
        public override void Reset()
        {
            // The base reset runs first. Clearing currentResource afterwards makes
            // RetrieveEntriesAsync return null until Resource is assigned again, and makes the
            // next assignment of the previous resource count as a change.
            base.Reset();
            currentResource = null;
        }

        /// <summary>
        /// The resource being browsed; null means none is selected. The sort and view methods treat
        /// a null resource as one that shows byte fields.
        /// </summary>
        ComparedResourceInfo currentResource;

        /// <summary>
        /// Always true for this browser, which supplies its entries only through the asynchronous
        /// override below.
        /// </summary>
        protected override bool UseAsyncRetrieve => true;

        /// <summary>
        /// Asks the comparison for the call stacks of instances matching a filter built from the
        /// comparison and the current resource, cut to StackDepth and FunctionVisibilityLevel. With
        /// no resource selected it returns null rather than an empty list.
        /// </summary>
        protected override async Task<IList<ComparedInstanceSetCallStack>> RetrieveEntriesAsync( OpInfoToken opInfo )
        {
            if(currentResource != null)
                return await Comparison.GetComparedCallStacksAsync(
                    new TypeAndResourceFilter( Comparison, currentResource.Resource ),
                    StackDepth, FunctionVisibilityLevel, opInfo );
            else
                return null;
        }

        protected override InfoBuilder CreateInfoBuilder(
            ComparedInstanceSetCallStack callStack,
            TimeSpan timeBetweenSnapshots,
            bool showPerSec,
            bool showUtilPercent,
            FormattedTextBuilder contentsBuilder )
        {
            // Every entry is cast to ComparedResourceCallStack, so an entry of any other
            // ComparedInstanceSetCallStack type throws InvalidCastException here.
            return new ResourceCallStackInfoBuilder( (ComparedResourceCallStack)callStack, timeBetweenSnapshots, showPerSec, showUtilPercent, contentsBuilder );
        }

        /// <summary>
        /// Gets/sets the resource whose call stacks should be browsed.
        /// </summary>
        /// <remarks>
        /// If the resource has changed the entries are retrieved and updated.
        /// </remarks>
        public ComparedResourceInfo Resource
        {
            get
            {
                return currentResource;
            }
            set
            {
                // Compares references, so assigning the resource already shown does not retrieve
                // again. Any other value, null included, replaces it and refreshes the entries.
                if(currentResource!=value)
                {
                    currentResource = value;
                    RetrieveAndUpdateEntries();
                }
            }
        }

        /// <summary>
        /// Instance counts go to the primary list, and the live and new-live byte counts go to the
        /// secondary list unless isSingleFieldSet sends them to the primary one. Example with
        /// AssociateMemory off, a memory resource, both stack kinds and isSingleFieldSet false:
        /// entries get LiveInstancesCount, NewLiveInstancesCount, AllocatedInstancesCount and
        /// AllocatedBytesCount, and secondaryEntries gets LiveBytesCount and NewLiveBytesCount. For
        /// a non-memory resource only the three instance counts are added.
        /// </summary>
        protected override void AppendStandardSortEntries(
            List<string> entries, 
            List<string> secondaryEntries, 
            bool isSingleFieldSet )
        {
            if ( !PresenterSettings.AssociateMemory )
            {
                bool showMem = currentResource == null || currentResource.Resource.IsMemoryResource;

                if ( HasInstanceCallStacks )
                {
                    entries.Add( nameof( ComparedResourceCallStack.LiveInstancesCount ) );
                    entries.Add( nameof( ComparedResourceCallStack.NewLiveInstancesCount ) );
                }

                if ( HasComparisonCallStacks )
                {
                    entries.Add( nameof( ComparedResourceCallStack.AllocatedInstancesCount ) );

                    if ( showMem )
                        entries.Add( nameof( ComparedResourceCallStack.AllocatedBytesCount ) );
                }

                var extraEntries = isSingleFieldSet ? entries : secondaryEntries;

                if ( showMem && HasInstanceCallStacks )
                {
                    extraEntries.Add( nameof( ComparedResourceCallStack.LiveBytesCount ) );
                    extraEntries.Add( nameof( ComparedResourceCallStack.NewLiveBytesCount ) );
                }
            }
            else
            {
                // With association on, a resource that is not a memory resource still shows byte
                // fields when it has an associated size.
                bool showMem = currentResource == null || currentResource.Resource.IsMemoryResource || currentResource.HasAssociatedSize;

                if ( HasInstanceCallStacks )
                {
                    // These ids are plain strings, not nameof references, so the compiler does not
                    // tie them to property names.
                    entries.Add( "AssociatedLiveInstancesCount" );
                    entries.Add( "AssociatedNewLiveInstancesCount" );
                }

                if ( HasComparisonCallStacks )
                {
                    entries.Add( "AssociatedAllocatedInstancesCount" );

                    if ( showMem )
                        entries.Add( "AssociatedAllocatedBytesCount" );
                }

                var extraEntries = isSingleFieldSet ? entries : secondaryEntries;

                if ( showMem && HasInstanceCallStacks )
                {
                    extraEntries.Add( "AssociatedLiveBytesCount" );
                    extraEntries.Add( "AssociatedNewLiveBytesCount" );
                }
            }
        }

        /// <summary>
        /// The dispose, heap-utilization and leak-assertion sort lists all reuse the standard
        /// fields with isSingleFieldSet false, so their byte fields always land in
        /// secondaryEntries.
        /// </summary>
        protected override void AppendDisposeSortEntries( 
            List<string> entries, 
            List<string> secondaryEntries )
        {
            AppendStandardSortEntries( entries, secondaryEntries, false );
        }

        protected override void AppendHeapUtilizationSortEntries( 
            List<string> entries, 
            List<string> secondaryEntries )
        {
            AppendStandardSortEntries( entries, secondaryEntries, false );
        }

        protected override void AppendLeakAssertionSortEntries( 
            List<string> entries, 
            List<string> secondaryEntries )
        {
            AppendStandardSortEntries( entries, secondaryEntries, false );
        }

        /// <summary>
        /// Mirrors AppendStandardSortEntries for the info panel: the creation-context image goes
        /// into the header first, then the instance counts, then the byte counts. Line breaks
        /// differ between the branches. Without association a break comes before the allocated
        /// counts; with association it comes after the live instance counts.
        /// </summary>
        protected override void AppendStandardViewInfo( InfoBuilder headerBuilder, InfoBuilder contentsBuilder, bool isSingleFieldSet )
        {
            dbgLogger.Debug( "AppendStandardViewInfo enter" );

            AppendImages( headerBuilder );

            if ( !PresenterSettings.AssociateMemory )
            {
                bool showMem = currentResource == null || currentResource.Resource.IsMemoryResource;

                if ( HasInstanceCallStacks )
                {
                    headerBuilder.Append( nameof( ComparedResourceCallStack.LiveInstancesCount ) );
                    headerBuilder.Append( nameof( ComparedResourceCallStack.NewLiveInstancesCount ) );
                }

                if ( HasComparisonCallStacks )
                {
                    headerBuilder.NewLine();
                    headerBuilder.Append( nameof( ComparedResourceCallStack.AllocatedInstancesCount ) );
                    if ( showMem )
                        headerBuilder.Append( nameof( ComparedResourceCallStack.AllocatedBytesCount ) );
                }

                if ( showMem && HasInstanceCallStacks )
                {
                    var extraBuilder = isSingleFieldSet ? headerBuilder : contentsBuilder;
                    extraBuilder.Append( nameof( ComparedResourceCallStack.LiveBytesCount ) );
                    extraBuilder.Append( nameof( ComparedResourceCallStack.NewLiveBytesCount ) );                    
                }
            }
            else
            {
                bool showMem = currentResource == null || currentResource.Resource.IsMemoryResource || currentResource.HasAssociatedSize;

                if ( HasInstanceCallStacks )
                {
                    headerBuilder.Append( "AssociatedLiveInstancesCount" );
                    headerBuilder.Append( "AssociatedNewLiveInstancesCount" );
                    headerBuilder.NewLine();
                }

                if ( HasComparisonCallStacks )
                {
                    headerBuilder.Append( "AssociatedAllocatedInstancesCount" );
                    if ( showMem )
                        headerBuilder.Append( "AssociatedAllocatedBytesCount" );
                }

                if ( showMem && HasInstanceCallStacks )
                {
                    // With association on, the live byte counts always go to contentsBuilder,
                    // whatever isSingleFieldSet is.
                    contentsBuilder.Append( "AssociatedLiveBytesCount" );
                    contentsBuilder.Append( "AssociatedNewLiveBytesCount" );
                    contentsBuilder.NewLine();
                }
            }

            dbgLogger.Debug( "AppendStandardViewInfo leave" );
        }

        /// <summary>
        /// Adds no image when nothing is selected, when the entry is not a
        /// ComparedResourceCallStack, when its CallContext is null, or when the context is none of
        /// the three cases below.
        /// </summary>
        void AppendImages( InfoBuilder headerBuilder )
        {
            var cstack = SelectedEntry as ComparedResourceCallStack;
            if ( cstack?.CallContext != null )
            {
                switch ( cstack.CallContext )
                {
                    case CallContext.UnmanagedInterop:
                        headerBuilder.AppendResourcesImage( "UnmanagedInteropSmall", "Creation context: Unmanaged interop" );
                        break;
                    case CallContext.InternalCall:
                        headerBuilder.AppendResourcesImage( "ManagedClassSmall", "Creation context: Managed runtime" );
                        break;
                    case CallContext.OtherUnmanaged:
                        headerBuilder.AppendResourcesImage( "OtherUnmanagedSmall", "Creation context: Other unmanaged" );
                        break;
                }
            }
        }

        /// <summary>
        /// As with the sort lists, these three views reuse the standard info with isSingleFieldSet
        /// false.
        /// </summary>
        protected override void AppendDisposeViewInfo( InfoBuilder headerBuilder, InfoBuilder contentsBuilder )
        {
            AppendStandardViewInfo( headerBuilder, contentsBuilder, false );
        }

        protected override void AppendHeapUtilizationViewInfo( InfoBuilder headerBuilder, InfoBuilder contentsBuilder )
        {
            AppendStandardViewInfo( headerBuilder, contentsBuilder, false );
        }

        protected override void AppendLeakAssertionViewInfo( InfoBuilder headerBuilder, InfoBuilder contentsBuilder )
        {
            AppendStandardViewInfo( headerBuilder, contentsBuilder, false );
        }

        #endregion Public properties.

        #region Private methods.

        /// <summary>
        /// Adds nothing to the base behavior.
        /// </summary>
        protected override void OnEntrySelected( ComparedInstanceSetCallStack callStack)
        {
            base.OnEntrySelected( callStack );
        }

        #endregion Private methods.
    }
}
