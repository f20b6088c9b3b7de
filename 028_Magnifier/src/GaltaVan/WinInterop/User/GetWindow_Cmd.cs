#pragma warning disable 1591
namespace GaltaVan.WinInterop.User {
    /// <summary>
    /// The relationship GetWindow looks up.
    /// </summary>
    internal enum GetWindow_Cmd : uint {
        GW_HWNDNEXT = 2,
    }
}
