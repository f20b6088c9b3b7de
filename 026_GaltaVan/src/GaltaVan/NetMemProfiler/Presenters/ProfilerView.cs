/*
 * Holds the view activator passed to InitActivator and exposes it read-only through Activator; it
 * stays null until that call.
 */
using System;
using GaltaVan.Threading;

namespace GaltaVan.NetMemProfiler.Presenters
{
    public class ProfilerView : IProfilerView
    {
        private IViewActivator m_activator;

        public ProfilerView()
        {
        }

        public IViewActivator Activator
        {
            get { return m_activator; }
        }
        
        protected internal void InitActivator( IViewActivator activator )
        {
            m_activator = activator;
        }
    }
}
