/*
 * Wraps a RootFlags value for display, sorting and matching. The text is built on the first
 * ToString call and cached. Ordering follows RootReferrer's sort rank, while equality and hashing
 * use the raw flags.
 */
using GaltaVan.Profiler.Memory;
using System;

namespace V
{
	internal sealed class RootFlagsItem : IComparable<RootFlagsItem>, IComparable, IEquatable<RootFlagsItem>
	{
		private RootFlags rootFlags;

		private string text;

		public RootFlags Flags
		{
			get
			{
				return this.rootFlags;
			}
		}

		internal RootFlagsItem(RootFlags flags)
		{
			this.rootFlags = flags;
		}

		public override string ToString()
		{
			// The flags are set only in the constructor, so the cached text never goes stale.
			if (this.text == null)
			{
				this.text = RootReferrer.GetRootFlagsText(nBY.V, this.rootFlags, true);
			}
			return this.text;
		}

		int IComparable.CompareTo(object obj)
		{
			// Any object that is not a RootFlagsItem becomes null here, so CompareTo throws
			// ArgumentException.
			return this.CompareTo(obj as RootFlagsItem);
		}

		public int CompareTo(RootFlagsItem other)
		{
			if (other != null)
			{
				// Ranks come from GetRootSortOrder, not from the numeric flag values.
				return RootReferrer.GetRootSortOrder(this.rootFlags).CompareTo(RootReferrer.GetRootSortOrder(other.rootFlags));
			}
			throw new ArgumentException();
		}

		public bool Equals(RootFlagsItem other)
		{
			return other != null && other.rootFlags == this.rootFlags;
		}

		public override bool Equals(object obj)
		{
			return this.Equals(obj as RootFlagsItem);
		}

		public override int GetHashCode()
		{
			return this.rootFlags.GetHashCode();
		}
	}
}
