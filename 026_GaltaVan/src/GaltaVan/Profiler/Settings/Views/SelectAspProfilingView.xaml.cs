/*
 * Code-behind for a WPF user control that only loads its XAML markup in the constructor.
 */
using System.Windows.Controls;

namespace GaltaVan.Profiler.Settings.Views
{
    /// <summary>
    /// Interaction logic for SelectAspProfilingView.xaml
    /// </summary>
    public partial class SelectAspProfilingView : UserControl
    {
        public SelectAspProfilingView()
        {
            InitializeComponent();
        }
    }
}
