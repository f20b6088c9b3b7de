/*
 * Code-behind for the real-time wizard page; its content is declared only in XAML.
 */
using System.Windows.Controls;

namespace GaltaVan.NetMemProfiler.Wizards.Views
{
    /// <summary>
    /// Interaction logic for DefineRealTimeView.xaml
    /// </summary>
    public partial class DefineRealTimeView : UserControl
    {
        public DefineRealTimeView()
        {
            // Builds the element tree from the markup before the control is used.
            InitializeComponent();
        }
    }
}
