/*
 * Code-behind for TypeDetailsView: it loads its XAML, and its MeasureOverride only defers to
 * UserControl, so measuring works exactly as in the base class.
 */
using System.Windows;
using System.Windows.Controls;

namespace GaltaVan.NetMemProfiler.Views
{
    /// <summary>
    /// Interaction logic for TypeDetailsView.xaml
    /// </summary>
    public partial class TypeDetailsView : UserControl
    {
        public TypeDetailsView()
        {
            this.InitializeComponent();
        }

        protected override Size MeasureOverride(Size constraint)
        {
            return base.MeasureOverride(constraint);
        }
    }
}
