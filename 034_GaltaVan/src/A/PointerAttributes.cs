/*
 * Uint pointer attribute word: the low five bits hold a type, the next three a mode, and higher
 * bits are single flags.
 */
namespace A
{
    #region Using Directives

    using System;

    #endregion

    [Flags]
    internal enum PointerAttributes : uint
    {
        TypeMask = 0x0000001F,
        /// <summary>
        /// For example, 0x4A3 gives type 3, mode (0xA0 &gt;&gt; 5) = 5, with IsConst set.
        /// </summary>
        ModeMask = 0x000000E0,
        IsFlat32 = 0x00000100,
        IsVolatile = 0x00000200,
        IsConst = 0x00000400,
        IsUnaligned = 0x00000800,
        IsRestrict = 0x00001000,
    }
}
