/*
 * Masks for a packed line word: the start line uses the low 24 bits, the end delta the next 7
 * bits, and the statement flag the top bit.
 */
namespace A
{
    #region Using Directives

    using System;

    #endregion

    [Flags]
    internal enum LineNumberMasks : uint
    {
        LineStart = 0x00FFFFFF,
        DeltaLineEnd = 0x7F000000,
        IsStatement = 0x80000000
    }
}
