/*
 * Shows one memory leak at a time from a list of leaks. SetMemoryLeaks copies the list, points the
 * navigator at the first leak and draws it through ShowMemoryLeak, which fills the view model with
 * the leak's call stack, instance rows, assertion rows and allocation call stacks. A navigator
 * move, or a change to GroupByType or to all properties, redraws the current leak the same way by
 * turning the 1-based navigator position into a 0-based index. A null position gives index -1,
 * which clears the view. Nothing is drawn while Process is null, and setting Process does not
 * redraw by itself.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using GaltaVan.Collections;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Presenters;
using GaltaVan.Profiler.Services;
using GaltaVan.NetMemProfiler;
using GaltaVan.Metadata;
using GaltaVan.Metadata.Managed;
using GaltaVan.NetMemProfiler.ViewModels;
using GaltaVan.Profiler.Memory;

namespace GaltaVan.NetMemProfiler.Presenters
{
    public class LeakAssertionsPresenter
    {
        /// <summary>
        /// Owns the allocation call-stack list in the view and receives a new array each time a
        /// leak is shown.
        /// </summary>
        private MemAssertionCallStacksBrowser allocationCallStacksBrowser;

        private CallStackPresenter callStackPresenter;

        public LeakAssertionsPresenter(ProfilerMainPresenter mainPresenter, LeakAssertionsViewModel viewModel)
        {
            this.ViewModel = viewModel;
            this.allocationCallStacksBrowser = new MemAssertionCallStacksBrowser(mainPresenter, viewModel.AllocationCallStacks);
            this.callStackPresenter = new CallStackPresenter(null, viewModel.CallStackFrames);
            this.callStackPresenter.SkipFrames = 2;
            this.callStackPresenter.Process = this.Process;

            viewModel.Navigator.PositionChanged += this.Navigator_PositionChanged;
            viewModel.PropertyChanged += this.ViewModel_PropertyChanged;
        }

        /// <summary>
        /// The value is held by the call stack presenter, not by this class, so both always see the
        /// same process.
        /// </summary>
        public ProfiledProcess Process
        {
            get { return this.callStackPresenter.Process; }
            set { this.callStackPresenter.Process = value; }
        }

        public LeakAssertionsViewModel ViewModel { get; }

        /// <summary>
        /// The caller's list is copied, so later changes to it don't reach the view. With 3 leaks,
        /// Count is 3, Position is 1, the navigator is visible and index 0 is shown. With 1 leak,
        /// the navigator is hidden. With 0 leaks, Position is null, the index becomes -1 and the
        /// view is cleared.
        /// </summary>
        internal void SetMemoryLeaks(IReadOnlyList<MemoryLeak> memoryLeaks)
        {
            var viewModel = this.ViewModel;
            viewModel.MemoryLeaks = new List<MemoryLeak>(memoryLeaks).AsReadOnly();
            viewModel.Navigator.Count = viewModel.MemoryLeaks.Count;
            viewModel.Navigator.Position = viewModel.MemoryLeaks.Count <= 0 ? (int?)null : 1;
            viewModel.NavigatorVisible = viewModel.MemoryLeaks.Count > 1;
            this.ShowMemoryLeak(viewModel.Navigator.Position.GetValueOrDefault() - 1);
        }

        private void ShowMemoryLeak(int index)
        {
            if (this.Process == null)
                return;

            var viewModel = this.ViewModel;
            if (index >= 0)
            {
                // The index must be below MemoryLeaks.Count. Callers take it from the navigator,
                // whose Count was set from that list.
                MemoryLeak memLeak = viewModel.MemoryLeaks[index];

                CallStack callStack = memLeak.CallStack;
                this.callStackPresenter.CallStack = ConstructedCallStack.Create(callStack); 

                this.UpdateInstanceList(memLeak.GetInstances());

                // The existing rows are cleared first, so only the rows of the leak shown now
                // remain.
                viewModel.AssertionItems.Clear();
                viewModel.AssertionItems.AddRange(this.GenerateAssertionItems(memLeak));

                ComparedInstanceSetCallStack[] allocationCallStacks = memLeak.GetAllocationCallStacks(this.Process);
                this.allocationCallStacksBrowser.SetCallStacks(allocationCallStacks);
                // The list is hidden when the leak has no allocation call stacks.
                viewModel.AllocationCallStacks.Visible = allocationCallStacks.Length != 0;

                // When there are no allocation stacks the instance list is included even if empty,
                // so at least one of the two is shown.
                viewModel.IncludeInstanceList = viewModel.InstancesList.Count > 0 || !viewModel.AllocationCallStacks.Visible;
            }
            else
            {
                this.callStackPresenter.CallStack = null;
                viewModel.AssertionItems.Clear();
                viewModel.InstancesList.Clear();
                viewModel.AllocationCallStacks.Visible = false;
                viewModel.IncludeInstanceList = true;
            }
        }

        private void UpdateInstanceList(InstanceAndClassPair[] instances)
        {
            var viewModel = this.ViewModel;
            var profilerApp = ProfilerApplication.Current;
            var nameProvider = profilerApp.Preferences.NameProvider;

            MemLeakInstanceItem[] instanceItems;
            // Grouped mode gives one row per type, with the count of that type's instances in
            // place of an id.
            if (viewModel.GroupByType)
            {
                var typeInstanceCount = new Dictionary<ManagedType, int>();
                for (int i = 0; i < instances.Length; i++)
                {
                    // Entries with an empty instance id are not counted. A type whose instances
                    // all have empty ids gets no row at all.
                    if (instances[i].InstanceId != TypeInstanceId.Empty)
                    {
                        typeInstanceCount.TryGetValue(instances[i].Type, out int count);
                        typeInstanceCount[instances[i].Type] = count + 1;
                    }
                }

                instanceItems = new MemLeakInstanceItem[typeInstanceCount.Count];
                int j = 0;
                foreach (KeyValuePair<ManagedType, int> typeCount in typeInstanceCount)
                {
                    ManagedType type = typeCount.Key;
                    int count = typeCount.Value;
                    instanceItems[j++] = new MemLeakInstanceItem(
                        nameProvider.GetNamespace(type),
                        nameProvider.GetNestedName(type),
                        count.ToString(ProfilerCultureInfo.CurrentCulture));
                }
            }
            else
            {
                // Ungrouped mode keeps the order of the instances array and shows each instance's
                // id as text.
                instanceItems = new MemLeakInstanceItem[instances.Length];
                for (int i = 0; i < instances.Length; i++)
                {
                    if (instances[i].InstanceId != TypeInstanceId.Empty)
                    {
                        var type = instances[i].Type;
                        string idStr = instances[i].InstanceId.ToString("", ProfilerCultureInfo.CurrentCulture);
                        instanceItems[i] = new MemLeakInstanceItem(
                            nameProvider.GetNamespace(type),
                            nameProvider.GetNestedName(type),
                            idStr);
                    }
                }
            }

            // The old rows are replaced rather than merged, so switching GroupByType rebuilds the
            // list from scratch.
            viewModel.InstancesList.Clear();
            viewModel.InstancesList.AddRange(instanceItems);
        }

        /// <summary>
        /// The first row always holds the assertion text. Each non-blank line of TypesText then
        /// becomes one row: a tab-led line becomes a continuation row with an empty key, a line
        /// with a colon is split at the first colon, and a line without a colon becomes a key with
        /// an empty value.
        /// </summary>
        private IList<AssertionItem> GenerateAssertionItems(MemoryLeak memLeak)
        {
            var items = new List<AssertionItem>();
            items.Add(new AssertionItem("Assertion:", memLeak.AssertionText));
            // Splitting on both CR and LF and dropping empty entries means CRLF line endings yield
            // no blank rows.
            string[] lines = memLeak.TypesText.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string line in lines)
            {
                AssertionItem item = null;
                if (line.StartsWith("\t"))
                {
                    item = new AssertionItem("", line.Substring(1));
                }
                else
                {
                    int colonIndex = line.IndexOf(':');
                    if (colonIndex >= 0)
                    {
                        // The key keeps its colon. Only the exact spellings "Include:" and
                        // "Exclude:" are lowercased, and any other key stays as written.
                        string key = line.Substring(0, colonIndex + 1);
                        switch (key)
                        {
                            case "Include:":
                                key = "include:";
                                break;
                            case "Exclude:":
                                key = "exclude:";
                                break;

                        }
                        // Whitespace after the colon is skipped, so "Include:   Foo" gives the key
                        // "include:" and the value "Foo".
                        int i = colonIndex+1;
                        while (i < line.Length && Char.IsWhiteSpace(line[i]))
                        {
                            i++;
                        }

                        item = new AssertionItem(key, line.Substring(i));
                    }
                    else
                    {
                        item = new AssertionItem(line, "");
                    }
                }
                if (item != null)
                {
                    items.Add(item);
                }
            }
            return items;
        }

        /// <summary>
        /// By the usual PropertyChanged convention, an empty or null name means every property may
        /// have changed, so the leak is redrawn in that case too.
        /// </summary>
        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(LeakAssertionsViewModel.GroupByType):
                case "":
                case null:
                    this.ShowMemoryLeak(this.ViewModel.Navigator.Position.GetValueOrDefault() - 1);
                    break;
            }
        }

        private void Navigator_PositionChanged(object sender, EventArgs e)
        {
            this.ShowMemoryLeak(this.ViewModel.Navigator.Position.GetValueOrDefault() - 1);
        }
    }

    /// <summary>
    /// Feeds the shared compared-call-stack browser from an array handed in by the presenter
    /// instead of fetching entries itself.
    /// </summary>
    class MemAssertionCallStacksBrowser : ComparedCallStackBrowser
    {
        private ComparedInstanceSetCallStack[] memLeakStacks;

        public MemAssertionCallStacksBrowser(ProfilerMainPresenter mainPresenter, CallStacksBrowserViewModel browserView)
            : base(mainPresenter, browserView)
        {
            // Stacks are sorted by allocated instance count until the user picks another field.
            this.CurrentSortField = nameof(ComparedInstanceSetCallStack.AllocatedInstancesCount);
        }

        /// <summary>
        /// Retrieval is synchronous because the entries are already in memory.
        /// </summary>
        protected override bool UseAsyncRetrieve => false;

        protected override IList<ComparedInstanceSetCallStack> RetrieveEntries()
        {
            // Before the first SetCallStacks call, the browser shows an empty list.
            return this.memLeakStacks ?? ArrayUtilities<ComparedInstanceSetCallStack>.Empty;
        }

        protected override InfoBuilder CreateInfoBuilder(
            ComparedInstanceSetCallStack callStack,
            TimeSpan timeBetweenSnapshots,
            bool showPerSec,
            bool showUtilPercent,
            GaltaVan.Presenters.FormattedTextBuilder contentsBuilder)
        {
            // The showPerSec and showUtilPercent arguments are ignored; false is always passed for
            // both.
            return new InstanceSetCallStackInfoBuilder(
                callStack,
                timeBetweenSnapshots,
                false,
                false,
                contentsBuilder);
        }

        /// <summary>
        /// Only the allocated instance and byte count columns are added to the header, and the
        /// contents builder is left untouched.
        /// </summary>
        protected override void AppendViewInfo(InfoBuilder headerBuilder, InfoBuilder contentsBuilder)
        {
            headerBuilder.Append(nameof(ComparedInstanceSetCallStack.AllocatedInstancesCount));
            headerBuilder.Append(nameof(ComparedInstanceSetCallStack.AllocatedBytesCount));
        }

        /// <summary>
        /// Replaces the stacks and refreshes the entries at once. The presenter calls this each
        /// time it shows a leak.
        /// </summary>
        internal void SetCallStacks(ComparedInstanceSetCallStack[] memLeakStacks)
        {
            this.memLeakStacks = memLeakStacks;
            this.RetrieveAndUpdateEntries();
        }
    }
}
