/*
 * DevExpress window tied by ViewForAttribute to RegisteredPreviewViewModel. Its constructor only
 * loads the layout defined in XAML.
 */
using DevExpress.Xpf.Core;

using System.Windows;
using System.Windows.Controls;

namespace GaltaVan.NetMemProfiler.Licensing
{
    /// <summary>
    /// Interaction logic for RegisteredPreviewWindow.xaml
    /// </summary>
    [GaltaVan.Mvvm.ViewForAttribute(typeof(RegisteredPreviewViewModel))]
    public partial class RegisteredPreviewWindow : DXWindow
    {
        #region Constructors

        public RegisteredPreviewWindow()
        {
            InitializeComponent();
        }

        #endregion  // Constructors
    }
}
