/*
 * Code-behind for a grid templates resource dictionary. Its handler makes DevExpress layout
 * serialization always write the GridColumnEx.LayoutVisible property of the columns it is attached
 * to.
 */
using DevExpress.Xpf.Core.Serialization;
using DevExpress.Xpf.Grid;
using System.Windows;
using System.Windows.Controls;
using GaltaVan.NetMemProfiler.WpfControls;

namespace GaltaVan.NetMemProfiler.Views
{
    /// <summary>
    /// Interaction logic for ProfilerGridTemplates.xaml
    /// </summary>
    public partial class ProfilerGridTemplates : ResourceDictionary
    {
        public ProfilerGridTemplates()
        {
        }

        private void gridColumn_CustomShouldSerializeProperty(object sender, CustomShouldSerializePropertyEventArgs e)
        {
            if (e.DependencyProperty == GridColumnEx.LayoutVisibleProperty)
            {
                // Marking the event handled makes the serializer use this decision; every other
                // property keeps its default serialization rule.
                e.CustomShouldSerialize = true;
                e.Handled = true;
            }
        }
    }
}
