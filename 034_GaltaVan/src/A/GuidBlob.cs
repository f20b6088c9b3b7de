/*
 * A Guid key with a 32-bit Size and a byte array payload.
 */
using System;

namespace A {
    internal struct GuidBlob {
        internal Guid Id;
        internal UInt32 Size;
        internal byte[] Data;
    }
}
