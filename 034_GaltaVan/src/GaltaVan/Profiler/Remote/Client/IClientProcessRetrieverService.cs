/*
 * Asynchronously returns extended info for processes of one process type, and the token allows
 * cancellation.
 */
using System.Threading;
using System.Threading.Tasks;
using GaltaVan.Diagnostics;

namespace GaltaVan.Profiler.Remote.Client
{
    public interface IClientProcessRetrieverService
    {
        Task<ExtendedProcessInfo[]> GetProcesses(ProcessType processType, CancellationToken cancellationToken);
    }
}
