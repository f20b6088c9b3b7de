using GaltaVan.Threading;

namespace GaltaVan.Mvvm
{
    /// <summary>
    /// The view service that waits for operations while showing their progress: plain, awaitable
    /// and blocking waits.
    /// </summary>
    public interface IAsyncOpWaiterService : IAsyncOpWaiterEx, IBlockingAsyncOpWaiter
    {
    }
}
