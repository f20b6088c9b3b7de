/*
 * WPF application object whose constructor only loads its XAML-declared definition.
 */
using System.Windows;

namespace GaltaVan.NetMemProfiler
{
	public partial class WpfApplication : System.Windows.Application
	{
		public WpfApplication()
		{
			InitializeComponent();
		}
	}
}
