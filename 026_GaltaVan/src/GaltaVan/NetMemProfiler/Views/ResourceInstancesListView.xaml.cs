using DevExpress.Xpf.Core;
using DevExpress.Xpf.Core.Serialization;
using System.Windows;
using System.Windows.Controls;

namespace GaltaVan.NetMemProfiler.Views
{
    /// <summary>
    /// Interaction logic for ResourceInstancesListView.xaml
    /// </summary>
    public partial class ResourceInstancesListView : System.Windows.Controls.UserControl
    {
        public ResourceInstancesListView()
        {
            InitializeComponent();
        }

        private void instancesView_AllowProperty(object sender, AllowPropertyEventArgs e)
        {
            // Format conditions are kept out of layout serialization, so saving or restoring a
            // layout never stores or replaces them.
            if(e.Property.Name == "FormatConditions")
            { 
                e.Allow=false;
                e.Handled = true;
            }
        }
    }
}
