/*
 * A flags enum where each option is one distinct bit, so options combine with | and are tested
 * with &. NONE is 0 and sets no bit.
 */
using System;

namespace A
{
    [Flags]
    internal enum SymbolOptions
    {
        NONE = 0,
        SYM_DEFERRED_LOADS = 0x00000001,
        SYM_DISABLE_CHECKSUM = 0x00000002,
        SYM_NO_PROMPTS = 0x00000004,
        SYM_SAVE_SYMPATH_TO_REG = 0x00000008,
        SYM_LOAD_LINES = 0x00000010,
        SYM_LOAD_CALLSTACK = 0x00000020,
        SYM_KEEP_DIAG_MGR = 0x00000040
    }
}
