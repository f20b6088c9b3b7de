#pragma warning disable 1591
namespace GaltaVan.WinInterop.User {
    /// <summary>
    /// DrawText format flags.
    /// </summary>
    internal enum DrawTextFlags {
        /// <summary>
        /// DT_TOP and DT_LEFT are zero, so they are the defaults and cannot be detected with a bit
        /// test.
        /// </summary>
        DT_TOP = 0x00000000,
        DT_LEFT = 0x00000000,
        DT_CENTER = 0x00000001,
        DT_RIGHT = 0x00000002,
        DT_VCENTER = 0x00000004,
        DT_BOTTOM = 0x00000008,
        DT_WORDBREAK = 0x00000010,
        DT_CALCRECT = 0x00000400,
        DT_EDITCONTROL = 0x00002000,
        DT_PATH_ELLIPSIS = 0x00004000,
        DT_END_ELLIPSIS = 0x00008000,
        DT_WORD_ELLIPSIS = 0x00040000,
    }
}
