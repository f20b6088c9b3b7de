/*
 * Declares a provider that lists, runs and refreshes UI commands, where each call takes the data
 * view it acts on.
 */
using System.Collections.Generic;

using GaltaVan.UI;

namespace GaltaVan.NetMemProfiler.BaseUI {
    public interface ICommandProvider {
        ICollection<CommandData> GetCommands( IDataView view );

        void ExecuteCommand( IDataView view, UICommand command, CommandState state );

        void UpdateCommand( IDataView view, UICommand command, CommandUpdater updater );
    }
}
