namespace GaltaVan.NetMemProfiler.Views {
    
    
    /// <summary>
    /// SummaryView
    /// </summary>
    public partial class SummaryView : System.Windows.Controls.UserControl {
        
        public SummaryView() {
            InitializeComponent();
        }
    }
}
