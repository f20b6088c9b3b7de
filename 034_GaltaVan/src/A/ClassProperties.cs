/*
 * Single-bit ushort flags for class traits that combine with bitwise or; for example, 6 means
 * HasConstructor plus HasOverloadedOperators.
 */
namespace A
{
    #region Using Directives

    using System;

    #endregion

    [Flags]
    internal enum ClassProperties : ushort
    {
        Packed = 1,
        HasConstructor = 2,
        HasOverloadedOperators = 4,
        IsNested = 8,
        ContainsNested = 16,
        HasOverloadedAssignment = 32,
        HasCastOperator = 64
    }
}
