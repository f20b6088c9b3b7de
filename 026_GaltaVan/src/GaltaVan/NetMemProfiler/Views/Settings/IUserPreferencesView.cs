/*
 * Declares a view contract with one settable user preferences object.
 */
using Presenters = GaltaVan.NetMemProfiler.Presenters;

namespace GaltaVan.NetMemProfiler.Views.Settings
{
    public interface IUserPreferencesView
    {
        UserPreferences UserPreferences
        {
            get;
            set;
        }
    }
}
