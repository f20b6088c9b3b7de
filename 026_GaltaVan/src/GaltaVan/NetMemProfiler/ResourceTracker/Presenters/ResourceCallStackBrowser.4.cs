/*
 * Presents the allocation call stacks of a single selected resource, which is set through the
 * Resource property; setting a different resource triggers a new retrieval. Retrieval is
 * asynchronous, and the completed result is expected to be a read-only collection of call stacks.
 * Sort fields and displayed columns come from one shared layout, chosen by d.Ym() between the
 * plain and the "Associated" field ids. Byte columns appear only when no resource is selected or
 * the resource counts as a memory resource (in associated mode, also when it has an associated
 * size). The dispose, heap-utilisation and leak-assertion modes all reuse that standard layout.
 */
using dc = System.Diagnostics.Debug;
using cy = System.Linq.Enumerable;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using u;
using SharedPresentation;
using GaltaVan;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.ResourceTracker;
using GaltaVan.Threading;
using GaltaVan.Diagnostics;

namespace GaltaVan.NetMemProfiler.ResourceTracker.Presenters
{
    public partial class ResourceCallStackBrowser : InstanceSetBrowserBase
    {
        /// <summary>
        /// Declared new so this class logs under its own logger name instead of sharing the
        /// inherited static logger.
        /// </summary>
        private new static readonly IDebugLogger dbgLogger = LoggerManager.GetLogger("GaltaVan.NetMemProfiler.ResourceTracker.Presenters.ResourceCallStackBrowser");
    
        public ResourceCallStackBrowser(MainPresenter mainPresenter, IBrowserView browserView, Q.IProgressView progressView) : base(mainPresenter, browserView, progressView)
        {
        }

        /// <summary>
        /// The base reset runs first, then the current resource is cleared; the next Resource
        /// assignment of any non-null value will then trigger retrieval.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            this.currentResource = null;
        }

        protected override bool UseAsyncRetrieve
        {
            get { return true; }
        }

        /// <summary>
        /// Without a result this yields null. Otherwise the result is cast to a ReadOnlyCollection
        /// of call stacks, so any other result type throws InvalidCastException.
        /// </summary>
        protected override IList<ComparedInstanceSetCallStack> EndRetrieveEntries(OperationCompletedEventArgs e)
        {
            dbgLogger.Debug("EndRetrieveEntries enter");

            if (!e.HasResult)
                return null;

            OperationCompletedEventArgs<ReadOnlyCollection<ComparedInstanceSetCallStack>> rae =
                (OperationCompletedEventArgs<ReadOnlyCollection<ComparedInstanceSetCallStack>>)e;

            dbgLogger.Debug("EndRetrieveEntries leave: " + rae.Result.Count);
            return rae.Result;
        }

        /// <summary>
        /// Each entry must really be a ComparedResourceCallStack; any other
        /// ComparedInstanceSetCallStack makes the cast throw.
        /// </summary>
        protected override InfoBuilder CreateInfoBuilder(ComparedInstanceSetCallStack callStack, TimeSpan timeBetweenSnapshots, bool showPerSec, bool showUtilPercent)
        {
            return new ResourceCallStackInfoBuilder((ComparedResourceCallStack)callStack, timeBetweenSnapshots, showPerSec, showUtilPercent);
        }

        public ComparedResourceInfo Resource
        {
            get
            {
                return this.currentResource;
            }
            // Retrieval runs only when the new value differs from the current one, so assigning
            // the same resource again does no work.
            set
            {
                if (this.currentResource != value)
                {
                    this.currentResource = value;
                    RetrieveAndUpdateEntries();
                }
            }
        }

        /// <summary>
        /// With no resource selected, showSize is true, so every column is offered. For example, in
        /// plain mode with B and W both set and a non-memory resource, the sort list becomes
        /// LiveInstancesCount, NewLiveInstancesCount and AllocatedInstancesCount, with no byte
        /// fields. Live fields depend on B and allocated fields on W.
        /// </summary>
        protected override void AppendStandardSortEntries(List<String> entries, List<String> secondaryEntries, bool isSingleFieldSet)
        {
            if (!d.Ym())
            {
                bool showSize = ((this.currentResource == null || this.currentResource.Resource.IsMemoryResource));

                if (B)
                {
                    entries.Add("LiveInstancesCount");
                    entries.Add("NewLiveInstancesCount");
                }

                if (W)
                {
                    entries.Add("AllocatedInstancesCount");
                    if (showSize)
                    {
                        entries.Add("AllocatedBytesCount");
                    }
                }

                // In single-field-set mode the byte fields join the main list; otherwise they go
                // into the secondary list.
                List<String> secondaryBuilder = isSingleFieldSet ? entries : secondaryEntries;


                if (showSize && B)
                {
                    secondaryBuilder.Add("LiveBytesCount");
                    secondaryBuilder.Add("NewLiveBytesCount");
                }
            }
            else
            {
                // Associated mode also shows sizes when the resource has an associated size, even
                // if it is not a memory resource.
                bool showSize = ((this.currentResource == null || this.currentResource.Resource.IsMemoryResource || this.currentResource.HasAssociatedSize));
                
                if (B)
                {
                    entries.Add("AssociatedLiveInstancesCount");
                    entries.Add("AssociatedNewLiveInstancesCount");
                }
                if (W)
                {
                    entries.Add("AssociatedAllocatedInstancesCount");
                    if (showSize)
                    {
                        entries.Add("AssociatedAllocatedBytesCount");
                    }
                }

                List<String> secondaryBuilder = isSingleFieldSet ? entries : secondaryEntries;

                if (showSize && B)
                {
                    secondaryBuilder.Add("AssociatedLiveBytesCount");
                    secondaryBuilder.Add("AssociatedNewLiveBytesCount");
                }
            }

        }

        protected override void AppendDisposeSortEntries(List<String> entries, List<String> secondaryEntries)
        {
            AppendStandardSortEntries(entries, secondaryEntries, false);
        }

        protected override void AppendHeapUtilizationSortEntries(List<string> entries, List<string> secondaryEntries)
        {
            AppendStandardSortEntries(entries, secondaryEntries, false);
        }

        protected override void AppendLeakAssertionSortEntries(List<string> entries, List<string> secondaryEntries)
        {
            AppendStandardSortEntries(entries, secondaryEntries, false);
        }

        /// <summary>
        /// Creation-context images are added to the header first. In plain mode a dv call precedes
        /// the allocated fields, and the byte fields follow isSingleFieldSet. In associated mode
        /// the byte fields always go into contentsBuilder, whatever isSingleFieldSet is, and a dv
        /// call follows them.
        /// </summary>
        protected override void AppendStandardViewInfo(InfoBuilder headerBuilder, InfoBuilder contentsBuilder, bool isSingleFieldSet)
        {
            dbgLogger.Debug("AppendStandardViewInfo enter");

            AppendImages(headerBuilder);

            if (!d.Ym())
            {
                bool showSize = ((this.currentResource == null || this.currentResource.Resource.IsMemoryResource));

                if (B)
                {
                    headerBuilder.Wi("LiveInstancesCount");
                    headerBuilder.Wi("NewLiveInstancesCount");
                }

                if (W)
                {
                    headerBuilder.dv();

                    headerBuilder.Wi("AllocatedInstancesCount");
                    if (showSize)
                    {
                        headerBuilder.Wi("AllocatedBytesCount");
                    }
                }

                if (showSize && B)
                {
                    InfoBuilder secondaryHeaderBuilder = isSingleFieldSet ? headerBuilder : contentsBuilder;

                    secondaryHeaderBuilder.Wi("LiveBytesCount");
                    secondaryHeaderBuilder.Wi("NewLiveBytesCount");
                }
            }
            else
            {
                bool showSize = ((this.currentResource == null || this.currentResource.Resource.IsMemoryResource || this.currentResource.HasAssociatedSize));

                if (B)
                {
                    headerBuilder.Wi("AssociatedLiveInstancesCount");
                    headerBuilder.Wi("AssociatedNewLiveInstancesCount");
                    headerBuilder.dv();
                }
                if (W)
                {
                    headerBuilder.Wi("AssociatedAllocatedInstancesCount");
                    if (showSize)
                    {
                        headerBuilder.Wi("AssociatedAllocatedBytesCount");
                    }
                }

                if (showSize && B)
                {
                    contentsBuilder.Wi("AssociatedLiveBytesCount");
                    contentsBuilder.Wi("AssociatedNewLiveBytesCount");
                    contentsBuilder.dv();
                }
            }

            dbgLogger.Debug("AppendStandardViewInfo leave");
        }

        /// <summary>
        /// Adds one icon and tooltip for the selected call stack's creation context. With no
        /// selection, or any CallContext other than the three listed, nothing is added.
        /// </summary>
        private void AppendImages(InfoBuilder headerBuilder)
        {
            ComparedInstanceSetCallStack cs = SelectedEntry;
            if (cs != null)
            {
                switch (cs.CallStack.CallContext)
                {
                    case CallContext.UnmanagedInterop:
                        headerBuilder.Iv("UnmanagedInterop.png", "Creation context: Unmanaged interop");
                        break;
                    case CallContext.ManagedRuntime:
                        headerBuilder.Iv("ManagedRuntime.png", "Creation context: Managed runtime");
                        break;
                    case CallContext.OtherUnmanaged:
                        headerBuilder.Iv("OtherUnmanaged.png", "Creation context: Other unmanaged");
                        break;
                }
            }
        }

        /// <summary>
        /// Dispose, heap-utilisation and leak-assertion views all reuse the standard layout with
        /// isSingleFieldSet false.
        /// </summary>
        protected override void AppendDisposeViewInfo(InfoBuilder headerBuilder, InfoBuilder contentsBuilder)
        {
            this.AppendStandardViewInfo(headerBuilder, contentsBuilder, false);
        }

        protected override void AppendHeapUtilizationViewInfo(InfoBuilder headerBuilder, InfoBuilder contentsBuilder)
        {
            AppendStandardViewInfo(headerBuilder, contentsBuilder, false);
        }

        protected override void AppendLeakAssertionViewInfo(InfoBuilder headerBuilder, InfoBuilder contentsBuilder)
        {
            this.AppendStandardViewInfo(headerBuilder, contentsBuilder, false);
        }

        protected override void OnEntrySelected(ComparedInstanceSetCallStack callStack)
        {
            base.OnEntrySelected(callStack);
        }
    }
}
