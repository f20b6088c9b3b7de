/*
 * Holds one fixed Int32 constant, Identifier, set to 35650.
 */
using System;

namespace A {
    internal static class FixedValues {
        internal const Int32 Identifier = 35650;
    }
}
