/*
 * Status constants 100 to 400; ErrorResult uses unchecked to store a high-bit value as
 * -2147481646.
 */
using System;

namespace A {
    internal static class StatusValues {
        internal const Int32 Value100 = 100;
        internal const Int32 Value200 = 200;
        internal const Int32 Value300 = 300;
        internal const Int32 Value400 = 400;
        internal const Int32 ErrorResult = unchecked((Int32)0x800007D2);
    }
}
