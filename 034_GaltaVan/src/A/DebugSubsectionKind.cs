/*
 * Subsection ids counting up from Symbols at 241, so FrameData is 245; Ignore uses the top bit.
 */
namespace A
{
    #region Using Directives


    #endregion

    internal enum DebugSubsectionKind : uint
    {
        Ignore = 0x80000000, Symbols = 241, Lines, StringTable, FileChecksums, FrameData
    }
}
