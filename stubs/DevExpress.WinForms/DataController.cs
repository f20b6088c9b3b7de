// Stand-in for DevExpress Data: the data controller of a WPF grid, which hands out the rows of its list source by row handle.
using System.Collections;

namespace DevExpress.Data
{
    public class DataController
    {
        /// <summary>The list the grid shows; rows are read from it by row handle (its index).</summary>
        public IList ListSource { get; set; }

        /// <summary>The selected row handles.</summary>
        public DevExpress.Data.Selection.SelectionController Selection { get; } = new DevExpress.Data.Selection.SelectionController();

        /// <summary>List sources here are plain lists, never server-mode sources.</summary>
        public bool IsServerMode => false;

        /// <summary>When false, an edited row keeps its place until the next refresh.</summary>
        public bool ImmediateUpdateRowPosition { get; set; } = true;

        public int VisibleCount => ListSource?.Count ?? 0;

        public bool IsValidRowHandle(int rowHandle)
        {
            return rowHandle >= 0 && rowHandle < VisibleCount;
        }

        public object GetRow(int rowHandle)
        {
            return IsValidRowHandle(rowHandle) ? ListSource[rowHandle] : null;
        }

        /// <summary>The row; list sources here are loaded whole, so it is never left to load later.</summary>
        public object GetRow(int rowHandle, System.Action<object> rowLoaded, bool force)
        {
            return GetRow(rowHandle);
        }
    }
}
