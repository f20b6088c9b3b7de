using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using GaltaVan.Collections;
using GaltaVan.Metadata;
using GaltaVan.Metadata.Managed;
using GaltaVan.Profiler.Memory;

namespace GaltaVan.NetMemProfiler.ViewModels
{
    /// <summary>
    /// A node of the methods tree: an assembly, namespace, type or module grouping, an allocating
    /// function, or a called/caller function (or group of them) below a function, built from the
    /// compared allocators of the comparison. The inclusive values are the allocator's current
    /// statistics, the exclusive ones its recursive statistics (allocations not made by a child).
    /// A call function item with a single child shows that child merged into its own row
    /// (MergedSingleChild); children whose values are insignificant below MergeTreshold are
    /// gathered into one merged-frames child.
    /// </summary>
    public sealed class MethodsViewItem : INotifyPropertyChanged
    {
        private readonly MethodsViewItemSettings settings;
        private readonly ComparedAllocator comparedAllocator;
        private readonly string text;
        private CompactComparedInfo inclusive;
        private CompactComparedInfo exclusive;
        private IList<ComparedAllocator> childAllocators;
        private List<MethodsViewItem> children;
        private ReadOnlyCollection<MethodsViewItem> childrenWrapper;
        private List<IList<object>> mergedAllocatorStacks;
        private bool hasChildren;
        private bool isMergedFrames;
        private string shortName;
        private string fullName;

        internal MethodsViewItem(MethodsViewItemType type, string text, MethodsViewItemSettings settings, ComparedAllocator allocator)
        {
            this.Type = type;
            this.text = text;
            this.settings = settings;
            this.comparedAllocator = allocator;
            this.inclusive = allocator?.CurrentStatistics ?? CompactComparedInfo.Empty;
            this.exclusive = allocator?.RecursiveStatistics ?? CompactComparedInfo.Empty;
            this.NeedChildUpdate = true;
            // Hierarchy and function items always have members or callers/callees; a call function
            // item has children only where its allocator has sub-allocators.
            this.hasChildren = !this.IsCallFunction || allocator == null || allocator.SubAllocators.Count > 0;
        }

        internal MethodsViewItem(MethodsViewItemType type, MethodsViewItemSettings settings, ComparedAllocator allocator)
            : this(type, null, settings, allocator)
        {
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public MethodsViewItemType Type { get; private set; }

        private MethodsViewItemType BaseType => this.Type & ~MethodsViewItemType.Pending;

        private bool IsCallFunction => this.BaseType == MethodsViewItemType.CalledFunction || this.BaseType == MethodsViewItemType.CallerFunction;

        public bool IsFunctionItem
        {
            get
            {
                switch (this.BaseType)
                {
                    case MethodsViewItemType.Function:
                    case MethodsViewItemType.CalledFunction:
                    case MethodsViewItemType.CalledFunctions:
                    case MethodsViewItemType.CallerFunction:
                    case MethodsViewItemType.CallerFunctions:
                        return true;
                    default:
                        return false;
                }
            }
        }

        /// <summary>
        /// The frames of the item, outermost first; a merged-frames item has the merged function only.
        /// </summary>
        public IList<object> AllocatorsStack
        {
            get
            {
                if (this.isMergedFrames)
                    return new object[] { SpecialFunction.MergedFunction };
                return this.comparedAllocator?.AllocatorsStack;
            }
        }

        /// <summary>
        /// The function, type, assembly, namespace or module the item stands for (unwrapped from a
        /// skipped-frames key).
        /// </summary>
        public object Allocator
        {
            get
            {
                var stack = this.AllocatorsStack;
                if (stack == null || stack.Count == 0)
                    return null;
                return SkipAllocator.GetAllocator(stack[0], out bool _);
            }
        }

        public bool IsIndirect => this.comparedAllocator != null && this.comparedAllocator.HasIndirect;

        /// <summary>
        /// True when a call stack was cut off in this row (the item or one merged into it).
        /// </summary>
        public bool HasMissingFrames
        {
            get
            {
                for (var item = this; item != null; item = item.MergedSingleChild)
                {
                    if (item.comparedAllocator != null && item.comparedAllocator.Truncated)
                        return true;
                }
                return false;
            }
        }

        public MethodsViewItem Parent { get; private set; }

        /// <summary>
        /// The children shown below the row: those of the innermost merged single child.
        /// </summary>
        public ReadOnlyCollection<MethodsViewItem> Children
        {
            get
            {
                var owner = this.InnermostItem;
                if (owner.childrenWrapper == null)
                    owner.childrenWrapper = new ReadOnlyCollection<MethodsViewItem>((IList<MethodsViewItem>)owner.children ?? new MethodsViewItem[0]);
                return owner.childrenWrapper;
            }
        }

        public bool HasChildren
        {
            get { return this.MergedSingleChild != null ? this.InnermostItem.hasChildren : this.hasChildren; }
            set
            {
                if (this.hasChildren != value)
                {
                    this.hasChildren = value;
                    this.RaisePropertyChanged(nameof(HasChildren));
                }
            }
        }

        /// <summary>
        /// True while the children (of the innermost merged single child) are still to be built.
        /// </summary>
        public bool NeedChildUpdate
        {
            get { return this.needChildUpdate || (this.MergedSingleChild != null && this.MergedSingleChild.NeedChildUpdate); }
            set { this.needChildUpdate = value; }
        }
        private bool needChildUpdate;

        /// <summary>
        /// The only child of a call function item, shown merged into this row.
        /// </summary>
        public MethodsViewItem MergedSingleChild { get; private set; }

        /// <summary>
        /// True when this call function item has a single child allocator, so that its row merges it.
        /// </summary>
        public bool MergedWithSingleChild => this.IsCallFunction && this.ChildAllocators.Count == 1;

        public MethodsViewItem InnermostItem
        {
            get
            {
                var item = this;
                while (item.MergedSingleChild != null)
                    item = item.MergedSingleChild;
                return item;
            }
        }

        /// <summary>
        /// The frames of the children gathered into this item's merged-frames child.
        /// </summary>
        public IList<IList<object>> MergedAllocatorStacks => (IList<IList<object>>)this.mergedAllocatorStacks ?? new IList<object>[0];

        public string ShortName
        {
            get { return this.shortName ?? (this.shortName = this.text ?? this.GetName(false)); }
            set { this.shortName = value; this.RaisePropertyChanged(nameof(ShortName)); this.RaisePropertyChanged(nameof(MergedShortName)); }
        }

        public string FullName
        {
            get { return this.fullName ?? (this.fullName = this.text ?? this.GetName(true)); }
            set { this.fullName = value; this.RaisePropertyChanged(nameof(FullName)); }
        }

        /// <summary>
        /// The name of the row: this item's name followed by those of its merged single children.
        /// </summary>
        public string MergedShortName => this.MergedSingleChild != null ? this.ShortName + " > " + this.MergedSingleChild.MergedShortName : this.ShortName;

        private IList<ComparedAllocator> ChildAllocators
        {
            get
            {
                if (this.childAllocators != null)
                    return this.childAllocators;
                if (this.comparedAllocator != null && this.IsCallFunction)
                    return this.comparedAllocator.SubAllocators.Values.ToList();
                return new ComparedAllocator[0];
            }
        }

        internal void ClearPending()
        {
            this.Type &= ~MethodsViewItemType.Pending;
        }

        internal void AddChild(MethodsViewItem item)
        {
            item.Parent = this;
            if (this.children == null)
                this.children = new List<MethodsViewItem>();
            this.children.Add(item);
            this.childrenWrapper = null;
            this.hasChildren = true;
        }

        internal void RemoveChild(MethodsViewItem item)
        {
            if (this.children != null && this.children.Remove(item))
            {
                item.Parent = null;
                this.childrenWrapper = null;
                this.hasChildren = this.children.Count > 0;
                this.RaisePropertyChanged(nameof(Children));
            }
        }

        internal void SetChildren(params MethodsViewItem[] items)
        {
            this.children = null;
            this.childrenWrapper = null;
            this.MergedSingleChild = null;
            this.hasChildren = false;
            foreach (var item in items)
                this.AddChild(item);
            this.RaisePropertyChanged(nameof(Children));
        }

        /// <summary>
        /// Drops the built children, so that they are built again on the next expand.
        /// </summary>
        internal void ResetChildren()
        {
            this.SetChildren();
            this.childAllocators = null;
            this.hasChildren = true;
            this.NeedChildUpdate = true;
        }

        /// <summary>
        /// Sets the allocators the children are built from (callees or callers of a function); an
        /// item without an allocator of its own (a callers/callees group) sums their values.
        /// </summary>
        internal void AssignChildAllocators(ComparedAllocator[] allocators)
        {
            this.childAllocators = allocators;
            if (this.comparedAllocator == null)
            {
                this.inclusive = CompactComparedInfo.Empty;
                this.exclusive = CompactComparedInfo.Empty;
                foreach (var allocator in allocators)
                {
                    this.inclusive = this.inclusive.Add(allocator.CurrentStatistics);
                    this.exclusive = this.exclusive.Add(allocator.RecursiveStatistics);
                }
            }
        }

        /// <summary>
        /// Builds the children of a call function item or callers/callees group from its child
        /// allocators. Children below the merge threshold go into one merged-frames child; a call
        /// function item with one child merges it into its row, and with
        /// <paramref name="updateMergedSingleChildren"/> the merged child's children are built too.
        /// Other items get their children from the presenter.
        /// </summary>
        internal void UpdateChildItems(bool updateMergedSingleChildren)
        {
            this.ResetCache();
            MethodsViewItemType childType;
            switch (this.BaseType)
            {
                case MethodsViewItemType.CalledFunction:
                case MethodsViewItemType.CalledFunctions:
                    childType = MethodsViewItemType.CalledFunction;
                    break;
                case MethodsViewItemType.CallerFunction:
                case MethodsViewItemType.CallerFunctions:
                    childType = MethodsViewItemType.CallerFunction;
                    break;
                default:
                    return;
            }

            var items = new List<MethodsViewItem>();
            var merged = new List<ComparedAllocator>();
            double treshold = this.settings?.MergeTreshold ?? 0;
            foreach (var allocator in this.ChildAllocators)
            {
                if (this.inclusive.IsInsignificant(allocator.CurrentStatistics, treshold))
                    merged.Add(allocator);
                else
                    items.Add(new MethodsViewItem(childType, this.settings, allocator));
            }

            this.mergedAllocatorStacks = null;
            if (merged.Count == 1)
            {
                items.Add(new MethodsViewItem(childType, this.settings, merged[0]));
            }
            else if (merged.Count > 1)
            {
                var mergedItem = new MethodsViewItem(childType, this.settings, null) { isMergedFrames = true, hasChildren = false, NeedChildUpdate = false };
                this.mergedAllocatorStacks = new List<IList<object>>();
                foreach (var allocator in merged)
                {
                    this.mergedAllocatorStacks.Add(allocator.AllocatorsStack);
                    mergedItem.inclusive = mergedItem.inclusive.Add(allocator.CurrentStatistics);
                    mergedItem.exclusive = mergedItem.exclusive.Add(allocator.RecursiveStatistics);
                }
                items.Add(mergedItem);
            }

            this.SetChildren(items.ToArray());
            this.NeedChildUpdate = false;
            if (this.IsCallFunction && items.Count == 1 && !items[0].isMergedFrames)
            {
                this.MergedSingleChild = items[0];
                if (updateMergedSingleChildren)
                    this.MergedSingleChild.UpdateChildItems(true);
            }
            this.RaisePropertyChanged(nameof(MergedShortName));
        }

        /// <summary>
        /// Whether the item is the node that <paramref name="nodeKey"/> identifies, its parents
        /// included.
        /// </summary>
        public bool MatchesKey(MethodNodeKey nodeKey)
        {
            if (nodeKey == null || nodeKey.Type != this.Type || !ArrayUtilities.ListEquals(nodeKey.AllocatorsStack, this.AllocatorsStack))
                return false;
            if (nodeKey.ParentKey == null)
                return this.Parent == null;
            return this.Parent != null && this.Parent.MatchesKey(nodeKey.ParentKey);
        }

        /// <summary>
        /// The value of the column bound to <paramref name="fieldName"/>, or null.
        /// </summary>
        public IComparable GetComparableValue(string fieldName)
        {
            var property = typeof(MethodsViewItem).GetProperty(fieldName);
            return property?.GetValue(this, null) as IComparable;
        }

        /// <summary>
        /// Forgets the names and values worked out under the previous settings.
        /// </summary>
        internal void ResetCache()
        {
            if (this.text == null)
            {
                this.shortName = null;
                this.fullName = null;
            }
            this.RaisePropertyChanged(null);
        }

        #region Values

        public MethodsCount<int> LiveInstancesCount => this.Count(i => i.LiveInstancesCount);
        public MethodsCount<int> NewLiveInstancesCount => this.Count(i => i.NewLiveInstancesCount);
        public MethodsCount<long> LiveBytesCount => this.Count(i => i.LiveBytesCount);
        public MethodsCount<long> NewLiveBytesCount => this.Count(i => i.NewLiveBytesCount);
        public MethodsCount<double> AllocatedInstancesCount => this.PerSec(i => i.AllocatedInstancesCount);
        public MethodsCount<double> AllocatedBytesCount => this.PerSec(i => i.AllocatedBytesCount);
        public MethodsCount<int> DisposedInstancesCount => this.Count(i => i.DisposedInstancesCount);
        public MethodsCount<int> DeltaUndisposedInstancesCount => this.Count(i => i.DeltaUndisposedInstancesCount);
        public MethodsCount<int> MemoryLeakInstancesCount => this.Count(i => i.MemoryLeakInstancesCount);
        public MethodsCount<double> Gen0AllocsCount => this.GenAllocs(i => i.Gen0AllocsCount);
        public MethodsCount<double> Gen1AllocsCount => this.GenAllocs(i => i.Gen1AllocsCount);
        public MethodsCount<double> Gen2AllocsCount => this.GenAllocs(i => i.Gen2AllocsCount);
        public MethodsCount<double> LargeAllocsCount => this.GenAllocs(i => i.LargeAllocsCount);
        public MethodsCount<int> UnreachableInstancesCount => this.Count(i => i.UnreachableInstancesCount);
        public MethodsCount<long> UnreachableBytesCount => this.Count(i => i.UnreachableBytesCount);
        public MethodsCount<int> PeakInstancesCount => this.Count(i => i.PeakInstancesCount);
        public MethodsCount<long> PeakBytesCount => this.Count(i => i.PeakBytesCount);
        public MethodsCount<int> CollectedInstancesCount => this.Count(i => i.CollectedInstancesCount);
        public MethodsCount<long> CollectedBytesCount => this.Count(i => i.CollectedBytesCount);

        /// <summary>
        /// The inclusive/exclusive flags of the settings; the inclusive value when neither is chosen.
        /// </summary>
        private MethodValueFlag ValueFlags
        {
            get
            {
                var flags = this.settings?.MethodValueFlag ?? MethodValueFlag.None;
                if ((flags & MethodValueFlag.Combined) == 0)
                    flags |= MethodValueFlag.Inclusive;
                return flags;
            }
        }

        private MethodsCount<T> Count<T>(Func<CompactComparedInfo, T> value)
            where T : struct, IFormattable, IComparable<T>, IEquatable<T>
        {
            return new MethodsCount<T>(value(this.inclusive), value(this.exclusive), this.ValueFlags);
        }

        private MethodsCount<double> PerSec(Func<CompactComparedInfo, double> value)
        {
            double divisor = this.settings != null && this.settings.ShowPerSec ? this.settings.TimeBetweenSnapshots : 1.0;
            return new MethodsCount<double>(value(this.inclusive) / divisor, value(this.exclusive) / divisor, this.ValueFlags);
        }

        /// <summary>
        /// A generation count as a share of the allocated instances (utilization), per second, or
        /// as it is.
        /// </summary>
        private MethodsCount<double> GenAllocs(Func<CompactComparedInfo, int> value)
        {
            return new MethodsCount<double>(GenAllocs(this.inclusive, value), GenAllocs(this.exclusive, value), this.ValueFlags);
        }

        private double GenAllocs(CompactComparedInfo info, Func<CompactComparedInfo, int> value)
        {
            double count = value(info);
            if (this.settings != null && this.settings.ShowUtilPercent)
                return info.AllocatedInstancesCount != 0 ? count / info.AllocatedInstancesCount : count;
            if (this.settings != null && this.settings.ShowPerSec)
                return count / this.settings.TimeBetweenSnapshots;
            return count;
        }

        #endregion

        private string GetName(bool full)
        {
            var stack = this.AllocatorsStack;
            if (stack == null || stack.Count == 0)
                return "";
            var names = new List<string>();
            foreach (var frame in stack)
                names.Add(this.GetFrameName(SkipAllocator.GetAllocator(frame, out bool _), full));
            return string.Join(" > ", names);
        }

        private string GetFrameName(object allocator, bool full)
        {
            var nameProvider = this.settings?.NameProvider ?? NameProvider.Default;
            switch (allocator)
            {
                case FunctionBase function:
                    return function.ToString(CultureInfo.CurrentCulture,
                        full ? FunctionStringOptions.Default | FunctionStringOptions.FullTypeOption : FunctionStringOptions.Default,
                        nameProvider.Language);
                case ManagedType type:
                    return full ? nameProvider.GetFullName(type) : nameProvider.GetNestedName(type);
                case ModuleBase module:
                    return full ? module.FullyQualifiedName : FunctionBase.GetDisplayName(module);
                default:
                    return allocator?.ToString() ?? "";
            }
        }

        private void RaisePropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
