/*
 * Independent ushort bits describing a local; for example, 5 marks a compiler-generated parameter.
 */
namespace A
{
    #region Using Directives

    using System;

    #endregion
    [Flags]
    internal enum LocalVariableFlags : ushort
    {
        IsParameter = 1,
        AddressTaken = 2,
        CompilerGenerated = 4,
        IsAggregate = 8,
        IsAggregated = 16,
        IsAliased = 32
    }
}
