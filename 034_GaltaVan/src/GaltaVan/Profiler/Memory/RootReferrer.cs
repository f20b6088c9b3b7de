using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using GaltaVan.Metadata.Managed;

namespace GaltaVan.Profiler.Memory
{
    /// <summary>
    /// The root that holds a set of root instances: its kind, its flags and, per kind, what it is
    /// (a static field, a GC handle, ...). Two referrers from different snapshots match when they
    /// stand for the same root; matching referrers hash alike.
    /// </summary>
    public abstract class RootReferrer
    {
        private readonly RootType rootType;
        private readonly RootFlags rootFlags;
        private readonly TypeInstanceId[] linkRootIds;

        protected RootReferrer(RootType rootType, RootFlags rootFlags, TypeInstanceId[] linkRootIds)
        {
            this.rootType = rootType;
            this.rootFlags = rootFlags;
            this.linkRootIds = linkRootIds;
        }

        public RootType RootType
        {
            get { return this.rootType; }
        }

        public RootFlags RootFlags
        {
            get { return this.rootFlags; }
        }

        public bool IsWeak
        {
            get { return (this.rootFlags & RootFlags.WeakRef) != 0; }
        }

        public abstract ManagedType Type { get; }

        /// <summary>
        /// The instances that this root references.
        /// </summary>
        public TypeInstanceId[] GetReferences()
        {
            return this.linkRootIds;
        }

        public abstract string Text { get; }

        internal abstract void WriteData(BinaryWriter writer);

        public virtual int GetMatchHashCode()
        {
            return ((int)this.rootType << 8) ^ (int)this.rootFlags;
        }

        public virtual bool Matches(RootReferrer other)
        {
            return other != null && other.rootType == this.rootType && other.rootFlags == this.rootFlags;
        }

        public override int GetHashCode()
        {
            return this.GetMatchHashCode();
        }

        /// <summary>
        /// The flags as words, for example "Pinned, Weak". Without flags the text is empty, or
        /// "Strong" when includeStrong is set.
        /// </summary>
        public static string GetRootFlagsText(CultureInfo culture, RootFlags flags, bool includeStrong)
        {
            var words = new List<string>();
            if ((flags & RootFlags.Pinning) != 0)
                words.Add("Pinned");
            if ((flags & RootFlags.WeakRef) != 0)
                words.Add("Weak");
            if ((flags & RootFlags.Interior) != 0)
                words.Add("Interior");
            if ((flags & RootFlags.RefCounted) != 0)
                words.Add("Ref-counted");
            if ((flags & RootFlags.Unknown) != 0)
                words.Add("Unknown");

            if (words.Count == 0)
                return includeStrong ? "Strong" : string.Empty;

            return string.Join(culture.TextInfo.ListSeparator + " ", words);
        }

        /// <summary>
        /// Orders roots from the strongest to the weakest: strong, pinned, interior, ref-counted,
        /// weak and unknown roots; a combination sorts by its weakest flag.
        /// </summary>
        public static int GetRootSortOrder(RootFlags flags)
        {
            RootFlags[] order = { RootFlags.Pinning, RootFlags.Interior, RootFlags.RefCounted, RootFlags.WeakRef, RootFlags.Unknown };
            int sortOrder = 0;
            for (int i = 0; i < order.Length; i++)
            {
                if ((flags & order[i]) != 0)
                    sortOrder |= 1 << i;
            }

            return sortOrder;
        }
    }
}
