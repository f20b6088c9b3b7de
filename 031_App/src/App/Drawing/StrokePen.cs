/*
 * Mutable pen over an interned SharedPenState: each setter swaps in the state for the new
 * settings, so pens with equal settings share one state and one native pen. Clone shares the
 * current state with an added reference. Dispose or the finalizer gives the pen's reference back.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;



namespace App.Drawing
{
    public class StrokePen : ICloneable, IDisposable
    {
        private SharedPenState state;

        /// <summary>
        /// The state comes from another pen, so a reference is added here; the public constructors
        /// already get one from Intern.
        /// </summary>
        private StrokePen(SharedPenState sharedState)
		{
			state = sharedState;
			sharedState.AddRef();
		}

        public StrokePen(Color color)
		{
			state = SharedPenState.Intern(color, 1f, LineCap.Flat, LineJoin.Miter, DashStyle.Solid);
		}

        public StrokePen(Color color, float width)
		{
			state = SharedPenState.Intern(color, width, LineCap.Flat, LineJoin.Miter, DashStyle.Solid);
		}

        /// <summary>
        /// The caller must release the returned handle reference.
        /// </summary>
        internal RefCountedHandle GetHandle(float scale, bool allowCosmetic)
		{
			return state.CreateHandle(scale, allowCosmetic);
		}

        public Color Color
		{
			get
			{
				return state.GetColor();
			}
			set
			{
				state = state.WithColor(value);
			}
		}

        public float Width
		{
			get
			{
				return state.GetWidth();
			}
			set
			{
				state = state.WithWidth(value);
			}
		}

        public LineCap StartCap
		{
			get
			{
				return state.GetStartCap();
			}
			set
			{
				state = state.WithStartCap(value);
			}
		}

        /// <summary>
        /// Reads and writes the same single cap as StartCap, so setting either one changes both.
        /// </summary>
        public LineCap EndCap
		{
			get
			{
				return state.GetStartCap();
			}
			set
			{
				state = state.WithStartCap(value);
			}
		}

        public LineJoin LineJoin
		{
			get
			{
				return state.GetLineJoin();
			}
			set
			{
				state = state.WithLineJoin(value);
			}
		}

        public DashStyle DashStyle
		{
			get
			{
				return state.GetDashStyle();
			}
			set
			{
				state = state.WithDashStyle(value);
			}
		}

        private void Dispose(bool disposing)
		{
			// Runs from both Dispose and the finalizer; the state is cleared once released, so a
			// second Dispose or a later finalizer releases nothing more.
			if (state != null)
			{
				SharedPenState.Release(state);
				state = null;
			}
		}

        public void Dispose()
		{
			Dispose(true);
			// Suppressed since the reference is already released.
			System.GC.SuppressFinalize(this);
		}

        public object Clone()
		{
			return new StrokePen(state);
		}

        ~StrokePen()
		{
			Dispose(false);
		}
    }
}
