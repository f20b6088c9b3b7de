/*
 * Lists creation call stacks for a fixed set of type instances that are passed in at construction.
 * Entries are fetched synchronously from the profiler, up to MaxEntries, and no progress view is
 * passed to the base. Sort and view info use the standard layout with the flag set to false. Every
 * entry is shown through a managed-instance info builder.
 */
using System;
using System.Collections.Generic;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler;
using System.Collections;
using GaltaVan.NetMemProfiler.Core;
using GaltaVan.Threading;

namespace GaltaVan.NetMemProfiler.Presenters
{
    public class ManagedInstanceBrowser : InstanceCallStackBrowser
    {
        private TypeInstanceId[] typeInstances;

        public ManagedInstanceBrowser(MainPresenter mainPresenter, IInstanceCallStackBrowser browserView,
            TypeInstanceId[] typeInstances)
            : base(mainPresenter, browserView, null)
        {
            this.typeInstances = typeInstances;
        }

        /// <summary>
        /// Returning false makes this browser use the synchronous RetrieveEntries below.
        /// </summary>
        protected override bool UseAsyncRetrieve
        {
            get { return false; }
        }

        protected override IList<ComparedInstanceSetCallStack> RetrieveEntries()
        {
            // The same instance array is queried on every retrieval, and MaxEntries caps how many
            // call stacks come back.
            return Profiler.GetTypeInstancesCallStacks(typeInstances, MaxEntries);
        }

        protected override void AppendHeapUtilizationSortEntries(List<string> entries, List<string> secondaryEntries)
        {
            AppendStandardSortEntries(entries, secondaryEntries, false);
        }

        protected override void AppendHeapUtilizationViewInfo(InfoBuilder headerBuilder, InfoBuilder contentsBuilder)
        {
            AppendStandardViewInfo(headerBuilder, contentsBuilder, false);
        }

        protected override InfoBuilder CreateInfoBuilder(ComparedInstanceSetCallStack callStack, TimeSpan timeBetweenSnapshots, bool showPerSec, bool showUtilPercent)
        {
            // Expects each entry to be a ComparedTypeCallStack; any other entry type makes the
            // cast throw InvalidCastException.
            return new ManagedInstanceCallStackInfoBuilder((ComparedTypeCallStack)callStack, timeBetweenSnapshots, showPerSec, showUtilPercent);
        }
    }
}
