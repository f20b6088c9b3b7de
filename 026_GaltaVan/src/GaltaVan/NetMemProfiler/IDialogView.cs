using System;

namespace GaltaVan.NetMemProfiler
{
    /// <summary>
    /// A view shown as a dialog, which its presenter can close and whose first showing it can
    /// follow.
    /// </summary>
    public interface IDialogView
    {
        void CloseView();

        event EventHandler ViewShown;
    }
}
