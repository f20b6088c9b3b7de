/*
 * Code-behind for the attach wizard page; everything shown comes from its XAML.
 */
using System.Windows.Controls;

namespace GaltaVan.NetMemProfiler.Wizards.Views
{
    /// <summary>
    /// Interaction logic for AttachToProcessView.xaml
    /// </summary>
    public partial class AttachToProcessView : UserControl
    {
        public AttachToProcessView()
        {
            // Loads the XAML; its named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
