// Stand-in for DevExpress WPF Grid: saves and restores a grid layout (columns' visibility, order and width; sorting) as XML.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml.Linq;

namespace DevExpress.Xpf.Grid
{
    internal static class GridLayoutSerializer
    {
        public static void Save(DataControlBase grid, Stream stream)
        {
            // Only the columns' visibility, order and width and the sorting are written here,
            // unlike DevExpress's layout saving, which also keeps grouping and the filter.
            var root = new XElement("Layout",
                grid.Columns.Select(c => new XElement("Column",
                    new XAttribute("FieldName", c.FieldName ?? string.Empty),
                    new XAttribute("Visible", c.Visible),
                    new XAttribute("VisibleIndex", c.VisibleIndex),
                    new XAttribute("Width", c.Width.ToString(CultureInfo.InvariantCulture)))),
                grid.SortInfo.Select(s => new XElement("Sort",
                    new XAttribute("FieldName", s.FieldName ?? string.Empty),
                    new XAttribute("SortOrder", s.SortOrder))));
            root.Save(stream);
        }

        /// <summary>Restores what allow(propertyName, property) lets through.</summary>
        public static void Restore(DataControlBase grid, Stream stream, Func<string, DependencyProperty, bool> allow)
        {
            XElement root = XElement.Load(stream);
            foreach (XElement e in root.Elements("Column"))
            {
                GridColumn column = grid.Columns.FirstOrDefault(c => c.FieldName == (string)e.Attribute("FieldName"));
                if (column == null)
                    continue;
                if (allow("Visible", BaseColumn.VisibleProperty))
                    column.Visible = (bool)e.Attribute("Visible");
                if (allow("VisibleIndex", BaseColumn.VisibleIndexProperty))
                    column.VisibleIndex = (int)e.Attribute("VisibleIndex");
                if (allow("Width", BaseColumn.WidthProperty))
                    column.Width = double.Parse((string)e.Attribute("Width"), CultureInfo.InvariantCulture);
            }
            if (allow("SortInfo", null))
            {
                grid.SortInfo.Clear();
                foreach (XElement e in root.Elements("Sort"))
                    grid.SortInfo.Add(new GridSortInfo((string)e.Attribute("FieldName"),
                        (System.ComponentModel.ListSortDirection)Enum.Parse(typeof(System.ComponentModel.ListSortDirection), (string)e.Attribute("SortOrder"))));
            }
        }
    }
}
