/*
 * Extended mouse hook record: an embedded MOUSEHOOKSTRUCT followed by a mouseData integer.
 */
#pragma warning disable 1591
namespace GaltaVan.WinInterop.User {
    internal struct MOUSEHOOKSTRUCTEX {
        internal MOUSEHOOKSTRUCT MOUSEHOOKSTRUCT;
        internal int mouseData;
    }
}
