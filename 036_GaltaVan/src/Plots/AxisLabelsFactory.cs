/*
 * Captures an AxisLabels element's settings so a matching element can be built for a given
 * control. The constructor copies orientation, data, font, pen, rotation, gap, fill colour and
 * rich-text flag, along with the owner axis's settings. CreateRenderer then builds a new
 * AxisLabels from the control and this factory.
 */
namespace Plots
{
    using System.Drawing;
    using GaltaVan.UI;
    using PlotCore;

    public class AxisLabelsFactory : ElementFactory
	{
		public override CurveHost CreateRenderer( PlotControl control)
        {
			AxisLabels labels = new AxisLabels(control, this);

			return labels;
		}
        internal AxisLabelsFactory( AxisLabels source ) : base( source )
		{
			View = ( AxisSettingsBase )source.GetOwner().GetSettings();
			Orientation = source.Orientation;
			Data = source.Data;
			LabelFont = source.GetLabelFont();
			LineStyle = source.GetLineStyle();
			UseRichText = source.GetUseRichText();
			Rotation = source.GetRotation();
			this.LabelGap = source.GetLabelGap();
			FillColor = source.GetFillColor();
		}
        public AxisSettingsBase View;
        public AxisOrientation Orientation;
        public DataSourceBase Data;
        public PlotCore.DrawPen LineStyle;
        public FontDescr LabelFont;
        public System.Drawing.Color FillColor;
        public int LabelGap;
        public int Rotation;
        public bool UseRichText;
        internal static byte[] Blob = null;
    }
}
