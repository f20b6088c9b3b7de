/*
 * Code-behind for a dialog window that ViewFor marks as the view for ActivationViewModel; its
 * content and behavior come from its XAML and the DialogWindow base.
 */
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

namespace GaltaVan.NetMemProfiler.Licensing.Views
{
	/// <summary>
	/// Interaction logic for ActivationWindow.xaml
	/// </summary>
    [ViewFor(typeof(ActivationViewModel))]
    public partial class ActivationWindow : GaltaVan.NetMemProfiler.WpfControls.DialogWindow
    {
        /// <summary>
        /// InitializeComponent loads the XAML content before the window is used.
        /// </summary>
        public ActivationWindow()
        {
            this.InitializeComponent();
        }
    }
}
