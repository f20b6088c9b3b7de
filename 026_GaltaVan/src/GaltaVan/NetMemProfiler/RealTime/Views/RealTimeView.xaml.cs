/*
 * Code-behind for the real-time view; the ViewFor attribute links it to RealTimeViewModel, and the
 * constructor only loads the XAML layout.
 */
using GaltaVan.Collections;
using GaltaVan.NetMemProfiler.RealTime.ViewModels;
using GaltaVan.Profiler.RealTime;
using System.Windows;
using System.Windows.Controls;

namespace GaltaVan.NetMemProfiler.RealTime.Views
{
    [GaltaVan.Mvvm.ViewFor(typeof(GaltaVan.Profiler.RealTime.ViewModels.RealTimeViewModel))]
    public partial class RealTimeView : UserControl
    {
        public RealTimeView()
        { 
            InitializeComponent();
        }
    }
}
