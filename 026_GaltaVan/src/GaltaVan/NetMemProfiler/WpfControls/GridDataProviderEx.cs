using DevExpress.Xpf.Data;

namespace GaltaVan.NetMemProfiler.WpfControls
{
    /// <summary>
    /// The data provider that a GridControlEx creates for its view: the rows of the grid's view,
    /// as the tree list's TreeListDataProviderEx is for a tree list.
    /// </summary>
    public class GridDataProviderEx : DataProviderBase
    {
        internal GridDataProviderEx(GridControlEx grid) : base(grid.View)
        {
        }
    }
}
