using System;

namespace GaltaVan.Profiler.Memory
{
    /// <summary>
    /// The allocator key that stands for <see cref="Allocator"/> reached over skipped (hidden)
    /// frames; two keys wrapping the same allocator are equal.
    /// </summary>
    public sealed class SkipAllocator : IEquatable<SkipAllocator>
    {
        private readonly object allocator;

        public SkipAllocator(object allocator)
        {
            this.allocator = allocator;
        }

        public object Allocator
        {
            get { return this.allocator; }
        }

        /// <summary>
        /// The allocator behind a call stack item: the wrapped one for a skip key (with
        /// <paramref name="skipped"/> true), else the item itself.
        /// </summary>
        public static object GetAllocator(object item, out bool skipped)
        {
            SkipAllocator skipAllocator = item as SkipAllocator;
            skipped = skipAllocator != null;
            return skipped ? skipAllocator.allocator : item;
        }

        public bool Equals(SkipAllocator other)
        {
            return other != null && object.Equals(this.allocator, other.allocator);
        }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as SkipAllocator);
        }

        public override int GetHashCode()
        {
            return this.allocator != null ? this.allocator.GetHashCode() : 0;
        }
    }
}
