using System.Windows;

namespace GaltaVan.NetMemProfiler.Licensing
{
    /// <summary>
    /// Interaction logic for LicensingWaitWindow.xaml
    /// </summary>
    public partial class LicensingWaitWindow : Window
    {
        /// <summary>
        /// Holds no logic of its own; all content is in XAML.
        /// </summary>
        public LicensingWaitWindow()
        {
            InitializeComponent();
        }
    }
}
