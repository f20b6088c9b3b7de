/*
 * Series updated in the background; callers can await the update or check for pending changes.
 */
using System.Threading.Tasks;

namespace GaltaVan.Charts
{
    public interface IBackgroundUpdateSeries
    {
        Task WaitForUpdatedAsync();

        bool HasPendingChanges { get; }
    }
}
