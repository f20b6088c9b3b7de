/*
 * Lets a view ask listeners to run a UI command or to update a command's state.
 */
using GaltaVan.UI;

namespace GaltaVan.NetMemProfiler.Presenters
{
    public interface IUICommandProvider
    {
        event ProcessUICommandEventHandler ProcessUICommand;
        event UpdateUICommandEventHandler UpdateUICommand;
    }
}
