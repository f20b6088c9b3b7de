/*
 * Offset and length within a ushort section, plus ushort flags.
 */
namespace A
{
    #region Using Directives

    using System;

    #endregion

    internal struct SectionRange
    {
        internal uint Offset;
        internal uint Length;
        internal ushort Section;
        internal ushort Flags;
    }
}
