/*
 * Loads the XAML-defined settings dialog, a DialogWindow that ViewForAttribute marks as the view
 * for SettingsEditorViewModel.
 */
using GaltaVan.NetMemProfiler.WpfControls;
using GaltaVan.Profiler.Settings.ViewModels;
using System.Windows;

namespace GaltaVan.Profiler.Settings.Views
{
	/// <summary>
	/// Interaction logic for SettingsWindow.xaml.
	/// </summary>
	[GaltaVan.Mvvm.ViewForAttribute(typeof(SettingsEditorViewModel))]
	public partial class SettingsWindow : DialogWindow
	{
		public SettingsWindow()
		{
			this.InitializeComponent();
		}
	}
}
