using System;

namespace GaltaVan.NetMemProfiler
{
    /// <summary>
    /// A view (window, page or panel) that its presenter can close and whose showing it can follow.
    /// </summary>
    public interface IView
    {
        void Close();

        event EventHandler Shown;
    }
}
