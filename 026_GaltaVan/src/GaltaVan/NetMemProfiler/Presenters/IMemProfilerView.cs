using System.Windows.Forms;
using GaltaVan.UI;

namespace GaltaVan.NetMemProfiler.Presenters
{
    /// <summary>
    /// The window that shows a profiler session: its command bindings, its tasks panel, the owner
    /// of its dialogs and the status line with the live instance counts.
    /// </summary>
    public interface IMemProfilerView
    {
        UICommandBindingCollection CommandBindings { get; }

        ITasksView TasksView { get; }

        /// <summary>
        /// Shows the counts of the status; null clears them.
        /// </summary>
        void SetStatus(StatusInformation status);

        IWin32Window Owner { get; }
    }
}
