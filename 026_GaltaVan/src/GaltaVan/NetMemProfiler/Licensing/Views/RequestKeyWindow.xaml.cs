/*
 * Code-behind for a dialog window that ViewFor marks as the view for RequestKeyViewModel, the view
 * model RequestKeyPresenter fills with the preview text, request enablement and commands.
 */
using System.Web;
using System.Security.Cryptography.X509Certificates;
using System.Windows;
using DevExpress.Xpf.Docking;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.UI;
using GaltaVan.Licensing;
using GaltaVan.NetMemProfiler.LicensingService;
using GaltaVan.NetMemProfiler.Licensing.ViewModels;

using GaltaVan.Mvvm;
using GaltaVan.NetMemProfiler.WpfControls;

namespace GaltaVan.NetMemProfiler.Licensing.Views
{
	/// <summary>
	/// Interaction logic for RequestKeyWindow.xaml
    /// </summary>
    [ViewFor(typeof(RequestKeyViewModel))]
    public partial class RequestKeyWindow : DialogWindow
    {
        /// <summary>
        /// InitializeComponent loads the XAML content before the window is used.
        /// </summary>
        public RequestKeyWindow()
        {
            this.InitializeComponent();
        }
    }
}
