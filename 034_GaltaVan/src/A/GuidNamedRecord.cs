/*
 * A Guid key with a 32-bit Size and a name string.
 */
using System;
using Microsoft.Win32;

namespace A {
    internal struct GuidNamedRecord {
        internal Guid Id;
        internal UInt32 Size;
        internal string Name;
    }
}
