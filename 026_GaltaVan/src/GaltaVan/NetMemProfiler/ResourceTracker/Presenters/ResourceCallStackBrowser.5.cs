/*
 * Shows the creation call stacks for one compared unmanaged resource, which a caller selects
 * through the Resource property. Setting a different resource triggers RetrieveAndUpdateEntries.
 * That call starts an asynchronous profiler query filtered to the resource, and EndRetrieveEntries
 * unpacks the completed operation into the entry list. Reset clears the resource directly, without
 * starting a retrieval. Entries are rendered by a resource-specific info builder, and every
 * dispose, heap-utilization and leak-assertion sort or view override uses the standard layout with
 * the flag set to false.
 */
using System;
using System.Collections.Generic;
using GaltaVan.NetMemProfiler.Core;
using System.Linq;
using System.Windows.Forms;
using System.Collections.ObjectModel;
using GaltaVan.Profiler.Memory;
using System.Diagnostics;
using DevExpress.XtraCharts;
using DevExpress.XtraBars;
using GaltaVan.Profiler;
using DevExpress.XtraTreeList.Nodes;
using DevExpress.XtraTreeList;
using GaltaVan.ComponentModel;
using GaltaVan.Profiler.Instrumentation;
using DevExpress.XtraEditors.Repository;
using TreeListCustomDrawArgs=DevExpress.XtraTreeList.CustomDrawNodeCellEventArgs;
using TreeListTreeList=DevExpress.XtraTreeList.TreeList;
using GaltaVan.UI.Tooltips;
using GaltaVan.UI;
using GaltaVan.UI.Forms;
using GaltaVan.Profiler.Memory.ResourceTracker;
using GaltaVan.Diagnostics;
using GaltaVan.Threading;
using GaltaVan.NetMemProfiler.Presenters;

namespace GaltaVan.NetMemProfiler.ResourceTracker.Presenters
{
    public class ResourceCallStackBrowser : InstanceCallStackBrowser
    {
        /// <summary>
        /// One logger is shared by all instances and is used here only to trace EndRetrieveEntries.
        /// </summary>
        private static readonly ILogger dbgLogger = LoggerManager.GetLogger(
            "GaltaVan.NetMemProfiler.ResourceTracker.Presenters.ResourceCallStackBrowser");

        /// <summary>
        /// Null means no resource is selected, and BeginRetrieveEntries then starts no query.
        /// </summary>
        private ComparedResourceInfo currentResource;

        public ResourceCallStackBrowser(MainPresenter mainPresenter, IInstanceCallStackBrowser browserView,
            GaltaVan.UI.Plots.PlotProgressView progressView)
            : base(mainPresenter, browserView, progressView)
        {
            
        }

        /// <summary>
        /// The field is assigned directly instead of through the Resource setter, so resetting does
        /// not start a new retrieval.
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
        /// Builds a fresh filter from the profiler and the selected resource for each call. The
        /// query also passes MaxEntries, the TakeRefStacksForOperation setting, true and a null
        /// final argument.
        /// </summary>
        protected override AsyncOp BeginRetrieveEntries()
        {
            if (currentResource != null)
            {
                return Profiler.GetComparedCallStacksAsync(
                     new TypeAndResourceFilter(this.Profiler, currentResource.Resource),
                    MaxEntries, TakeRefStacksForOperation, true, null);
            }
            else
                return null;
        }

        protected override IList<ComparedInstanceSetCallStack> EndRetrieveEntries(OperationCompletedEventArgs e)
        {
            dbgLogger.Debug("EndRetrieveEntries enter");

            // A completed operation without a result yields null entries instead of throwing.
            if (!e.HasResult)
                return null;

             // The cast fails with InvalidCastException if the operation's result is not a
             // read-only collection of call stacks.
             OperationCompletedEventArgs<ReadOnlyCollection<ComparedInstanceSetCallStack>> args = (OperationCompletedEventArgs<ReadOnlyCollection<ComparedInstanceSetCallStack>>)(object)e;
            // Reads args.Result.Count, so a null Result would throw here before the collection is
            // returned.
            dbgLogger.Debug("EndRetrieveEntries leave: " + args.Result.Count);

            return args.Result;
        }

        protected override InfoBuilder CreateInfoBuilder(ComparedInstanceSetCallStack callStack, TimeSpan timeBetweenSnapshots, bool showPerSec, bool showUtilPercent)
        {
            return new ResourceCallStackInfoBuilder((ComparedResourceCallStack)callStack,
                timeBetweenSnapshots, showPerSec, showUtilPercent);
        }

        public ComparedResourceInfo Resource
        {
            get { return currentResource; }
            set
            {
                // Assigning the current resource again does nothing. Assigning null still
                // retrieves, and because BeginRetrieveEntries returns null in that case no query
                // is started.
                if (currentResource != value)
                {
                    this.currentResource = value;
                    RetrieveAndUpdateEntries();
                }
            }
        }

        protected override void AppendDisposeSortEntries(List<string> entries, List<string> secondaryEntries)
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
        /// Picks an icon and tooltip from the selected entry's creation context. When nothing is
        /// selected, or the context is none of the three listed, nothing is appended.
        /// </summary>
        private void AppendImages(InfoBuilder headerBuilder)
        {
            ComparedInstanceSetCallStack callStack = SelectedEntry;
            if (callStack != null)
            {
                switch (callStack.CallStack.CallContext)
                {
                    case CallContext.UnmanagedInterop:
                        headerBuilder.AppendImage("UnmanagedInterop.png", "Creation context: Unmanaged interop");
                        break;
                    case CallContext.ManagedRuntime:
                        headerBuilder.AppendImage("ManagedRuntime.png", "Creation context: Managed runtime");
                        break;
                    case CallContext.Unmanaged:
                        headerBuilder.AppendImage("OtherUnmanaged.png", "Creation context: Other unmanaged");
                        break;
                }
            }
        }
        protected override void AppendDisposeViewInfo(InfoBuilder headerBuilder, InfoBuilder contentsBuilder)
        {
            AppendStandardViewInfo(headerBuilder, contentsBuilder, false);
        }

        protected override void AppendHeapUtilizationViewInfo(InfoBuilder headerBuilder, InfoBuilder contentsBuilder)
        {
            AppendStandardViewInfo(headerBuilder, contentsBuilder, false);
        }

        protected override void AppendLeakAssertionViewInfo(InfoBuilder headerBuilder, InfoBuilder contentsBuilder)
        {
            AppendStandardViewInfo(headerBuilder, contentsBuilder, false);
        }

        /// <summary>
        /// Adds nothing to the base behaviour when an entry is selected.
        /// </summary>
        protected override void OnEntrySelected(ComparedInstanceSetCallStack callStack)
        {
            base.OnEntrySelected(callStack);
        }
    }
}
