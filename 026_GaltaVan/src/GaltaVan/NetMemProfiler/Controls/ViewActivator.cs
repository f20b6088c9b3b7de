/*
 * Chains view activation to an optional parent: by default a view is active exactly when its
 * parent is, and always active at the root. Activate forwards up the chain, while a parent's
 * Activated event makes each child compare its state and raise its own Activated only on a change,
 * so changes flow down the chain.
 */
using System;

using GaltaVan.NetMemProfiler.Presenters;

namespace GaltaVan.NetMemProfiler.Controls
{
    class ViewActivator : IViewActivator
    {
        private IViewActivator m_parentActivator;
        private bool m_isActive;

        internal ViewActivator(IViewActivator parentActivator)
        {
            m_parentActivator = parentActivator;
            
            if(parentActivator != null)
            {
                m_parentActivator.Activated += new EventHandler(parentActivator_Activated);
                // Snapshot that CheckVisibleChanged compares against; Activated fires on both
                // activation and deactivation.
                m_isActive = m_parentActivator.IsActive;
            }
            else
            {
                m_isActive = true;
            }
        }

        private void parentActivator_Activated(object sender, EventArgs e)
        {
            this.CheckVisibleChanged();
        }

        public void CheckVisibleChanged()
        {
            bool newVisibility = this.IsActive;
            if(newVisibility != m_isActive)
            {
                m_isActive = newVisibility;
                if(this.Activated != null)
                {
                    this.Activated(this, EventArgs.Empty);
                }
            }
        }

        #region ViewActivator Members

        public virtual void Activate()
        {
            // At the root, Activate does nothing.
            if(m_parentActivator != null)
            {
                m_parentActivator.Activate();
            }
        }

        public event EventHandler Activated;

        public virtual bool IsActive
        {
            get
            {
                if(m_parentActivator == null)
                    return true;

                return m_parentActivator.IsActive;
            }
        }

        #endregion
    }
}
