using System;

using GaltaVan.NetMemProfiler.ViewModels;

namespace GaltaVan.NetMemProfiler.Presenters
{
    /// <summary>Defines event arguments for the MethodsViewItemToolTip event</summary>
    public class MethodsViewItemToolTipEventArgs : EventArgs
    {
        private MethodsViewItem m_item;
        /// <summary>
        /// Fixed at construction; only the tooltip texts and Handled can be changed by handlers.
        /// </summary>
        private readonly string m_fieldName;
        private string m_toolTip;
        private string m_warningToolTip;

        public MethodsViewItemToolTipEventArgs(MethodsViewItem item, string fieldName)
        {
            m_item = item;
            m_fieldName = fieldName;
        }

        /// <summary>Gets the method view item</summary>
        public MethodsViewItem Item { get { return m_item; } }

        /// <summary>Gets name of the grid field that the tooltip applies to.</summary>
        public string FieldName { get { return m_fieldName; } }

        /// <summary>Gets/sets the tooltip that should be shown. The string should be empty or null if no tooltip should be shown.</summary>
        public string ToolTip
        {
            get
            {
                // The getter never returns null, so callers can test for an empty string only,
                // whatever a handler assigned.
                if (m_toolTip == null)
                    return "";

                return m_toolTip;
            }
            set { m_toolTip = value; }
        }

        /// <summary>Gets/sets the warning tooltip that should be shown. The string should be empty or null if no tooltip should be shown.</summary>
        public string WarningToolTip
        {
            get
            {
                // Same rule as ToolTip: a null warning is reported as an empty string.
                if (m_warningToolTip == null)
                    return "";

                return m_warningToolTip;
            }
            set { m_warningToolTip = value; }
        }

        /// <summary>
        /// Set by a handler to signal that it supplied the tooltip.
        /// </summary>
        public bool Handled { get; set; }
    }

}
