/*
 * Masks over a ushort attribute word: Access covers bits 1–2, Scope bits 3–4, Kind bits 5–7 and
 * Mode bits 8–10.
 */
namespace A
{
    #region Using Directives

    using System;

    #endregion

    [Flags]
    internal enum AttributeMasks : ushort
    {
        Packed = 1,
        Access = 6,
        Scope = 24,
        Kind = 224,
        Mode = 0x700,
        Sealed = 2048
    }
}
