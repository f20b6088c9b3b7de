using System.Windows.Controls;

namespace GaltaVan.Profiler.VsIntegration.OutOfProc
{
	/// <summary>
	/// Interaction logic for OutOfProcLoadingView.xaml
	/// </summary>
	public partial class OutOfProcLoadingView : UserControl
	{
        public OutOfProcLoadingView()
		{
			// Loads the layout declared in the XAML; nothing else runs here.
			this.InitializeComponent();
		}
	}
}
