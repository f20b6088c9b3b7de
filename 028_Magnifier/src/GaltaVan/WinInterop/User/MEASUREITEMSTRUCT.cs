#pragma warning disable 1591
namespace GaltaVan.WinInterop.User {
    /// <summary>
    /// Item measurement request of an owner-drawn control, in the field order of the Windows
    /// MEASUREITEMSTRUCT.
    /// </summary>
    internal struct MEASUREITEMSTRUCT {
        internal int CtlType;
        internal int CtlID;
        internal int itemID;
        internal int itemWidth;
        internal int itemHeight;
        internal nint itemData;
    }
}
