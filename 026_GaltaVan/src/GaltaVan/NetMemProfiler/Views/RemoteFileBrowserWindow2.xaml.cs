/*
 * A DXWindow version of the remote file browser window. It has no ViewFor attribute, and its
 * constructor only loads its XAML content.
 */
using System.Windows;
using System.Windows.Controls;
using GaltaVan.Mvvm;
using GaltaVan.NetMemProfiler.ViewModels;
using GaltaVan.NetMemProfiler.WpfControls;
using DevExpress.Xpf.Core;

namespace GaltaVan.NetMemProfiler.Views
{
    /// <summary>
    /// Interaction logic for RemoteFileBrowserWindow2.xaml
    /// </summary>
    public partial class RemoteFileBrowserWindow2 : DXWindow
    {
        public RemoteFileBrowserWindow2()
        {
            InitializeComponent();
        }

    }

}
