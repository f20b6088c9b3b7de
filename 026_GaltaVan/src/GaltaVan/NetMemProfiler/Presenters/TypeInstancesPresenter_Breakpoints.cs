/*
 * Computes the analysis issue maps on a background worker and publishes them when the worker
 * completes. DoBreakpointAnalysis fills the instance-level and type-level maps, each only if it is
 * still null. It scopes the work to the single details type when one is set and to the current
 * filter otherwise. AnalysisCompleted copies the maps into the fields the view code reads and
 * refreshes the display.
 */
using System;
using System.Collections.Generic;
using GaltaVan.Threading;
using GaltaVan.UI;
using M = GaltaVan.Collections;

namespace GaltaVan.NetMemProfiler.Presenters
{
    partial class TypeInstancesPresenter
    {
        /// <summary>
        /// Checks for cancellation once, before any map is computed. Maps that already exist are
        /// reused, so a later run only fills the ones still missing.
        /// </summary>
        private void DoBreakpointAnalysis(AsyncWorkerBase e)
        {
            e.CheckCancelled();
            if (m_DetailsFilter != null)
            {
                if (m_InstanceIdToIssueLevelMap == null)
                    m_InstanceIdToIssueLevelMap = m_ProfilerComparison.GetTypeInstanceIssueLevels(m_DetailsFilter);

                if (m_InstanceTypeIssues == null)
                {
                    // With a details type, the type-issue map holds a single entry keyed by that
                    // type.
                    m_InstanceTypeIssues = new Dictionary<GaltaVan.Metadata.Managed.ManagedType, GaltaVan.Profiler.Memory.Analysis.FoundAnalysisIssue[]>();
                    m_InstanceTypeIssues.Add(m_DetailsFilter, m_ProfilerComparison.GetTypeIssues(m_DetailsFilter));
                }
            }
            else
            {
                if (m_InstanceIdToIssueLevelMap == null)
                    m_InstanceIdToIssueLevelMap = m_ProfilerComparison.GetFilterInstanceIssueLevels(m_FilterInfo.Filter);

                if (m_InstanceTypeIssues == null)
                    m_InstanceTypeIssues = m_ProfilerComparison.GetFilterTypeIssues(m_FilterInfo.Filter);

            }
        }

        /// <summary>
        /// Ignores completions from workers that are no longer current, and publishes the maps only
        /// when the operation has a result.
        /// </summary>
        private void AnalysisCompleted(AsyncOp analysisOp)
        {
            if (m_AnalysisWorker == analysisOp)
            {
                m_AnalysisWorker = null;

                if (analysisOp.HasResult)
                {
                    m_InstancesAnalysis = m_InstanceIdToIssueLevelMap;
                    m_InstanceTypeAnalysis = m_InstanceTypeIssues;

                    this.UpdateDetailsForInstances();

                    // The instance list is rebuilt inside an update batch only when at least one
                    // instance has an issue level.
                    if (m_InstancesAnalysis.Count > 0)
                    {
                        using (UpdateHandle uh = this.InstancesView.BeginUpdate())
                        {
                            this.UpdateInstances(true);
                        }
                    }

                }
            }
        }
    }
}
