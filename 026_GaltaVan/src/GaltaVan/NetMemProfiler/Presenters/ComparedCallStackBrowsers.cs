/*
 * Presenter classes for browsing call stacks. ReferersViewState only holds a referers tree view
 * state. CallStackFrameSelector browses a list of constructed call stacks that the caller supplies
 * through SetCallStacks. The selected stack is passed to an inner CallStackPresenter, which fills
 * the frames view. A new entry or a change of frame selection in the view both raise
 * FrameSelectionChanged. TypeCallStacksBrowser fetches compared call stacks asynchronously for its
 * current type filter and fetches them again whenever the filter is replaced.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GaltaVan.Collections;
using GaltaVan.Diagnostics;
using GaltaVan.Threading;
using GaltaVan.NetMemProfiler.ViewModels;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.NetMemProfiler;
using GaltaVan.Metadata;
using GaltaVan.NetMemProfiler.Properties;

namespace GaltaVan.NetMemProfiler.Presenters
{
    /// <summary>
    /// Details presenter state that only carries the referers tree state, which is set once and
    /// read back through ReferersTreeState.
    /// </summary>
    class ReferersViewState : DetailsPresenterState
    {
        GaltaVan.NetMemProfiler.ViewModels.TreeViewState m_referersTreeState;

        internal ReferersViewState( GaltaVan.NetMemProfiler.ViewModels.TreeViewState referersTreeState)
        {
            m_referersTreeState = referersTreeState;
        }

        internal GaltaVan.NetMemProfiler.ViewModels.TreeViewState ReferersTreeState
        {
            get
            {
                return m_referersTreeState;
            }
        }
    }

    class CallStackFrameSelector : ProfilerBrowser<ConstructedCallStack>
    {
        private CallStackPresenter m_callStackPresenter;
        private ProfilerBrowserViewModel m_browserView;
        private CallStackFramesViewModel m_framesView;

        private IList<ConstructedCallStack> m_callStacks;
        /// <summary>
        /// Starts true to match the AllocationsQualifier flag set in the constructor; the
        /// IncludeAllInstantiations setter keeps this field and that flag in step.
        /// </summary>
        private bool m_includeAllInstantiations = true;

        internal CallStackFrameSelector(ProfilerMainPresenter mainPresenter, ProfilerBrowserViewModel browserView, CallStackFramesViewModel framesView)
            : base(mainPresenter, browserView)
        {
            ArgumentChecker.NotNull(browserView, "browserView");

            // The inner presenter gets this browser's Comparison and the frames view; the other
            // two arguments are passed as null.
            m_callStackPresenter = new CallStackPresenter(this.Comparison, null, framesView, null);

            m_framesView = framesView;
            m_browserView = browserView;
            // Dispose removes this handler again, so the frames view keeps no reference to a
            // disposed selector.
            framesView.SelectionChanged += framesView_SelectionChanged;

            m_callStackPresenter.FunctionStringOptions = FunctionStringOptions.Details | FunctionStringOptions.AllocationsQualifier | FunctionStringOptions.ReturnType | FunctionStringOptions.Arguments;
        }

        public event EventHandler FrameSelectionChanged;

        void framesView_SelectionChanged(object sender, EventArgs e)
        {
            this.RaiseFrameSelectionChanged();
        }

        private void RaiseFrameSelectionChanged()
        {
            if (this.FrameSelectionChanged != null)
                FrameSelectionChanged(this, EventArgs.Empty);
        }

        private void UpdateNavigator()
        {
        }

        /// <summary>
        /// The event is raised even when the presenter is null, because a new entry changes which
        /// frames can be selected.
        /// </summary>
        protected override void UpdateEntry(ConstructedCallStack entry)
        {
            if (m_callStackPresenter != null)
            {
                m_callStackPresenter.CallStack = entry;
            }

            this.RaiseFrameSelectionChanged();
        }

        /// <summary>
        /// False selects the synchronous RetrieveEntries path, since the stacks are already held in
        /// m_callStacks.
        /// </summary>
        protected override bool UseAsyncRetrieve
        {
            get
            {
                return false;
            }
        }

        protected override IList<ConstructedCallStack> RetrieveEntries()
        {
            return m_callStacks;
        }

        public void SetCallStacks(IList<ConstructedCallStack> callStacks)
        {
            // The list is stored as an array, and RetrieveAndUpdateEntries then reloads the
            // entries from it.
            m_callStacks = ArrayUtilities.ToArray(callStacks);
            this.RetrieveAndUpdateEntries();
        }

        public ConsecutiveSelectionStyle FrameSelectionStyle
        {
            get
            {
                return m_framesView.SelectionStyle;
            }
            set
            {
                m_framesView.SelectionStyle = value;
            }
        }

        internal bool IncludeAllInstantiations
        {
            get
            {
                return m_includeAllInstantiations;
            }
            set
            {
                m_includeAllInstantiations = value;

                // Only the AllocationsQualifier bit changes. For example, with
                // Details|AllocationsQualifier|ReturnType|Arguments, setting false leaves
                // Details|ReturnType|Arguments.
                if (value)
                    m_callStackPresenter.FunctionStringOptions |= FunctionStringOptions.AllocationsQualifier;
                else
                    m_callStackPresenter.FunctionStringOptions &= ~FunctionStringOptions.AllocationsQualifier;
            }
        }

        public ICallStackFrame[] GetSelectedFrames()
        {
            // Null means no call stack is selected. With a stack selected but a null or empty view
            // selection, the result is an empty array instead.
            if (this.SelectedCallStack == null)
                return null;

            var selFrames = m_framesView.Selection;
            int size = selFrames != null ? selFrames.Count : 0;
            ICallStackFrame[] frames = new ICallStackFrame[size];
            for (int i = 0; i < size; i++)
            {
                // Each selected item is cast to CallStackFrameItem, so the frames view selection
                // must hold only items of that type.
                frames[i] = ((CallStackFrameItem)selFrames[i]).Frame;
            }

            return frames;
        }

        public ConstructedCallStack SelectedCallStack
        {
            get
            {
                return this.SelectedEntry;
            }
        }

        public override void Dispose()
        {
            m_framesView.SelectionChanged -= framesView_SelectionChanged;
            base.Dispose();
        }
    }

    public sealed class TypeCallStacksBrowser : ComparedCallStackBrowser
    {
        internal TypeCallStacksBrowser(ProfilerMainPresenter mainPresenter, CallStacksBrowserViewModel browserViewModel)
            : base(mainPresenter, browserViewModel)
        {

        }

        public override void Reset()
        {
            // The filter is cleared before the base reset, so HasAllocationInfo falls back to the
            // base value and later retrievals return the empty array.
            m_type = null;
            base.Reset();
        }

        protected override bool UseAsyncRetrieve
        {
            get
            {
                return true;
            }
        }

        protected override async Task<IList<ComparedInstanceSetCallStack>> RetrieveEntriesAsync(OpInfoToken opInfo)
        {
            // Without a filter no query is made. Otherwise the filter is wrapped in a
            // TypeAndResourceFilter, sent with the current StackDepth and FunctionVisibilityLevel,
            // and opInfo is passed through.
            if (m_type != null)
            {
                return await this.Comparison.GetComparedCallStacksAsync(new TypeAndResourceFilter(m_type),
                    this.StackDepth, this.FunctionVisibilityLevel, opInfo);
            }
            else
            {
                return ArrayUtilities<ComparedInstanceSetCallStack>.Empty;
            }
        }

        ITypeInstancesFilter m_type;

        public ITypeInstancesFilter Type
        {
            get { return m_type; }
            set
            {
                // Assigning the same filter again does nothing and avoids a refetch; a new filter
                // updates the sort items before the entries are fetched again.
                if (m_type != value)
                {
                    m_type = value;
                    this.UpdateSortItems();
                    this.RetrieveAndUpdateEntries();
                }
            }
        }

        public override bool HasAllocationInfo
        {
            get
            {
                if (m_type == null)
                    return base.HasAllocationInfo;

                // With a filter set, allocation info counts as present whenever its
                // AllocationsIncluded flags are anything other than None.
                return m_type.AllocationsIncluded != PartialTypeCallStackFlags.None;
            }
        }

        protected override InfoBuilder CreateInfoBuilder(ComparedInstanceSetCallStack callStack, TimeSpan timeBetweenSnapshots,
            bool showPerSec, bool showUtilPercent, GaltaVan.Presenters.FormattedTextBuilder contentsBuilder)
        {
            // Each entry is cast to ComparedTypeCallStack, the type that CallStackInfoBuilder
            // takes.
            return new CallStackInfoBuilder((ComparedTypeCallStack)callStack, timeBetweenSnapshots, showPerSec, showUtilPercent, contentsBuilder);
        }
    }
}
