/*
 * Answers lookups of check command data by routed command, yielding null for every command.
 */
using System.Windows.Input;

namespace GaltaVan.Mvvm
{
    internal static class NewUICommandManager
    {
        internal static CheckCommandData GetCommandData(RoutedCommand command)
        {
            return null;
        }
    }

}
