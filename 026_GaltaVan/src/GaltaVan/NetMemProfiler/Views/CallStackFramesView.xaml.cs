using System.Windows.Controls;

namespace GaltaVan.NetMemProfiler.Views
{
    /// <summary>
    /// Interaction logic for CallStackFramesView.xaml
    /// </summary>
    public partial class CallStackFramesView : UserControl
    {
        public CallStackFramesView()
        {
            this.InitializeComponent();
        }
    }
}
