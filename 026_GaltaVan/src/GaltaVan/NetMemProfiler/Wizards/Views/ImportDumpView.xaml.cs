using System.Windows.Controls;

namespace GaltaVan.NetMemProfiler.Wizards.Views
{
    /// <summary>
    /// Interaction logic for ImportDumpView.xaml
    /// </summary>
    public partial class ImportDumpView : UserControl
    {
        public ImportDumpView()
        {
            InitializeComponent();
        }
    }
}
