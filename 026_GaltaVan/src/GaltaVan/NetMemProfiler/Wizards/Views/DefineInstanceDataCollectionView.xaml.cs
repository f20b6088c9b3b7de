using System.Windows.Controls;

namespace GaltaVan.NetMemProfiler.Wizards.Views
{
    /// <summary>
    /// Interaction logic for DefineInstanceDataCollectionView.xaml
    /// </summary>
    public partial class DefineInstanceDataCollectionView : UserControl
    {
        public DefineInstanceDataCollectionView()
        {
            // Loads the controls and bindings declared in the XAML markup.
            InitializeComponent();
        }
    }
}
