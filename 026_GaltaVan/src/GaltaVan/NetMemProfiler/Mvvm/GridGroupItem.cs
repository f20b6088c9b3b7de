/*
 * Holds a group field name and an object, both given to the constructor and exposed through
 * read-only properties. Neither value can change after construction, and nothing in the class
 * checks either one for null.
 */
using DevExpress.Data;
using DevExpress.Utils;

using DevExpress.Xpf.Core.ServerMode;
using System.Data.OleDb;

using System.Windows;
using DevExpress.Xpf.Grid;
using System.Windows.Controls;
using GaltaVan.Rpc;
using GaltaVan.ComponentModel;
using DevExpress.Mvvm.POCO;

namespace GaltaVan.NetMemProfiler.Mvvm
{
    public class GridGroupItem
    {
        private string m_groupField;
        private object m_firstItem;

        public GridGroupItem(string groupField, object firstItem)
        {
            m_groupField = groupField;
            m_firstItem = firstItem;
        }

        public string GroupField
        {
            get
            {
                return m_groupField;
            }
        }

        public object FirstItem
        {
            get
            {
                return m_firstItem;
            }
        }
    }
}
