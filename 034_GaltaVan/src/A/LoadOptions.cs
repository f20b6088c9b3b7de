/*
 * Bits selecting what gets loaded; None is zero, and values combine, so 3 means Symbols plus
 * Lines.
 */
namespace A
{
    #region Using Directives

    using System;

    #endregion

    [Flags]
    internal enum LoadOptions : uint
    {
        None = 0x0000,
        Symbols = 0x0001,
        Lines = 0x0002,
        Types = 0x0004,
        Sources = 0x0008
    }
}
