/*
 * DevExpress dialog whose content comes from XAML. Its single click handler closes it with a
 * positive result.
 */
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Core;

namespace GaltaVan.NetMemProfiler.Licensing
{
    /// <summary>
    /// Interaction logic for PreviewExpiredWindow.xaml
    /// </summary>
    public partial class PreviewExpiredWindow : DXWindow
    {
        #region Constructors

        public PreviewExpiredWindow()
        {
            InitializeComponent();
        }

        #endregion  // Constructors

        /// <summary>
        /// Setting DialogResult closes a window opened with ShowDialog and makes that call return
        /// true.
        /// </summary>
        private void Button_Click( object sender, RoutedEventArgs e )
        {
            this.DialogResult = true;
        }
    }
}
