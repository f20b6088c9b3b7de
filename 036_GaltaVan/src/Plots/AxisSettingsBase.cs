/*
 * Captures an axis's styling, fonts, texts, flags and current range as plain public fields so the
 * axis can be rebuilt later. The protected constructor reads every field from a ScalarAxisBase.
 * AxisSettings narrows that to GraduatedAxis, and its CreateElement builds a fresh GraduatedAxis
 * from the stored values and registers it with the control, the reverse of
 * GraduatedAxis.CreateState.
 */
using System;
using System.Drawing;

using GaltaVan.UI;

using PlotCore;

namespace Plots {
	public abstract class AxisSettingsBase : ElementState {
		public AxisKind Style;
		public AxisMode Mode;
		public int Placement;
		public double MinorStep;
		public AxisStyle LineStyle;
		public AxisStyle LabelStyle;
		public LinePen Grid;
		public FontDescr TitleFont;
		public FontDescr LabelFont;
		public FontDescr ValueFont;
		public FillStyle MajorFormat;
		public FillStyle MinorFormat;
		public PathSegment Brush;
		public PlotTool Alignment;
		public double Margin;
		public string Title;
		public string Unit;
		public string Format;
		public int Flags;
		public AxisRange Range;
		/// <summary>
		/// One entry per tick side; the constructor copies exactly three entries from TickSides.
		/// </summary>
		public readonly RenderFlags[] Markers = new RenderFlags[3];

		protected AxisSettingsBase(ScalarAxisBase a) : base(a) {
			this.Style = a.Owner;
			this.Mode = a.Scale;

			for(int k = 0; k < 3; ++k) {
				this.Markers[k] = a.TickSides[k];
			}
			Placement = a.Alignment;
			MinorStep = a.AlignRatio;
			if(Placement == 2) {
				Placement = 0;
			}
			this.LineStyle = a.PrimaryStyle;
			this.LabelStyle = a.SecondaryStyle;
			// Grid and Range are built as new objects from the axis values rather than assigned
			// from them.
			this.Grid = new LinePen(a.MajorStyleLine);
			this.TitleFont = a.DefaultFont;
			this.LabelFont = a.StartLabelFont;
			this.ValueFont = a.EndLabelFont;
			this.MajorFormat = a.LineBrush;
			this.MinorFormat = a.FillBrush;

			this.Alignment = a.AutoScaleKind;
			// Brush is taken over only for the D auto-scale kind; otherwise it keeps its default
			// value.
			if(this.Alignment == PlotTool.D)
				this.Brush = a.AutoScaleSettings;

			Margin = a.TickRatio;
			Title = a.EndLabelText;
			Unit = a.SecondaryTitle;
			Format = a.StartLabelText;
			Flags = a.LabelFlags;
			Range = new AxisRange(a.CurrentRange);
		}

		/// <summary>
		/// Leaves every field at its default, with Markers holding three default entries.
		/// </summary>
		public AxisSettingsBase() {}
	}

    public sealed class AxisSettings : AxisSettingsBase {
        internal AxisSettings(GraduatedAxis a) : base(a) {}

        public AxisSettings() {}

        /// <summary>
        /// The new axis is registered with the control before it is returned.
        /// </summary>
        public override PlotElement CreateElement(PlotControl v) {
            GraduatedAxis l = new GraduatedAxis(this);
            v.AddEntry(l);
            return l;
        }
    }
}
