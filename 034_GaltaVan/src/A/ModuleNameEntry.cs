/*
 * Module number, flags and name, with the numbers stored as ushort.
 */
namespace A
{
    #region Using Directives

    using System;

    #endregion

    internal struct ModuleNameEntry
    {
        internal ushort Module;
        internal ushort Flags;
        internal string Name;
    }
}
