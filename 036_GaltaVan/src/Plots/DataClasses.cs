/*
 * Small data and helper types for a plotting library. They cover color slot lists, event argument
 * wrappers and a WinForms data object that carries element factories taken from curve hosts. There
 * is also an XOR overlay renderer, a UI mode that installs one interaction on a chart host, and
 * text and shape layout records. The rest are a reciprocal offset axis, a scalar value, pooled
 * result records and a splitter that turns a signed index into a row and column.
 */
using System;
using System.Drawing;

namespace Plots {

	public sealed class SlotList 
	{
		public ColorSlot[] Slots;

		public SlotList()
		{
		}

		/// <summary>
		/// Fills every element with a fresh ColorSlot, so no entry is null; a count of 0 gives an
		/// empty array, while the parameterless constructor leaves Slots null.
		/// </summary>
		public SlotList(int count)
		{
			Slots = new ColorSlot[count];
			for (int i = 0; i < count; i++)
			{
				Slots[i] = new ColorSlot();
			}
		}
	}

	public sealed class ColorSlot
	{
		public double Weight;
		
		public Color Tint;
		public object Tag;

		public ColorSlot() {}

	}

	public class EngineException : System.ApplicationException
	{
		internal static byte[] cachedBytes;
		public EngineException() : base() {}
        public EngineException(string message) : base(message) {}
	}

	public class ItemEventArgs : System.EventArgs
	{
		private CurveHost item;

		public ItemEventArgs(CurveHost id)
		{
			item = id;	
		}

		public CurveHost Item {get{return item;}}
	}

	public sealed class ItemsEventArgs : System.EventArgs
	{
		private CurveHost[] items;

		public ItemsEventArgs(CurveHost[] id)
		{
			items = id;
		}

		public CurveHost[] Items {get{return items;}}
	}

	public class ItemDataPayload
	{
		private ElementFactory[] items;

		/// <summary>
		/// Holds one ElementFactory per host, in the same order, each taken from that host's gy();
		/// a null array throws when Length is read.
		/// </summary>
		internal ItemDataPayload(CurveHost[] points) 
		{
			items = new ElementFactory[points.Length];
			for (int i = 0; i < items.Length; i++)
			{
				items[i] = points[i].gy();
			}		 
		}				
		public ElementFactory[] GetItems()
		{
			return items;
		}

	}

	public class ItemDataObject : System.Windows.Forms.DataObject
	{
		public ItemDataObject(CurveHost[] points) 
		{
			// SetData(object) stores the payload under its type's full name as the format, so
			// readers must ask for that format to get it back.
			SetData(new ItemDataPayload(points));			 
		}				
		/// <summary>
		/// The overrides below only forward to the base DataObject and return its result unchanged.
		/// </summary>
		public override object GetData(string format)
		{
			object data = base.GetData(format);
			return data;
		}		
		public override bool GetDataPresent(string format)
		{		
			bool present = base.GetDataPresent(format);
			return present;
		}		
		public override string[] GetFormats()
		{
			string[] all = base.GetFormats();
			return all;
		}
	}

	public sealed class GdiOverlayRenderer
	{
		/// <summary>
		/// GDI raster operation that XORs source and destination, so blitting the same bitmap twice
		/// restores what was underneath.
		/// </summary>
		private const int SrcInvert = 0x00660046;

		private PlotControl owner; 
		private GaltaVan.UI.GdiBitmap bitmap;
        private static nint brushHandle; 
		private static System.Drawing.Bitmap patternBitmap;
		/// <summary>
		/// Runs once per process: builds a struct from white, a style value and the pattern
		/// bitmap's HBITMAP, and keeps the handle GdiNative.Uk returns in a static field shared by
		/// every renderer.
		/// </summary>
		static GdiOverlayRenderer() 
		{
            patternBitmap = vv.bI();
            bW a;
			a = default(bW);
            a.b = GdiColorFactory.hV(System.Drawing.Color.White.ToArgb());
			a.l = 3;
            a.s = (int)(System.IntPtr)(patternBitmap.GetHbitmap()); 
            brushHandle = GdiNative.Uk(ref a); 
		}
 		
        public GdiOverlayRenderer(PlotControl aa) 
		{
			owner = aa;
		}
		/// <summary>
		/// Can be called repeatedly; after it, Draw returns at once until a new bitmap is set.
		/// </summary>
		public void Release()
		{
			if(bitmap != null)
			{
				bitmap.Dispose();
			}
			bitmap = null;			
		}
		public void Draw(PlotCore.DrawContext fv,System.Drawing.Color hy)
		{
			// Sets text and background colors on the device context before the XOR blit, because a
			// monochrome source takes those colors during the copy. The float plot area is
			// truncated to ints. ReleaseHdc must follow GetHdc, and the context goes back to fv
			// through ew.
			if(bitmap == null) {return;  }
			nint fA = fv.Pv();
            GdiNative.PP(fA, GdiColorFactory.hV(hy.ToArgb()));
            GdiNative.PQ(fA, GdiColorFactory.u(0, 0, 0));
            nint gm = bitmap.GetHdc();
            System.Drawing.RectangleF z = owner.PlotArea;
            GdiNative.L(fA, (int)(z.Left), (int)(z.Top), (int)(z.Width), (int)(z.Height), gm, 0, 0, SrcInvert); 
            bitmap.ReleaseHdc(gm);
            fv.ew(fA);
        }
	}

	public class PermanentModeController : GaltaVan.UI.IPermanentMode, GaltaVan.UI.IUIMode 
	{
		private ChartHost host;
		private gE interaction;

		public PermanentModeController(ChartHost host)
		{
            this.host = host;
			interaction = new gE(host, true);
		}

		#region IPermanentMode Members

		/// <summary>
		/// Entering installs the single interaction, and leaving removes it. A temporary mode only
		/// removes the interactions, and restoring passes host.gz() to the interaction before
		/// reinstalling it.
		/// </summary>
		public void onEnterMode(GaltaVan.UI.IUIMode previous)
		{
			host.fd(null);
			host.fS(new InteractionBase[] { interaction });
		}

		public void onLeaveMode(GaltaVan.UI.IUIMode next)
		{
			host.fS(null);
			host.fd(null);
			interaction.dT(null);
		}

		public bool canChangeMode()
		{
			return true;
		}

		public void onEnterTemporaryMode(GaltaVan.UI.IUIMode previous)
		{
			host.fS(null);
		}

		public void onRestoreMode(GaltaVan.UI.IUIMode next)
		{
            interaction.dT(host.gz()); 
			host.fS(new InteractionBase[] { interaction });
		}

		#endregion
	}

	public class TextBlock
	{
        internal string text;
        internal GaltaVan.UI.FontDescr font;
        internal PlotCore.FillStyle layoutSettings;
        internal float spacing;
		
        internal int width;
		internal int height;
        internal int x;
        internal int y;
        internal int index;

		internal bool isVisible;

        /// <summary>
        /// Shared by every TextBlock, not stored per instance.
        /// </summary>
        internal static char[] separators;

        /// <summary>
        /// A Point converts implicitly to PointF here, so the origin starts at (0, 0).
        /// </summary>
        internal System.Drawing.PointF origin = new System.Drawing.Point(0, 0); 
        internal StateSnapshot metrics = new StateSnapshot();
	}

	internal sealed class StateSnapshot
	{
        internal object state;
        internal double weight;

        /// <summary>
        /// The state reference is copied, so both snapshots then point to the same object.
        /// </summary>
        internal void CopyFrom(StateSnapshot az)
        {
            state = az.state;
            weight = az.weight; 
        }


	}

    public class DrawModes
    {

        public const int Normal = 0;
        public const int Outline = 1;
        public const int Filled = 2;

    }

    public sealed class RangeEventArgs : System.EventArgs
    {
        public PlotCore.AxisRange Range;

        public RangeEventArgs(PlotCore.AxisRange aW)
        {
            Range = aW;
        }
    }

    public class OffsetAxis : TickedAxisBase
    {
        private double offset;
        public OffsetAxis(AxisOrientation c)
            : base(c, AxisKind.D)
        {
            // New axes start at 1..100, which is valid while the offset is 0.
            SetRangeNoFixup(new PlotCore.AxisRange(1, 100));
        }

        public OffsetAxis(AxisOrientation c, string u, string G, int E)
            : base(c, AxisKind.D, u, G, E)
        {
            SetRangeNoFixup(new PlotCore.AxisRange(1, 100));
        }

        public double Offset
        {
            get
            {
                return offset;
            }
            set
            {
                offset = value;
                // If the new offset puts the pole inside the current range, the range is reset to
                // the default 1..100 shifted by minus the offset. Otherwise only the layout is
                // recalculated, and only while the axis is attached to a host.
                if (!IsInRange(CurrentRange))
                {
                    SetRangeNoFixup(new PlotCore.AxisRange(1 - offset, 100 - offset));
                }
                else if (((PlotElement)this).Host != null)
                {
                    this.RecalculateLayout();
                }
            }
        }

        /// <summary>
        /// A range is valid only when both shifted ends have the same sign, so -offset lies
        /// strictly outside it. Example: with offset -50 and range 1..100, (1-50)*(100-50) is
        /// negative, so setting that offset resets the range to 51..150.
        /// </summary>
        protected override bool IsInRange(PlotCore.AxisRange Q)
        {
            return (Q.J() + offset) * (Q.c() + offset) > 0;
        }

        /// <summary>
        /// The scale is the reciprocal of the shifted value, and FromScaledValue inverts it. With
        /// offset 2, 3 maps to 1/5 = 0.2, and 1/0.2 - 2 gives 3 back. At H = -offset the division
        /// gives infinity.
        /// </summary>
        protected override double ToScaledValue(ScalarAxisBase.AxisScaling l, double H) { return 1 / (H + offset); }
        protected override double FromScaledValue(ScalarAxisBase.AxisScaling m, double q) { return (1 / q) - offset; }
    }

    public class ScalarValue : EquatableValue
    {
        private double value;
        public ScalarValue(double ds)
        {
            value = ds;
        }

        public override AxisKind Key { get { return AxisKind.D; } }

        public double Value { get { return value; } }


        /// <summary>
        /// Needs the exact same runtime type, so a subclass instance never matches. A null argument
        /// throws, and NaN values never compare equal.
        /// </summary>
        public override bool Equals(EquatableValue P)
        {
            return ((P.GetType() == this.GetType()) && ((ScalarValue)P).value == this.value);
        }
    }

    internal sealed class ShapeMetrics
    {
        internal SizeF minSize;
        internal SizeF maxSize;
        internal SizeF naturalSize;
        internal SizeF currentSize;

        internal float padding;
        internal float spacing;
    }

    internal sealed class ResultRecord
    {
        internal object[] values;
        internal double amount;
        internal string label;
        internal int count;
    }

    internal sealed class RecordList : ReusablePool
    {
        /// <summary>
        /// Supplies the pool with new records; Append fills whichever record Next() returns and
        /// leaves its count as it was.
        /// </summary>
        protected override object CreateItem()
        {
            return new ResultRecord();
        }

        public void Append(string HI, double a, object[] MM)
        {
            ResultRecord R = (ResultRecord)this.Next();
            R.amount = a;
            R.values = MM;
            R.label = HI;
        }

        public ResultRecord RecordAt(int j)
        {
            return (ResultRecord)this[j];
        }

    }

    internal sealed class CellIndex
    {
        internal int row;
        internal int column;
        /// <summary>
        /// Floor-style split, so column stays in 0..TickStepCount-1 and row*TickStepCount+column
        /// equals V. If TickStepCount were 5, V = 7 gives row 1 and column 2. V = -1 gives row -1
        /// and column 4. V = -6 gives (-1+6) = 5, so column 4 - 0 = 4 and row -1 - 1 = -2.
        /// </summary>
        internal void SetFromIndex(int V)
        {
            if (V >= 0)
            {
                column = V % ScalarAxisBase.TickStepCount;
                row = V / ScalarAxisBase.TickStepCount;
            }
            else
            {
                column = ScalarAxisBase.TickStepCount - 1 - ((-1 - V) % ScalarAxisBase.TickStepCount);
                row = -((-1 - V) / ScalarAxisBase.TickStepCount) - 1;
            }
        }
    }
}
