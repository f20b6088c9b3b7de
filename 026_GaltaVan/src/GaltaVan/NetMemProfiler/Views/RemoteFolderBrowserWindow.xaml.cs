/*
 * Dialog window for browsing remote folders. The ViewFor attribute ties it to
 * RemoteFolderBrowserViewModel, and the constructor only loads its XAML content.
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
    /// Interaction logic for RemoteFolderBrowserWindow.xaml
    /// </summary>
    [ViewFor(typeof(RemoteFolderBrowserViewModel))]
    public partial class RemoteFolderBrowserWindow : DialogWindow
    {
        public RemoteFolderBrowserWindow()
        {
            InitializeComponent();
        }

    }

}
