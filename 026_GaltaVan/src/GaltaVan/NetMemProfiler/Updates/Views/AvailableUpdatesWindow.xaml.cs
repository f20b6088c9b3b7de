/*
 * Code-behind for the dialog window linked by ViewFor to AvailableUpdatesViewModel; the
 * constructor only loads the window's markup.
 */
using System.Windows.Controls;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using GaltaVan.Mvvm;
using GaltaVan.NetMemProfiler.WpfControls;

namespace GaltaVan.NetMemProfiler.Updates.Views
{
	[ViewFor(typeof(AvailableUpdatesViewModel))]
	public partial class AvailableUpdatesWindow : DialogWindow
	{
		public AvailableUpdatesWindow()
		{
			InitializeComponent();
        }
    }
}
