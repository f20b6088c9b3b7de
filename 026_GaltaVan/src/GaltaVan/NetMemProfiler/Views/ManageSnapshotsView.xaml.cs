/*
 * Code-behind for a user control defined in XAML; the constructor only loads that markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace GaltaVan.NetMemProfiler.Views
{
    /// <summary>
    /// Interaction logic for ManageSnapshotsView.xaml
    /// </summary>
    public partial class ManageSnapshotsView : UserControl
    {
        public ManageSnapshotsView()
        {
            InitializeComponent();
        }
    }
}
