/*
 * A header record with a signature, a version and flags, plus a 64-bit offset, a 64-bit length and
 * an item count.
 */
namespace A
{
    using GaltaVan;
    using System;

    internal struct NativeDataHeader
    {
        internal uint Signature;
        internal uint Version;
        internal uint Flags;
        internal long Offset;
        internal long Length;
        internal uint Count;
    }
}
