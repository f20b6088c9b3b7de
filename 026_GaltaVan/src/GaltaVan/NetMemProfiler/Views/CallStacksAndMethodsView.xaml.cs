using System.Windows.Controls;

namespace GaltaVan.NetMemProfiler.Views
{
    /// <summary>
    /// Interaction logic for CallStacksAndMethodsView.xaml
    /// </summary>
    public partial class CallStacksAndMethodsView : UserControl
    {
        public CallStacksAndMethodsView()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// The picked sub view becomes the active one and the other inactive: the presenter follows
        /// the sub views' Active flags.
        /// </summary>
        private void SubView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.DataContext is ViewModels.CallStacksAndMethodsViewModel viewModel && ((ComboBox)sender).SelectedItem is Presenters.CallStacksAndMethodsSubView subView && subView != viewModel.ActiveSubView)
            {
                viewModel.CallStacksView.Active = subView == Presenters.CallStacksAndMethodsSubView.CallStacks;
                viewModel.MethodsView.Active = subView == Presenters.CallStacksAndMethodsSubView.Methods;
            }
        }
    }
}
