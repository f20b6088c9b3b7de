/*
 * Event data that carries a single methods view item; only code inside this assembly can construct
 * it.
 */
using System;

using GaltaVan.NetMemProfiler.ViewModels;

namespace GaltaVan.NetMemProfiler.Presenters
{
    public class MethodsViewItemEventArgs : EventArgs
    {
        private MethodsViewItem m_item;

        internal MethodsViewItemEventArgs(MethodsViewItem item)
        {
            m_item = item;
        }

        /// <summary>Gets the method view item</summary>
        public MethodsViewItem Item { get { return m_item; } }
    }
}
