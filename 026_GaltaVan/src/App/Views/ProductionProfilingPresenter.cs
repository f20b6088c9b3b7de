/*
 * Keeps the production profiling options in the type selector in step with the profiler edition.
 * It refreshes its view when the session changes or a refresh is requested, and Dispose detaches
 * the edition-changed handler before the base class is disposed.
 */
using System;
using GaltaVan.Profiler;

namespace App.Views
{
    internal sealed partial class ProductionProfilingPresenter : ComparisonPresenter
    {
        private const ProfilingType ProductionProfilingTypeA = (ProfilingType)8;
        private const ProfilingType ProductionProfilingTypeB = (ProfilingType)6;

        private void UpdateEditionState()
        {
            // With the default edition value, both production profiling types are disabled and the
            // caption says they need the Professional edition; any other edition enables them and
            // restores the plain caption.
            if (ProfilerSettings.Edition == default(ProfilerEdition))
            {
                m_profilingTypeSelector.SetTypeEnabled(ProductionProfilingTypeA, false);
                m_profilingTypeSelector.SetTypeEnabled(ProductionProfilingTypeB, false);
                m_profilingTypeSelector.Text = "Production code profiling (Professional edition only)";
                return;
            }

            m_profilingTypeSelector.SetTypeEnabled(ProductionProfilingTypeA, true);
            m_profilingTypeSelector.SetTypeEnabled(ProductionProfilingTypeB, true);
            m_profilingTypeSelector.Text = "Production code profiling";
        }

        protected internal override void SessionChanged()
        {
            base.SessionChanged();
            UpdateView();
        }

        protected internal override void OnRefresh()
        {
            base.OnRefresh();
            UpdateView();
        }

        public override void Dispose()
        {
            ProfilerSettings.EditionChanged -= new EventHandler(OnEditionChanged);
            base.Dispose();
        }
    }
}
