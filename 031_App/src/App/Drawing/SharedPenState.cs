/*
 * Interns pen settings so that each distinct mix of color, width, cap, join and dash style has one
 * reference-counted state per table, and pens with equal settings share that state and its native
 * pen. Intern finds or adds a state under syncRoot and counts a reference. Release drops one and,
 * at zero, frees the handle and removes the state from its table. The With methods move a holder
 * over to the state for the changed settings.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Threading;



namespace App.Drawing
{
    internal sealed class SharedPenState
    {
        private int refCount;

        private RefCountedHandle handle;

        private float handleScale;

        private bool isCosmetic;

        private int hashCode;

        /// <summary>
        /// The table this state was added to, so Release removes it from there even when called on
        /// another thread.
        /// </summary>
        private Hashtable owner;

        private Color color;

        private float width;

        private LineCap startCap;

        private LineJoin lineJoin;

        private DashStyle dashStyle;

        /// <summary>
        /// ThreadStatic: the initializer runs only for the first thread to touch the type, so other
        /// threads see null until Intern creates their table.
        /// </summary>
        [ThreadStatic]
        private static Hashtable table = new Hashtable();

        /// <summary>
        /// Reused key, only touched under syncRoot, so lookups allocate nothing; it is never stored
        /// in a table.
        /// </summary>
        private static SharedPenState lookupKey = new SharedPenState();

        private static object syncRoot = new object();

        private SharedPenState()
		{
		}

        private SharedPenState(Color penColor, float penWidth, LineCap cap, LineJoin join, DashStyle dash, Hashtable ownerTable)
		{
			SetValues(penColor, penWidth, cap, join, dash);
			owner = ownerTable;
			refCount = 1;
		}

        private void SetValues(Color penColor, float penWidth, LineCap cap, LineJoin join, DashStyle dash)
		{
			hashCode = penColor.ToArgb();
			// Unchecked sum: opaque black at width 1 with flat cap, miter join and solid dash
			// gives -16777216 + 1 = -16777215. Widths 1.2 and 1.8 hash alike, and Equals tells
			// them apart.
			hashCode += (int)penWidth + (int)cap + (int)join + (int)dash;
			color = penColor;
			width = penWidth;
			startCap = cap;
			lineJoin = join;
			dashStyle = dash;
		}

        private void ReleaseHandle()
		{
			if (handle != null)
			{
				handle.Release();
			}
			handle = null;
		}

        internal Color GetColor()
		{
			return color;
		}

        /// <summary>
        /// Interns the new combination and then releases this state, so the caller must replace its
        /// reference with the result; an equal value returns this with no count change, as in every
        /// With method.
        /// </summary>
        internal SharedPenState WithColor(Color value)
		{
			if (value != color)
			{
				SharedPenState result = Intern(value, width, startCap, lineJoin, dashStyle);
				Release(this);
				return result;
			}
			return this;
		}

        internal float GetWidth()
		{
			return width;
		}

        internal SharedPenState WithWidth(float value)
		{
			if (value != width)
			{
				SharedPenState result = Intern(color, value, startCap, lineJoin, dashStyle);
				Release(this);
				return result;
			}
			return this;
		}

        internal LineCap GetStartCap()
		{
			return startCap;
		}

        internal SharedPenState WithStartCap(LineCap value)
		{
			if (value != startCap)
			{
				SharedPenState result = Intern(color, width, value, lineJoin, dashStyle);
				Release(this);
				return result;
			}
			return this;
		}

        internal LineJoin GetLineJoin()
		{
			return lineJoin;
		}

        internal SharedPenState WithLineJoin(LineJoin value)
		{
			if (value != lineJoin)
			{
				SharedPenState result = Intern(color, width, startCap, value, dashStyle);
				Release(this);
				return result;
			}
			return this;
		}

        internal DashStyle GetDashStyle()
		{
			return dashStyle;
		}

        internal SharedPenState WithDashStyle(DashStyle value)
		{
			if (value != dashStyle)
			{
				SharedPenState result = Intern(color, width, startCap, lineJoin, value);
				Release(this);
				return result;
			}
			return this;
		}

        internal static SharedPenState Intern(Color penColor, float penWidth, LineCap cap, LineJoin join, DashStyle dash)
		{
			object lockTarget;
			Monitor.Enter(lockTarget = syncRoot);
			SharedPenState result;
			try
			{
				if (table == null)
				{
					table = new Hashtable();
				}
				Hashtable hashtable = table;
				lookupKey.SetValues(penColor, penWidth, cap, join, dash);
				SharedPenState state = hashtable[lookupKey] as SharedPenState;
				// A miss stores a new state whose count of 1 belongs to the caller; a hit adds one
				// to the found state.
				if (state == null)
				{
					state = new SharedPenState(penColor, penWidth, cap, join, dash, hashtable);
					hashtable[state] = state;
				}
				else
				{
					state.refCount++;
				}
				result = state;
			}
			finally
			{
				Monitor.Exit(lockTarget);
			}
			return result;
		}

        internal void AddRef()
		{
			// This runs under syncRoot, like Intern and Release.
			lock (syncRoot)
			{
				refCount++;
			}
		}

        internal static void Release(SharedPenState state)
		{
			object lockTarget;
			Monitor.Enter(lockTarget = syncRoot);
			try
			{
				state.refCount--;
				// Removal is by value, matched by Equals on the five settings.
				if (state.refCount == 0)
				{
					state.ReleaseHandle();
					state.owner.Remove(state);
				}
			}
			finally
			{
				Monitor.Exit(lockTarget);
			}
		}

        /// <summary>
        /// The caller must release the returned reference. The current handle is reused at the same
        /// scale unless it is cosmetic and cosmetic is not allowed, or at any scale when width is
        /// -1; otherwise the state's hold is released and a new pen is built.
        /// </summary>
        internal RefCountedHandle CreateHandle(float scale, bool allowCosmetic)
		{
			if (handle != null && ((handleScale == scale && (allowCosmetic || !isCosmetic)) || width == -1f))
			{
				handle.AddRef();
				return handle;
			}
			if (handle != null)
			{
				handle.Release();
			}
			int style = 0;
			switch (dashStyle)
			{
			case DashStyle.Dash:
				style = 1;
				break;
			case DashStyle.DashDot:
				style = 3;
				break;
			case DashStyle.DashDotDot:
				style = 4;
				break;
			case DashStyle.Dot:
				style = 2;
				break;
			}
			// Rounds half up with a floor of 1: width 1 at scale 1.5 gives 2, a wide pen with cap
			// and join flags; width 0.4 at scale 1 gives 0, which is raised to 1.
			int penWidth = (int)(width * scale + 0.5);
			if (penWidth < 1)
			{
				penWidth = 1;
			}
			// A 1-pixel pen when cosmetic is allowed, or width -1, is cosmetic and gets no cap or
			// join flags.
			if ((penWidth == 1 && allowCosmetic) || width == -1f)
			{
				penWidth = 1;
				isCosmetic = true;
			}
			else
			{
				style |= 65536;
				isCosmetic = false;
				switch (startCap)
				{
				case LineCap.Flat:
					style |= 512;
					break;
				case LineCap.Square:
					style |= 256;
					break;
				}
				switch (lineJoin)
				{
				case LineJoin.Bevel:
					style |= 4096;
					break;
				case LineJoin.Miter:
				case LineJoin.MiterClipped:
					style |= 8192;
					break;
				}
			}
			Hl logBrush = default(Hl);
			logBrush.y = ColorConverter.fB(color.ToArgb());
			logBrush.Q = 0;
			logBrush.I = 0;
			IntPtr penHandle = NativeGdi.c(style, penWidth, ref logBrush, 0, IntPtr.Zero);
			handle = new RefCountedHandle(penHandle);
			handle.AddRef();
			handleScale = scale;
			return handle;
		}

        public override int GetHashCode()
		{
			return hashCode;
		}

        /// <summary>
        /// Compares only the five settings that SetValues hashes, so refCount, handle and owner do
        /// not affect table lookup.
        /// </summary>
        public override bool Equals(object obj)
		{
			if (obj != null && obj.GetType() == typeof(SharedPenState))
			{
				SharedPenState other = (SharedPenState)obj;
				return color == other.color && width == other.width && startCap == other.startCap && lineJoin == other.lineJoin && dashStyle == other.dashStyle;
			}
			return false;
		}
    }
}
