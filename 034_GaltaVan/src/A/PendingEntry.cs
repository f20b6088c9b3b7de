/*
 * Int index and offset, a ushort kind, and byte flags.
 */
namespace A
{
    #region Using Directives

    using System;

    #endregion

    internal struct PendingEntry
    {
        internal int Index;
        internal ushort Kind;
        internal int Offset;
        internal byte Flags;
    }
}
