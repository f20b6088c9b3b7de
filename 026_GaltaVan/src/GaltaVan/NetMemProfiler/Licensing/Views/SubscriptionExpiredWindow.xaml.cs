/*
 * Dialog window whose content and behavior come from its XAML and the DialogWindow base; it
 * carries no ViewFor attribute.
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
	/// Interaction logic for SubscriptionExpiredWindow.xaml
	/// </summary>
	public partial class SubscriptionExpiredWindow : GaltaVan.NetMemProfiler.WpfControls.DialogWindow
	{
		/// <summary>
		/// Loads the XAML-defined content, which must happen before any named element is used.
		/// </summary>
		public SubscriptionExpiredWindow()
		{
			this.InitializeComponent();
		}
	}
}
