/*
 * Shows the call stacks that created instances of the selected unmanaged resource, fetched
 * asynchronously and laid out by a resource-specific info builder. Setting Resource to a different
 * value starts a new retrieval; Reset clears it. All dispose, heap-utilisation and leak-assertion
 * layouts and sort lists reduce to the standard ones. The creation context of the selected stack
 * picks an icon for the header.
 */
using System;
using System.Collections.Generic;

using GaltaVan;
using GaltaVan.Collections;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.ResourceTracker;
using GaltaVan.Profiler.Memory.Viewing;
using GaltaVan.NetMemProfiler;
using GaltaVan.NetMemProfiler.Presenters;
using GaltaVan.Threading;
using GaltaVan.UI;
using GaltaVan.Metadata.Native;
using GaltaVan.Util;

using App.Views;

namespace GaltaVan.NetMemProfiler.ResourceTracker.Presenters
{
    public partial class ResourceCallStackBrowser : CallStackBrowserBase
    {
        public ResourceCallStackBrowser(StdProfilerMainView mainPresenter, CallStackBrowserView browserView, ProgressView progressView)
            : base(mainPresenter, browserView, progressView)
        {
        }

        public override void Reset()
        {
            base.Reset();

            this.currentResource = null;
        }

        protected override bool UseAsyncRetrieve
        {
            get { return true; }
        }

        static ResourceCallStackBrowser()
        {
            // The logger is created once per type, before any instance can use it in
            // EndRetrieveEntries.
            dbgLogger = GaltaVan.Diagnostics.LoggerManager.GetLogger("GaltaVan.NetMemProfiler.ResourceTracker.Presenters.ResourceCallStackBrowser");
        }

        protected override IList<ComparedInstanceSetCallStack> EndRetrieveEntries(OperationCompletedEventArgs e)
        {
            ResourceCallStackBrowser.dbgLogger.Debug("EndRetrieveEntries enter");
            // An operation without a result yields null, and nothing is logged on leaving.
            if (!e.HasResult)
                return null;

            // The completed operation must carry a ReadOnlyCollection of
            // ComparedInstanceSetCallStack; any other result type throws InvalidCastException
            // here.
            OperationCompletedEventArgs<System.Collections.ObjectModel.ReadOnlyCollection<ComparedInstanceSetCallStack>> cse = (OperationCompletedEventArgs<System.Collections.ObjectModel.ReadOnlyCollection<ComparedInstanceSetCallStack>>)e;
            // The leave message logs the number of call stacks retrieved.
            ResourceCallStackBrowser.dbgLogger.Debug("EndRetrieveEntries leave: " + cse.Result.Count);
            return cse.Result;
        }

        protected override CallStackInfoBuilder CreateInfoBuilder(ComparedInstanceSetCallStack callStack, TimeSpan timeBetweenSnapshots, bool showPerSec, bool showUtilPercent)
        {
            // Entries are cast to ComparedResourceCallStack, so the retrieval must produce only
            // that type.
            return new ResourceCallStackInfoBuilder((ComparedResourceCallStack)callStack, timeBetweenSnapshots,
                showPerSec, showUtilPercent);
        }

        public ComparedResourceInfo Resource
        {
            get { return this.currentResource; }
            set
            {
                // Assigning a value that != reports as equal does nothing, which avoids a needless
                // re-retrieval; a different value, including null, starts a new one.
                if (this.currentResource != value)
                {
                    this.currentResource = value;
                    RetrieveAndUpdateEntries();

                }
            }
        }

        /// <summary>
        /// Every view mode sorts by the standard entries, so resource call stacks never offer
        /// dispose- or leak-specific sort keys.
        /// </summary>
        protected override void AppendDisposeSortEntries(List<String> entries, List<string> secondaryEntries)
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

        void AppendImages(CallStackInfoBuilder headerBuilder)
        {
            ComparedInstanceSetCallStack selectedEntry = this.SelectedEntry;
            // With no selected entry no image is added, and a CallContext of None also adds
            // nothing. Each other handled context adds one image with a tooltip describing where
            // the resource was created.
            if (selectedEntry == null)
                return;

            switch (selectedEntry.CallStack.CallContext)
            {
                case CallContext.None:
                    break; // No image
                case CallContext.UnmanagedInterop:
                    headerBuilder.AppendImage("UnmanagedInterop.png", "Creation context: Unmanaged interop");
                    break;
                case CallContext.ManagedRuntime:
                    headerBuilder.AppendImage("ManagedRuntime.png", "Creation context: Managed runtime");
                    break;
                case CallContext.OtherUnmanaged:
                    headerBuilder.AppendImage("OtherUnmanaged.png", "Creation context: Other unmanaged");
                    break;
            }
        }

        protected override void AppendDisposeViewInfo(CallStackInfoBuilder headerBuilder, CallStackInfoBuilder contentsBuilder)
        {
            AppendStandardViewInfo(headerBuilder, contentsBuilder, false);
        }

        protected override void AppendHeapUtilizationViewInfo(CallStackInfoBuilder headerBuilder, CallStackInfoBuilder contentsBuilder)
        {
            AppendStandardViewInfo(headerBuilder, contentsBuilder, false);
        }

        protected override void AppendLeakAssertionViewInfo(CallStackInfoBuilder headerBuilder, CallStackInfoBuilder contentsBuilder)
        {
            AppendStandardViewInfo(headerBuilder, contentsBuilder, false);
        }

        protected override void OnEntrySelected(ComparedInstanceSetCallStack callStack)
        {
            // Selection handling is left entirely to the base class.
            base.OnEntrySelected(callStack);
        }
    }
}
