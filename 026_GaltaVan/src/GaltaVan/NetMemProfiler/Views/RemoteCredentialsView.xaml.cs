using DevExpress.AccessibleNames;
using System.Windows;
using System.Windows.Controls;
using GaltaVan.NetMemProfiler.WpfControls;

namespace GaltaVan.NetMemProfiler.Views
{
    /// <summary>
    /// Interaction logic for RemoteCredentialsView.xaml
    /// </summary>
    public partial class RemoteCredentialsView : DialogWindow
    {
        /// <summary>
        /// Credentials dialog based on DialogWindow; the constructor only loads its markup.
        /// </summary>
        public RemoteCredentialsView()
        {
            InitializeComponent();
        }
    }
}
