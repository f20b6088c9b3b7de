/*
 * Shows the call stacks from a comparison of two snapshots. Each entry is either a type call stack
 * or a resource call stack, and each kind is sent to its own logic. The browser reports that it
 * retrieves entries asynchronously, and the completed operation's read-only collection becomes the
 * entry list. Type call stacks defer to the hIM base for every view layout. Resource call stacks
 * use one smaller standard layout, which the dispose, heap-utilization and leak-assertion views
 * also reuse. UpdateEntries stores the managed and native inclusion flags and then triggers a
 * reload.
 */
using System;
using System.Collections.Generic;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.ResourceTracker;

namespace GaltaVan.NetMemProfiler.Presenters
{
    public class AllCallStacksBrowser : S.hIM
    {
        /// <summary>
        /// Both managed and native allocations start out included and stay that way until
        /// UpdateEntries changes them.
        /// </summary>
        public AllCallStacksBrowser(S.htS mainPresenter, S.hfl browserView, Q.KI progressView)
            : base(mainPresenter, browserView, progressView)
        {
            m_includeManagedAllocations = true;
            m_includeNativeAllocations = true;
        }

        protected override bool UseAsyncRetrieve
        {
            get { return true; }
        }

        protected override IList<ComparedInstanceSetCallStack> EndRetrieveEntries(GaltaVan.Threading.OperationCompletedEventArgs e)
        {
            // The cast runs before the HasResult check, so event args of any other type throw
            // InvalidCastException even when there is no result. A missing result gives null, not
            // an empty list.
            var castE = (GaltaVan.Threading.OperationCompletedEventArgs<System.Collections.ObjectModel.ReadOnlyCollection<ComparedInstanceSetCallStack>>)e;
            if (!e.HasResult)
                return null;

            return castE.Result;
        }

        protected override S.hNN CreateInfoBuilder(ComparedInstanceSetCallStack callStack, TimeSpan timeBetweenSnapshots, bool showPerSec, bool showUtilPercent)
        {
            // Any entry that is not a ComparedTypeCallStack is cast to ComparedResourceCallStack,
            // so any other subtype would throw InvalidCastException here.
            if (callStack is ComparedTypeCallStack)
            {
                return new S.hCC((ComparedTypeCallStack)callStack, timeBetweenSnapshots, showPerSec, showUtilPercent);
            }
            else
                return new S.hPq((ComparedResourceCallStack)callStack, timeBetweenSnapshots, showPerSec, showUtilPercent);
        }

        protected override void AppendStandardViewInfo(S.hNN headerBuilder, S.hNN contentsBuilder, bool isSingleFieldSet)
        {
            if (SelectedEntry is ComparedTypeCallStack)
            {
                base.AppendStandardViewInfo(headerBuilder, contentsBuilder, isSingleFieldSet);
            }
            else
            {
                if (W)
                {
                    if (B)
                    {
                        headerBuilder.Wi("LiveInstancesCount");

                        // The cast selects hhw's T, used here as a condition, instead of the
                        // FunctionVisibilityLevel property T that hIM declares.
                        if (((S.hhw)this).T)
                            headerBuilder.Wi("NewLiveInstancesCount");
                    }

                    if (NarrowDetailsInfo)
                        headerBuilder.dv();

                    headerBuilder.Wi("AllocatedInstancesCount");
                    headerBuilder.Wi("AllocatedBytesCount");

                    // With a single field set, the live byte counts continue in the header after
                    // one dv call. Otherwise they start the contents builder with no dv call
                    // before them.
                    S.hNN b = isSingleFieldSet ? headerBuilder : contentsBuilder;

                    if (isSingleFieldSet)
                        b.dv();

                    if (B)
                    {
                        b.Wi("LiveBytesCount");
                        if (((S.hhw)this).T)
                            b.Wi("NewLiveBytesCount");

                        b.dv();
                    }
                }
            }
        }

        protected override void AppendDisposeViewInfo(S.hNN headerBuilder, S.hNN contentsBuilder)
        {
            if (SelectedEntry is ComparedTypeCallStack)
            {
                base.AppendDisposeViewInfo(headerBuilder, contentsBuilder);
            }
            else
            {
                // Resource stacks have no dispose-specific layout. They get this class's standard
                // resource layout with isSingleFieldSet false, which puts the byte counts in the
                // contents builder.
                AppendStandardViewInfo(headerBuilder, contentsBuilder, false);
            }
        }

        protected override void AppendHeapUtilizationViewInfo(S.hNN headerBuilder, S.hNN contentsBuilder)
        {
            if (SelectedEntry is ComparedTypeCallStack)
            {
                base.AppendHeapUtilizationViewInfo(headerBuilder, contentsBuilder);
            }
            else
            {
                // Same fallback as the dispose view: resource stacks reuse the standard resource
                // layout.
                AppendStandardViewInfo(headerBuilder, contentsBuilder, false);
            }
        }

        protected override void AppendLeakAssertionViewInfo(S.hNN headerBuilder, S.hNN contentsBuilder)
        {
            if (SelectedEntry is ComparedTypeCallStack)
            {
                base.AppendLeakAssertionViewInfo(headerBuilder, contentsBuilder);
            }
            else
            {
                // Same fallback as the dispose view: resource stacks reuse the standard resource
                // layout.
                AppendStandardViewInfo(headerBuilder, contentsBuilder, false);
            }
        }

        public void UpdateEntries(bool includeManagedAllocations, bool includeNativeAllocations)
        {
            // Both flags are written before the reload so that it runs with the new pair. The
            // reload happens even when neither value changed.
            m_includeManagedAllocations = includeManagedAllocations;
            m_includeNativeAllocations = includeNativeAllocations;
            RetrieveAndUpdateEntries();
        }
    }
}
