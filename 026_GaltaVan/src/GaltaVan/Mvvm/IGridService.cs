using System.Collections.Generic;
using GaltaVan.NetMemProfiler.WpfControls;

namespace GaltaVan.Mvvm
{
    /// <summary>
    /// Lets a view model drive the grid of its view: groups and layouts.
    /// </summary>
    public interface IGridService : IDataControlService
    {
        void ExpandAllGroups();

        void ApplyLayoutData(byte[] layoutData, LayoutDataKind includeKind, bool reset);

        void ClearFieldCustomizations(IReadOnlyList<string> fields);

        byte[] GetLayoutData(LayoutDataKind includeKind);

        void ResetLayout(string? layoutName);

        void LoadLayout(string? layoutName);

        void SaveLayout(string? layoutName);
    }
}
