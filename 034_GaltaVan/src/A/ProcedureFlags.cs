/*
 * Byte of independent procedure flags that names all eight bits; for example, 0x48 means
 * NeverReturns plus NoInline.
 */
namespace A
{
    #region Using Directives

    using System;

    #endregion

    [Flags]
    internal enum ProcedureFlags : byte
    {
        NoFramePointerOmission = 1,
        InterruptReturn = 2,
        FarReturn = 4,
        NeverReturns = 8,
        NotReached = 16,
        CustomCallingConvention = 32,
        NoInline = 64,
        OptimizedDebugInfo = 128
    }
}
