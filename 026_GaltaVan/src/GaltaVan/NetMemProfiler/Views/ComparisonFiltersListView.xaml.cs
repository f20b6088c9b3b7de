/*
 * Code-behind for a grid-based comparison filter list: after loading its XAML it attaches a
 * ConditionalFormattingHelper to the grid and exposes that grid to the assembly through
 * GridControl.
 */
using System.Windows.Controls;
using GaltaVan.NetMemProfiler.WpfControls;
using GaltaVan.Profiler.Memory.Presenters;

using DevExpress.Xpf.Grid;
using GaltaVan.NetMemProfiler.ViewModels;
using GaltaVan.Profiler.Memory.Filters;
using System.Windows;
using GaltaVan.Profiler.Memory;

namespace GaltaVan.NetMemProfiler.Views
{
    /// <summary>
    /// Interaction logic for ComparisonFiltersListView.xaml
    /// </summary>
    public partial class ComparisonFiltersListView : UserControl
    {
        public ComparisonFiltersListView()
        {
            this.InitializeComponent();
            // This must follow InitializeComponent, because gridControl is only assigned when the
            // XAML is loaded.
            ConditionalFormattingHelper conditionalFormattingHelper =
                new ConditionalFormattingHelper(this.gridControl);
        }

        internal GridControlEx GridControl
        {
            get { return this.gridControl; }
        }
    }
}
