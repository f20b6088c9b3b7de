/*
 * Keeps a serializable LayoutVisible flag on a DevExpress grid band in step with its real Visible
 * state. Setting LayoutVisible shows the band only if GridControlEx reports it available, and
 * Visible changes are copied back into LayoutVisible. Both directions pause while the owning
 * GridControlEx is deserializing.
 */
using DevExpress.Xpf.Grid;
using System.Windows;

namespace GaltaVan.NetMemProfiler.WpfControls
{
    public class GridControlBandEx : GridControlBand
    {
        public GridControlBandEx()
            : base()
        {

        }

        public static readonly DependencyProperty LayoutVisibleProperty = DependencyProperty.Register("LayoutVisible",
                    typeof(bool), typeof(GridControlBandEx), new PropertyMetadata(true, (s, e) =>
                   {
                       GridControlBandEx column = (GridControlBandEx)s;
                       // A band outside a GridControlEx counts as not deserializing, so the sync
                       // still runs.
                       if (!((column.DataControl as GridControlEx)?.IsDeserializing ?? false))
                            column.Visible = GridControlEx.GetColumnAvailable(column) && (bool)e.NewValue;
                   }));

        [GridUIProperty, DevExpress.Utils.Serializing.XtraSerializableProperty]
        public bool LayoutVisible
        {
            get { return (bool)GetValue(LayoutVisibleProperty); }
            set { SetValue(LayoutVisibleProperty, value); }
        }

        protected override void OnVisibleChanged()
        {
            base.OnVisibleChanged();
            // Unavailable bands skip the write-back, so hiding them leaves the saved LayoutVisible
            // value untouched.
            if (!((DataControl as GridControlEx)?.IsDeserializing ?? false) && GridControlEx.GetColumnAvailable(this))
                LayoutVisible = Visible;
        }

        protected override bool OnDeserializeAllowProperty(DevExpress.Xpf.Core.Serialization.AllowPropertyEventArgs e)
        {
            // Returning false leaves OverlayHeaderByChildren out of a layout restore.
            if (e.Property.Name == "OverlayHeaderByChildren")
                return false;
            return base.OnDeserializeAllowProperty(e);
        }
    }
}
