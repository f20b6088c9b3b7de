/*
 * Compiler details: machine, front-end and back-end major, minor and build numbers as ushort, plus
 * a version string and the argument strings.
 */
namespace A
{
    #region Using Directives

    using System;

    #endregion

    internal struct CompileSymbol
    {
        internal uint Flags;
        internal ushort Machine;
        internal ushort FrontEndMajor;
        internal ushort FrontEndMinor;
        internal ushort FrontEndBuild;
        internal ushort Major;
        internal ushort Minor;
        internal ushort Build;
        internal string Version;
        internal string[] Arguments;
    }
}
