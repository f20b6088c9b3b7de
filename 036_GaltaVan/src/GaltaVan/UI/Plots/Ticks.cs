/*
 * Holds the settings for axis tick marks: a wanted tick count, inward and outward lengths with a
 * pen for each, the unit those lengths are in, and whether lines are drawn across the plot part
 * area and with which pen. Lengths are stored as plain numbers in Unit and converted only when
 * GetSizeIn or GetSizeOut is called, so changing Unit later changes how the stored numbers are
 * read.
 */
using System;
using System.Drawing;
using System.Text;
using GaltaVan.Drawing;

namespace GaltaVan.UI.Plots {
	/// <summary>Control the tick marks at the plot axes.
	/// </summary>
	public sealed class Ticks {
		public Ticks(int nWanted, float sizeIn, PenDescr tickInPen,
			float sizeOut, PenDescr tickOutPen,
			GraphicsUnit unit, bool linesInPlotPartArea, PenDescr plotPartAreaPen) {
			this.nWanted = nWanted;
			this.sizeIn = sizeIn;
			this.tickInPen = tickInPen;
			this.sizeOut = sizeOut;
			this.tickOutPen = tickOutPen;
			this.unit = unit;
			this.linesInPlotPartArea = linesInPlotPartArea;
			this.plotPartAreaPen = plotPartAreaPen;
		}

		public int NumWanted {
			get { return nWanted; }
			set { nWanted = value; }
		}

		/// <summary>
		/// Stored as given; nothing here rejects zero or negative counts.
		/// </summary>
		int nWanted;

		public float SizeIn {
			get { return sizeIn; }
			set { sizeIn = value; }
		}

		/// <summary>
		/// Passes the stored inward length and the Unit current at call time to the given scale's
		/// Convert.
		/// </summary>
		public float GetSizeIn(GaltaVan.Drawing.GraphicsScale scale)
		{
			return scale.Convert(sizeIn, unit);
		}

		float sizeIn;

		public PenDescr TickInPen {
			get { return tickInPen; }
			set { tickInPen = value; }
		}

		PenDescr tickInPen;

		public float SizeOut {
			get { return sizeOut; }
			set { sizeOut = value; }
		}

		public float GetSizeOut(GaltaVan.Drawing.GraphicsScale scale)
		{
			return scale.Convert(sizeOut, unit);
		}

		float sizeOut;

		public PenDescr TickOutPen {
			get { return tickOutPen; }
			set { tickOutPen = value; }
		}

		PenDescr tickOutPen;

		public System.Drawing.GraphicsUnit Unit {
			get { return unit; }
			set { unit = value; }
		}
		GraphicsUnit unit;

		public bool LinesInPlotPartArea {
			get { return linesInPlotPartArea; }
			set { linesInPlotPartArea = value; }
		}
		bool linesInPlotPartArea;

		public PenDescr PlotPartAreaPen {
			get { return plotPartAreaPen; }
			set { plotPartAreaPen = value; }
		}
		PenDescr plotPartAreaPen;
	}
}
