/*
 * Ushort bits: Const is 1, Volatile is 2, and both together give 3.
 */
namespace A
{
    #region Using Directives

    using System;

    #endregion

    [Flags]
    internal enum ModifierFlags : ushort
    {
        Const = 1,
        Volatile = 2
    }
}
