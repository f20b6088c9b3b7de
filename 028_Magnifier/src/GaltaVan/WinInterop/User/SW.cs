#pragma warning disable 1591
namespace GaltaVan.WinInterop.User {
    /// <summary>
    /// ScrollWindowEx flags.
    /// </summary>
    internal enum SW {
        /// <summary>
        /// These are bit flags, combined with bitwise OR for the flags argument of ScrollWindowEx.
        /// </summary>
        SCROLLCHILDREN = 0x0001,
        INVALIDATE = 0x0002,
        ERASE = 0x0004,
    }
}
