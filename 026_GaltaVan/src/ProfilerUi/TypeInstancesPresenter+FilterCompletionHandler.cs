/*
 * Completion callback for the filter operation started by UpdateInstances. On success, presenter o
 * starts both size calculations and shows the settings in W. When the cached data changed during
 * filtering, o re-filters every setting. Other failures and cancellations are ignored.
 */
using GaltaVan.Profiler.Memory;
using GaltaVan.Threading;
namespace ProfilerUi
{
    internal sealed partial class TypeInstancesPresenter
    {
        private sealed partial class FilterCompletionHandler
        {
            internal FilterCompletionHandler()
            {
            }

            public void OnFilterCompleted(AsyncOp op)
            {
                if (op.HasResult)
                {
                    this.o.StartReachableCalculation();
                    this.o.StartHeldCalculation();
                    this.o.ShowFilteredInstances(this.W);
                }
                else if (op.Error is CachedDataModifiedException)
                {
                    this.o.UpdateInstances(true);
                }
            }
        }
    }
}
