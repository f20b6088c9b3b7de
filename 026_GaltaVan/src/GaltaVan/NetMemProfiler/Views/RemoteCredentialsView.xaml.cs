using DevExpress.AccessibleNames;
using System.Windows;
using System.Windows.Controls;
using GaltaVan.NetMemProfiler.ViewModels;
using GaltaVan.NetMemProfiler.WpfControls;

namespace GaltaVan.NetMemProfiler.Views
{
    /// <summary>
    /// Interaction logic for RemoteCredentialsView.xaml
    /// </summary>
    public partial class RemoteCredentialsView : DialogWindow
    {
        /// <summary>
        /// Credentials dialog based on DialogWindow; the constructor only loads its markup.
        /// </summary>
        public RemoteCredentialsView()
        {
            InitializeComponent();
            this.Loaded += this.RemoteCredentialsView_Loaded;
        }

        // A PasswordBox can't be bound: the prompt's prefilled password is put in on load, and
        // each change is written back to the view model's Password.
        private void RemoteCredentialsView_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.DataContext is RemoteCredentialsViewModel viewModel)
                this.passwordBox.Password = viewModel.Password ?? string.Empty;
        }

        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            if (this.DataContext is RemoteCredentialsViewModel viewModel)
                viewModel.Password = this.passwordBox.Password;
        }
    }
}
