/*
 * Represents one node of a methods-view tree, holding a kind, a short and a long text, an attached
 * object, a parent link and a list of children. Items are built through internal constructors that
 * fill either missing text from the other, then linked through AddChild, AddChildren or
 * ReplaceChildren, which keep the parent link, child list, cached read-only wrapper and child flag
 * in step. LoadAllocations sets the truncation and skipped-frame flags from a ComparedAllocator
 * and feeds its three allocation sets into this item's summaries. Equality and hashing depend on
 * the kind: most kinds compare by the attached object, method kinds also by parent, and type kinds
 * by short text.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections;
using System.Diagnostics.Contracts;
using GaltaVan.Collections;
using GaltaVan.Profiler.Memory;

namespace MemoryProfilerPresenters
{
    /// <summary>
    /// An item within a methods view.
    /// </summary>
    public sealed class MethodsViewItem : IEquatable<MethodsViewItem>
    {
        #region Constructors
        internal MethodsViewItem(AllocatorNodeKind type, string displayText, string longDisplayText,
            object item)
        {
            this.type = type;
            // Each text falls back to the other when it is null or empty, so that both properties
            // return something whenever either was given. For example, ("Foo", null) gives "Foo"
            // for both, and (null, "") gives "" for both.
            if (String.IsNullOrEmpty(displayText) && String.IsNullOrEmpty(longDisplayText))
                this.displayText = this.longDisplayText = "";
            else
            {
                this.displayText = !String.IsNullOrEmpty(displayText) ? displayText : longDisplayText;
                this.longDisplayText = !String.IsNullOrEmpty(longDisplayText) ? longDisplayText : displayText;
            }
            this.item = item;
        }

        /// <summary>
        /// Passes null for the long text, so DisplayName ends up equal to the given display text.
        /// </summary>
        internal MethodsViewItem(AllocatorNodeKind type, string displayText)
            : this(type, displayText, null, null)
        {
        }

        internal MethodsViewItem(AllocatorNodeKind type, string displayText, object item)
            : this(type, displayText, null, item)
        {
        }
        #endregion

        #region Public properties
        /// <summary>
        /// Gets the type of this item.
        /// </summary>
        public AllocatorNodeKind Type
        {
            get { return this.type; }
        }

        /// <summary>
        /// Gets whether a truncated allocator data is available.
        /// </summary>
        public bool IsTruncated
        {
            get { return this.hasTruncated; }
        }

        /// <summary>
        /// Gets the item object..
        /// </summary>
        public object Value
        {
            get { return this.item; }
        }

        /// <summary>
        /// Gets or sets the full text.
        /// </summary>
        public string DisplayName
        {
            get { return this.longDisplayText; }
            internal set { this.longDisplayText = value; }
        }

        /// <summary>
        /// Gets or sets the display text.
        /// </summary>
        public string Name
        {
            get { return this.displayText; }
            internal set { this.displayText = value; }
        }

        /// <summary>
        /// Gets the parent of this item (if any).
        /// </summary>
        public MethodsViewItem Parent
        {
            get { return this.parent; }
        }

        /// <summary>
        /// Gets the children of this item.
        /// </summary>
        public ReadOnlyCollection<MethodsViewItem> Children
        {
            get
            {
                // The wrapper is built lazily and cached; AddChild, RemoveChild and
                // ReplaceChildren clear it so that the next read wraps the current list.
                if (this.childrenWrapper == null)
                {
                    // With no list yet, a shared empty array is wrapped, so callers get an empty
                    // collection rather than null.
                    if (this.children != null)
                        this.childrenWrapper = new ReadOnlyCollection<MethodsViewItem>(this.children);
                    else
                        this.childrenWrapper
                            = new ReadOnlyCollection<MethodsViewItem>(ArrayUtilities<MethodsViewItem>.Empty);
                }

                return this.childrenWrapper;
            }
        }

        /// <summary>
        /// Gets or sets whether this item has any children.
        /// </summary>
        public bool HasChildren
        {
            get { return this.hasChildren; }
            internal set
            {
                // Setting the flag to false also drops the child list, while the cached wrapper is
                // kept until a later child change clears it. Setting true does not create any
                // children. The field starts as true, so a new item reports children before any
                // are added.
                if (this.hasChildren != value)
                {
                    this.hasChildren = value;
                    if (!this.hasChildren)
                        this.children = null;
                }
            }
        }

        internal bool IsIncluded
        {
            get { return this.visibleChildren; }
            set
            {
                if (this.visibleChildren != value)
                {
                    this.visibleChildren = value;
                }
            }
        }

        /// <summary>
        /// Gets whether any call stack in this item had been 
        /// truncated due to the maximum call stack depht having been
        /// exceeded.
        /// </summary>
        public bool HasSkippedFrames
        {
            get { return this.hasSkippedFrames; }
        }

        /// <summary>
        /// Gets whether this item can be selected.
        /// </summary>
        public bool IsSelectable
        {
            get
            {
                // Allocator and SummaryRoot items, and any kind with the Truncated bit set, cannot
                // be selected; every other kind can.
                return this.type != AllocatorNodeKind.Allocator && this.type != AllocatorNodeKind.SummaryRoot
                    && (this.type & AllocatorNodeKind.Truncated) == 0;
            }
        }

        /// <summary>
        /// Gets a summary of the allocations directly allocations whithin this item.
        /// </summary>
        public AllocationSummary DirectAllocations
        {
            get { return this.directAllocationSummary; }
        }

        /// <summary>
        /// Gets a summary of the allocations of children of this item.
        /// </summary>
        public AllocationSummary IndirectAllocations
        {
            get { return this.indirectAllocationSummary; }
        }

        /// <summary>
        /// Gets the combined allocation summary for this node and any children.
        /// </summary>
        public AllocationSummary DirectAndChildAllocations
        {
            get { return this.combinedAllocationSummary; }
        }
        #endregion

        #region Internal methods

        internal void AddChild(MethodsViewItem item)
        {
            // The child's parent is overwritten without detaching it from a previous parent's
            // list.
            item.parent = this;
            // Clears the cached wrapper so that Children rebuilds it around the list that now
            // holds the new item.
            this.childrenWrapper = null;

            if (this.children == null)
                this.children = new List<MethodsViewItem>();
            this.children.Add(item);
            this.hasChildren = true;
        }

        internal void RemoveChild(MethodsViewItem item)
        {
            // Expects the child list to exist. After removal the child flag reflects whether any
            // children remain.
            item.parent = null;
            this.childrenWrapper = null;
            this.children.Remove(item);
            this.hasChildren = this.children.Count > 0;
        }

        internal void AddChildren(ICollection<MethodsViewItem> childItems)
        {
            foreach (MethodsViewItem child in childItems)
            {
                this.AddChild(child);
            }
        }

        internal void ReplaceChildren(ICollection<MethodsViewItem> childItems)
        {
            // Drops the old list outright; the old children keep their parent links to this item.
            this.children = null;
            this.childrenWrapper = null;
            this.hasChildren = false;
            AddChildren(childItems);
        }


        internal void LoadAllocations(ComparedAllocator allocator)
        {
            // The two flags only ever go from false to true here, so loading several allocators
            // keeps a flag set once any of them set it.
            if (allocator.Truncated)
                this.hasTruncated = true;

            if (allocator.HasSkippedFrames)
                this.hasSkippedFrames = true;

            // Each summary is updated from the matching allocator set, so repeated calls go
            // through AllocationSummary.Update for every allocator loaded.
            this.directAllocationSummary.Update(allocator.DirectAllocations);
            this.indirectAllocationSummary.Update(allocator.IndirectAllocations);
            this.combinedAllocationSummary.Update(allocator.DirectAndChildAllocations);
        }
        #endregion

        #region IEquatable Members
        /// <summary>
        /// Equals
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool Equals(MethodsViewItem other)
        {
            // The raw kinds must match, Truncated bit included, before the switch masks that bit
            // out to pick the comparison rule. Kinds not listed in the switch always compare
            // unequal.
            if (other != null && this.type == other.type)
            {
                switch (this.type & (~ AllocatorNodeKind.Truncated))
                {
                    case AllocatorNodeKind.CallRoot:
                    case AllocatorNodeKind.CallTypeAllocator:
                    case AllocatorNodeKind.ListSiblingsRoot:
                    case AllocatorNodeKind.ScaledCallRoot:
                    case AllocatorNodeKind.SummaryRoot:
                    case AllocatorNodeKind.Allocator:
                        // The attached objects are compared by reference, since they are typed as
                        // object.
                        return this.item == other.item;
                    case AllocatorNodeKind.CallMethod:
                    case AllocatorNodeKind.CallTypeMethod:
                        // Method items need the same object and an equal parent, which compares
                        // the parents recursively up the tree through this same Equals.
                        return this.item == other.item && Object.Equals(this.parent, other.parent);
                    case AllocatorNodeKind.CallType:
                    case AllocatorNodeKind.CallTypeType:
                        // Type items match on short text alone, whatever object they hold.
                        return this.displayText == other.displayText;
                }
            }
            return false;
        }

        /// <summary>
        /// Equals
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            return Equals(obj as MethodsViewItem);
        }

        /// <summary>
        /// Gets the hash code.
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // Each kind that Equals compares by object hashes its raw kind plus the object's hash,
            // leaving out the parent for method kinds. Items equal by object and parent therefore
            // still hash alike. Type kinds hash the short text, in line with Equals.
            switch (Type & (~AllocatorNodeKind.Truncated))
            {
                case AllocatorNodeKind.CallRoot:
                case AllocatorNodeKind.CallTypeAllocator:
                case AllocatorNodeKind.ListSiblingsRoot:
                case AllocatorNodeKind.ScaledCallRoot:
                case AllocatorNodeKind.CallMethod:
                case AllocatorNodeKind.SummaryRoot:
                case AllocatorNodeKind.CallTypeMethod:
                case AllocatorNodeKind.Allocator:
                    return this.type.GetHashCode() + (this.item != null ? this.item.GetHashCode() : 0);
                case AllocatorNodeKind.CallType:
                case AllocatorNodeKind.CallTypeType:
                    return this.type.GetHashCode() + (this.displayText != null ? this.displayText.GetHashCode() : 0);
            }
            // Any kind outside the listed cases throws instead of producing a hash.
            throw new InvalidOperationException("Unexpected MethodsViewItem type");
        }
        #endregion

        #region Private fields

        private AllocatorNodeKind type;

        private string displayText;

        private string longDisplayText;

        private object item;

        private MethodsViewItem parent;

        /// <summary>
        /// Stays null until the first AddChild and is set back to null by ReplaceChildren or by
        /// clearing HasChildren.
        /// </summary>
        private List<MethodsViewItem> children;

        private ReadOnlyCollection<MethodsViewItem> childrenWrapper;

        private bool hasTruncated;

        private bool hasSkippedFrames;

        /// <summary>
        /// Starts true, so an item counts as having children until it is told otherwise or a child
        /// removal empties its list.
        /// </summary>
        private bool hasChildren = true;

        /// <summary>
        /// Holds the value exposed through the internal IsIncluded property and starts true.
        /// </summary>
        private bool visibleChildren = true;

        /// <summary>
        /// The three summaries are created with the item and never replaced; LoadAllocations only
        /// updates them in place.
        /// </summary>
        private AllocationSummary directAllocationSummary = new AllocationSummary();

        private AllocationSummary indirectAllocationSummary = new AllocationSummary();

        private AllocationSummary combinedAllocationSummary = new AllocationSummary();

        #endregion
    }
}
