/*
 * Wraps one combination of root flags as a list item that can be sorted, compared for equality and
 * shown as text, with shared static instances for seven flag combinations. The display text is
 * built from the current culture when first requested and then cached. Ordering follows the rank
 * RootReferrer gives the flags, while equality and hashing use the flags alone.
 */
using System;
using GaltaVan.Profiler.Presenters;

namespace GaltaVan.Profiler.Memory.Presenters
{
    public class RootKindItem : IComparable<RootKindItem>, IComparable, IEquatable<RootKindItem>
    {
        private RootFlags flags;

		/// <summary>
		/// Filled on the first ToString call and reused afterward, so a later culture change does
		/// not alter it.
		/// </summary>
		private string text;

        public RootKindItem( RootFlags flags )
        {
            this.flags = flags;
        }

        public static RootKindItem Normal = new RootKindItem(RootFlags.None);
        public static RootKindItem RefCounted = new RootKindItem(RootFlags.RefCounted);
        public static RootKindItem Pinned = new RootKindItem(RootFlags.Pinning);
        public static RootKindItem PinnedRefCounted = new RootKindItem(RootFlags.RefCounted | RootFlags.Pinning);
        public static RootKindItem PinnedWeak = new RootKindItem(RootFlags.WeakRef | RootFlags.Pinning);
        public static RootKindItem Weak = new RootKindItem(RootFlags.WeakRef);
        public static RootKindItem WeakRefCounted = new RootKindItem(RootFlags.RefCounted | RootFlags.WeakRef);

        public RootFlags Flags
        {
            get { return this.flags; }
        }

        public override string ToString()
        {
			if (text == null)
				this.text = RootReferrer.GetRootFlagsText(ProfilerCultureInfo.CurrentCulture, this.flags, true);
			return text;
        }

        int IComparable.CompareTo(object obj)
        {
            // A non-RootKindItem argument becomes null here, so CompareTo throws ArgumentException
            // for it.
            return this.CompareTo(obj as RootKindItem);
        }

        public int CompareTo(RootKindItem other)
        {
            // Ordering uses the rank GetRootSortOrder gives each flag set rather than the raw flag
            // values, whereas Equals compares the flags directly.
            if (other != null)
                return RootReferrer.GetRootSortOrder(this.flags).CompareTo(RootReferrer.GetRootSortOrder(other.flags));
            else
                throw new ArgumentException();
        }

        public bool Equals(RootKindItem other)
        {
            return other != null && other.flags == this.flags;
        }
        public override bool Equals(object obj)
        {
            return Equals(obj as RootKindItem);
        }

        /// <summary>
        /// Consistent with Equals, since both depend only on the flags.
        /// </summary>
        public override int GetHashCode()
        {
            return flags.GetHashCode();
        }
    }
}
