using System;
using System.Collections.Generic;


using GaltaVan.Diagnostics;

using Model = GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory;

using GaltaVan.UI.Collections;

namespace App.MemoryComparison
{
    using mNSet = Model.ComparedInstanceSetCallStack;
    using mComparedType = Model.ComparedTypeCallStack;

    /// <summary>
    /// Presenter for a type call stack browser where the element being browsed is an instance set.
    /// Used to browse the call stacks of a selected set of instances.
    /// </summary>
    public class TypeInstancesBrowser : CallStackBrowserBase
    {
        /// <summary>
        /// The id array is kept as given and is used by every retrieval.
        /// </summary>
        public TypeInstancesBrowser(ProfilerPresenter2 mainPresenter, BrowserViewHost browserView, Model.TypeInstanceId[] typeInstanceIds)
            : base(mainPresenter, browserView, null)
        {
            m_instanceIds = typeInstanceIds;
        }

        protected override bool UseAsyncRetrieve
        {
            get { return false; } // As long as we are using instance ids and not sets, we can't use an async retrieve
        }

        /// <summary>
        /// Runs synchronously, so a large id array blocks the caller until the call stacks are
        /// built.
        /// </summary>
        protected override IList<mNSet> RetrieveEntries()
        {
            return ComparisonModel.GetTypeInstancesCallStacks(m_instanceIds, CallStackTruncPoint);
        }

        protected override void AppendHeapUtilizationSortEntries(List<string> entries, List<string> secondaryEntries)
        {
            AppendStandardSortEntries(entries, secondaryEntries, false);
        }

        protected override void AppendHeapUtilizationViewInfo(InfoBuilder headerBuilder, InfoBuilder contentsBuilder)
        {
            AppendStandardViewInfo(headerBuilder, contentsBuilder, false);
        }

        protected override InfoBuilder CreateInfoBuilder(mNSet callStack, TimeSpan timeBetweenSnapshots, bool showPerSec, bool showUtilPercent)
        {
            // The cast assumes every entry returned by GetTypeInstancesCallStacks is a
            // ComparedTypeCallStack; any other type throws InvalidCastException.
            return new ComparedCallStackInfoBuilder((mComparedType)callStack, timeBetweenSnapshots, showPerSec, showUtilPercent);
        }
    }
}
