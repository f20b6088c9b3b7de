using DevExpress.Xpf.Grid;
using GaltaVan.Mvvm;
using GaltaVan.NetMemProfiler.ViewModels;
using GaltaVan.NetMemProfiler.WpfControls;

namespace GaltaVan.NetMemProfiler.Views
{
    /// <summary>
    /// Interaction logic for ManageFiltersWindow.xaml
    /// </summary>
    [ViewFor(typeof(ManageFiltersViewModel))]
    public partial class ManageFiltersWindow : DialogWindow
    {
        /// <summary>
        /// Marked ViewFor ManageFiltersViewModel; layout and bindings live in the XAML.
        /// </summary>
        public ManageFiltersWindow()
        {
            InitializeComponent();
        }
    }
}
