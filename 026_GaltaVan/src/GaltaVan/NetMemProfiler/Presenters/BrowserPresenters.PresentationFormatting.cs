/*
 * Chooses the details formatting for AllCallStacksBrowser from the runtime type of the call stack.
 * Type call stacks get TypeCallStackInfoBuilder and the base dispose, heap utilization and leak
 * assertion layouts, while other call stacks get ResourceCallStackInfoBuilder and the standard
 * layout with false as its last argument.
 */
using System;
using System.Windows.Forms;

using GaltaVan.ComponentModel;
using GaltaVan.Diagnostics;
using GaltaVan.Profiler.Memory;
using GaltaVan.Metadata.Unmanaged;
using GaltaVan.Profiler.Memory.ResourceTracker;
using GaltaVan.NetMemProfiler.Application;
using App.Views;

namespace GaltaVan.NetMemProfiler.Presenters
{
    public partial class AllCallStacksBrowser
    {
        protected override CallStackInfoBuilder CreateInfoBuilder(ComparedInstanceSetCallStack callStack,
            TimeSpan timeBetweenSnapshots,
            bool showPerSec, bool showUtilPercent)
        {
            // Any call stack that is not a ComparedTypeCallStack is cast to
            // ComparedResourceCallStack, so an entry of some third type throws
            // InvalidCastException.
            if (callStack is ComparedTypeCallStack)
            {
                return new TypeCallStackInfoBuilder((ComparedTypeCallStack)callStack, timeBetweenSnapshots, showPerSec, showUtilPercent);
            }
            else
            {
                return new ResourceCallStackInfoBuilder((ComparedResourceCallStack)callStack, timeBetweenSnapshots, showPerSec, showUtilPercent);
            }
        }

        protected override void AppendDisposeViewInfo(CallStackInfoBuilder headerBuilder, CallStackInfoBuilder contentsBuilder)
        {
            // The choice depends on the selected entry, not on the builders passed in; with no
            // selection the standard layout is used.
            if (SelectedEntry is ComparedTypeCallStack)
            {
                base.AppendDisposeViewInfo(headerBuilder, contentsBuilder);
            }
            else
            {
                this.AppendStandardViewInfo(headerBuilder, contentsBuilder, false);
            }
        }
    
        protected override void AppendHeapUtilizationViewInfo(CallStackInfoBuilder headerBuilder, CallStackInfoBuilder contentsBuilder)
        {
            if (SelectedEntry is ComparedTypeCallStack)
            {
                base.AppendHeapUtilizationViewInfo(headerBuilder, contentsBuilder);
            }
            else
            {
                this.AppendStandardViewInfo(headerBuilder, contentsBuilder, false);
            }
        }

        protected override void AppendLeakAssertionViewInfo(CallStackInfoBuilder headerBuilder, CallStackInfoBuilder contentsBuilder)
        {
            if (SelectedEntry is ComparedTypeCallStack)
            {
                base.AppendLeakAssertionViewInfo(headerBuilder, contentsBuilder);
            }
            else
            {
                this.AppendStandardViewInfo(headerBuilder, contentsBuilder, false);
            }
        }
    }
}
