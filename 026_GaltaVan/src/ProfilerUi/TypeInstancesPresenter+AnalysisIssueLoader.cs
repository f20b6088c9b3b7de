/*
 * Loads analysis-issue data in the background for RetrieveAnalysisIssues. LoadIssues runs as the
 * async worker. It fills C from p's instance issue levels and O from p's per-type issues, either
 * for the single type l or for B's filter, and computes only whichever of the two is still null.
 * OnIssuesLoaded then hands both to the presenter n.
 */
using GaltaVan.Profiler.Memory.Analysis;
using GaltaVan.Metadata.Managed;
using GaltaVan.Threading;
using GaltaVan.Profiler.Memory;
using System.Collections.Generic;
namespace ProfilerUi
{
	internal sealed partial class TypeInstancesPresenter
    {
		private sealed partial class AnalysisIssueLoader
		{
			internal AnalysisIssueLoader()
			{
			}

			public void LoadIssues(AsyncWorkerBase task)
			{
                task.CheckCancelled();
                if (l != null)
                {
                    if (C == null)
                    {
                        C = p.GetTypeInstanceIssueLevels(l);
                    }

                    if (O == null)
                    {
                        O = new Dictionary<ManagedType, FoundAnalysisIssue[]>();
                        O.Add(l, p.GetTypeIssues(l));
                    }
                }
                else
                {
                    if (C == null)
                    {
                        C = p.GetFilterInstanceIssueLevels(B.Filter);
                    }
                    if (O == null)
                        O = p.GetFilterTypeIssues(B.Filter);
                }
			}

			public void OnIssuesLoaded(AsyncOp op)
			{
                // RetrieveAnalysisIssues replaces n.aih whenever it starts or cancels a load, so a
                // callback from an older operation fails this check and is dropped.
                if (n.aih == op)
				{
                    n.aih = null;

                    if (op.HasResult)
                    {
                        n.aij = C;
                        n.aii = O;
                        n.AssignGroupedIssues();

                        // Re-filtering is done only when some instance has an issue level, so that
                        // new entries pick up levels through GetAnalysisIssue; the batch update
                        // stops OnInstancesFilterChanged from filtering a second time.
                        if (n.aij.Count > 0)
                        {
                            using (var update = n.G.BeginUpdate())
                            {
                                n.UpdateInstances(true);
                            }
                        }
                    }
				}
			}
		}
    }
}
