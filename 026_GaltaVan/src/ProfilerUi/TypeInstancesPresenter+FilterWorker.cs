/*
 * Runs as the background filter for UpdateInstances. Under the comparison's read lock, it filters
 * each setting's ids in F.W, capped at the presenter's MaxInstances. It stores the resulting ids,
 * retrieved state, total count, prebuilt instance entries and summary flags back on each setting,
 * so the completion handler can show them without building entries again. One
 * InstanceFieldsRetriever serves all settings, so formatted values are cached across them.
 */
using GaltaVan.Profiler.Memory.Analysis;
using System.Collections.ObjectModel;
using GaltaVan.Profiler.Memory;
using GaltaVan.Collections;
using GaltaVan.Profiler;
using GaltaVan.Threading;
namespace ProfilerUi
{
    internal sealed partial class TypeInstancesPresenter
    {
        private sealed partial class FilterWorker
        {		
			internal FilterWorker()
			{
			}

			public void FilterInstances(AsyncWorkerBase task)
			{
				this.c.EnterRead();
                try
                {
                    this.a.MaxInstances = this.F.o.MaxInstances;

					CachedCountDictionary heldInstances = this.c.HeldInstances;
                    // Writes to the held-instance dictionary are suspended while filtering reads
                    // it and are resumed in finally, even when the task is cancelled;
                    // CancelHeldCalculation suspends writes around its cancel in the same way.
                    heldInstances.SuspendWrite();
                    try
                    {
						var fieldsRetriever = new InstanceFieldsRetriever( this.c, this.F.o.e, this.g, this.c.HeldInstances, this.air, true );
                        foreach (var setting in this.F.W)
                        {
                            // A setting with no ids is filtered as an empty array rather than
                            // null.
                            FilteredInstances ii = this.c.FilterTypeInstances(setting.V.W ?? ArrayUtilities<TypeInstanceId>.Empty, this.a, fieldsRetriever, task);
                            ReadOnlyCollection<TypeInstanceId> typeInstances = new ReadOnlyCollection<TypeInstanceId>(ii.InstanceIds);
                            setting.u(typeInstances, ii.RetrievedInstances, ii.TotalInstancesCount);

							setting.X = TypeInstancesPresenter.CreateInstanceEntries(typeInstances, ii.RetrievedInstances, this.D, this.E, fieldsRetriever, this.c, this.v, this.t );
							this.F.o.InitInstancesSummaryFlags(ii.SummaryFlags);

							setting.Q = ii.SummaryFlags;
					    }
					}
					finally
					{
						heldInstances.ResumeWrite();
					}
                }
				finally
				{
					this.c.LeaveRead();
				}
			}
        }
    }
}
