/*
 * Represents one sort-field choice: a fixed, non-empty field id plus a secondary flag, and two
 * display flags that are used only to build its caption through FieldFormatHelper when the item is
 * turned into a string.
 */
using GaltaVan.Profiler.Memory;
using System;
using System.Windows;
using GaltaVan.NetMemProfiler.Application.Util;
namespace GaltaVan.NetMemProfiler.Presenters
{
    public sealed class BrowserSortItem
    {
        private string m_fieldId;
        private bool m_showPerSec;
        private bool m_showUtilPercent;
        private bool m_isSecondary;

        internal BrowserSortItem(string fieldId, bool showPerSec, bool showUtilPercent, bool isSecondary)
        {
            // Empty ids are rejected as well as null, both with ArgumentNullException.
            if(string.IsNullOrEmpty(fieldId)) throw new ArgumentNullException("fieldId");
            m_fieldId = fieldId;
            m_showPerSec = showPerSec;
            m_showUtilPercent = showUtilPercent;
            m_isSecondary = isSecondary;
        }

        public string FieldId { get { return m_fieldId; } }

        public bool IsSecondary { get { return m_isSecondary; } }

        public override string ToString()
        {
            return FieldFormatHelper.GetFieldCaption(m_fieldId, m_showPerSec, m_showUtilPercent);
        }
    }
}
