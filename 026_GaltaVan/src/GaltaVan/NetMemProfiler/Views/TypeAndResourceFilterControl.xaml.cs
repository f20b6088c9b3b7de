/*
 * Code-behind for TypeAndResourceDetailsView, whose constructor only loads the XAML; the class
 * adds no behaviour of its own.
 */
using System.Windows.Controls;
using GaltaVan.NetMemProfiler.WpfControls;
using GaltaVan.Profiler.Memory.Presenters;

using DevExpress.Xpf.Grid;

namespace GaltaVan.NetMemProfiler.Views
{
    /// <summary>
    /// Interaction logic for TypeAndResourceDetailsView.xaml
    /// </summary>
    public partial class TypeAndResourceDetailsView : UserControl
    {
        public TypeAndResourceDetailsView()
        {
            this.InitializeComponent();
        }
    }
}
