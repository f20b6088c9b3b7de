using System;

namespace GaltaVan.NetMemProfiler.Views
{
    /// <summary>
    /// Data of an event raised by a view (see ViewEventHandler).
    /// </summary>
    public class ViewEventArgs : EventArgs
    {
    }
}
