/*
 * User control whose constructor builds its designer-defined panel, tabs and toolbar.
 */
namespace GaltaVan.NetMemProfiler.Visualization
{
    using DevExpress.XtraEditors;

    public partial class GraphAdornmentControl : XtraUserControl
    {
        public GraphAdornmentControl()
        {
            this.InitializeComponent();
        }
    }
}
