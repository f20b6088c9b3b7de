/*
 * DevExpress window registered through ViewForAttribute as the view for EvaluationViewModel. Its
 * constructor only loads the layout defined in XAML.
 */
using Microsoft.Win32;

using System.Windows;
using System.Windows.Controls;

using System.ComponentModel.Composition;
using DevExpress.Xpf.Core;

namespace GaltaVan.NetMemProfiler.Licensing
{
    [GaltaVan.Mvvm.ViewForAttribute(typeof(EvaluationViewModel))]
    public partial class EvaluationWindow : DXWindow
    {
        #region Constructors

        public EvaluationWindow()
        {
            InitializeComponent();
        }

        #endregion  // Constructors
    }
}
