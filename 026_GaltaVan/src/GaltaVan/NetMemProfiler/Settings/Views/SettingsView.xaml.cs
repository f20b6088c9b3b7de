/*
 * Code-behind for the WPF settings user control; unlike its sibling views it carries no ViewFor
 * tag.
 */
namespace GaltaVan.NetMemProfiler.Settings.Views
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for SettingsView.xaml
    /// </summary>
    public partial class SettingsView : UserControl
    {
        #region Constructors 

        public SettingsView()
        {
            // Loads the control's XAML-declared content.
            this.InitializeComponent();
        }
        #endregion Constructors 
    }
}
