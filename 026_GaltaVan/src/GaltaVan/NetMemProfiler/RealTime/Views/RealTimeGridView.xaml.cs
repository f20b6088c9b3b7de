/*
 * Code-behind for the grid user control; it only loads the XAML-defined layout through
 * InitializeComponent.
 */
using GaltaVan.Collections;
using GaltaVan.NetMemProfiler.RealTime.ViewModels;
using GaltaVan.NetMemProfiler.WpfControls;
using GaltaVan.Profiler.RealTime;
using System.Windows;
using System.Windows.Controls;

namespace GaltaVan.NetMemProfiler.RealTime.Views
{
    public partial class RealTimeGridView : UserControl
    {
        public RealTimeGridView()
        {
            InitializeComponent();
        }
    }
}
