/*
 * Event data that pairs a tooltip's instance information with the bounds of the element it belongs
 * to; both are fixed at construction and exposed read-only.
 */
using System;
using System.Drawing;

namespace GaltaVan.NetMemProfiler.Presenters
{
    public class TypeInstanceToolTipInfoEventArgs : EventArgs
    {
        private Rectangle m_elementBounds;
        private TypeInstanceToolTipInfo m_instance;

        /// <summary>
        /// Internal, so only this assembly can create these arguments.
        /// </summary>
        internal TypeInstanceToolTipInfoEventArgs(Rectangle elementBounds, TypeInstanceToolTipInfo instance)
        {
            this.m_elementBounds = elementBounds;
            this.m_instance = instance;
        }

        public Rectangle ElementBounds
        { 
            get { return m_elementBounds; } 
        }

        public TypeInstanceToolTipInfo InstanceInfo
        {
            get { return m_instance; }
        }
    }
}
