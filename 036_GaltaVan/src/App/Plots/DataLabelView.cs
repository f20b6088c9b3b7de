/*
 * Copies a DataLabelSeries' axis view, orientation, data, font, pen, fit flag, rotation, spacing
 * and text color when the view is built, and CreateSeries makes a fresh DataLabelSeries from this
 * view through its internal constructor.
 */
using M;
using U;

namespace App.Plots
{
    public class DataLabelView : ScopeBase
    {
        internal DataLabelView(DataLabelSeries a) : base(a)
        {
            W = (AxisHost)(object)a.GetParentAxis().CreateAxisView();
            this.U = a.X;
            I = a.A;
            H = a.GetFont();
            T = a.GetPen();
            w = a.IsAutoFit();
            ew = a.GetRotation();
            J = a.GetSpacing();
            X = a.GetTextColor();
        }

        public override ScopeResult CreateSeries(PlotSurface a)
        {
            DataLabelSeries b = new DataLabelSeries(a, this);
            return b;
        }
    }
}
