/*
 * Dialog window hosting the remote file browser. The ViewFor attribute ties it to
 * RemoteFileBrowserViewModel, and the constructor only loads its XAML content.
 */
using DevExpress.AccessibleNames;
using System.Windows;
using System.Windows.Controls;
using GaltaVan.Mvvm;
using GaltaVan.NetMemProfiler.ViewModels;
using GaltaVan.NetMemProfiler.WpfControls;

namespace GaltaVan.NetMemProfiler.Views
{
    /// <summary>
    /// Interaction logic for RemoteFileBrowserWindow.xaml
    /// </summary>
    [ViewFor(typeof(RemoteFileBrowserViewModel))]
    public partial class RemoteFileBrowserWindow:DialogWindow
    {
        public RemoteFileBrowserWindow()
        {
            InitializeComponent();
        }
        
    }

}
