/*
 * Reader state bits: Cached is 1 and Validated is 2.
 */
namespace A
{
    #region Using Directives

    using System;

    #endregion

    [Flags]
    internal enum ReaderFlags : uint
    {
        Cached = 0x1,
        Validated = 0x2,
    }
}
