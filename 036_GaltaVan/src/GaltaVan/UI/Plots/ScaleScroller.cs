/*
 * Implements a scroll-bar-like control that reports panning and rescaling as events instead of
 * holding a scroll value. Dragging the middle box pans, and dragging the grip arrows on either
 * side of it rescales. Each pointer position along the scroll axis is measured from m_xMiddle and
 * mapped through exponential curves into scroll units, so the value changes faster the further the
 * pointer is from the centre. InitInitialValues rebuilds the layout in a fixed order: middle and
 * rest width, then curve coefficients, then part positions. It runs on resize, press, release and
 * ActiveEnd changes, so the box snaps back to its rest layout after every gesture. A press picks
 * the part in m_pressedPart; moves recompute m_scrollerPositions (also used by OnPaint) and raise
 * Scroll or RelativeRangeChange; a timer keeps scrolling while an end arrow or shaft is held.
 */
using System;
using GaltaVan.Diagnostics;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using GaltaVan;
using GaltaVan.WinInterop;
using Gdi = GaltaVan.WinInterop.Gdi.UnsafeNativeMethods;
using User = GaltaVan.WinInterop.User.UnsafeNativeMethods;
using POINT = GaltaVan.WinInterop.Gdi.POINT;
using Keys = System.Windows.Forms.Keys;
using Timer = System.Windows.Forms.Timer;
using GaltaVan.Drawing;
using GaltaVan.Util;

namespace GaltaVan.UI.Plots {
    public class ScaleScroller : Control {
		#region Nested types

		/// <summary>
		/// Parts in the order they occupy along the scroll axis, from coordinate 0 upward; None
		/// means nothing is held or the press fell on a part the active end does not allow.
		/// </summary>
		private enum ScrollerPart {
			None = 0,
			LowArrow,
			LowResizeArrow,
			LowShaft,
			ScrollBox,
			HighShaft,
			HighResizeArrow,
			HighArrow
		}

		/// <summary>
		/// Pixel boundaries along the scroll axis, measured from the client origin. The shafts and
		/// the scroll box are the gaps between these pairs, and a pair with start equal to end is a
		/// collapsed part that is neither drawn nor hit.
		/// </summary>
		private class ScrollerPositions {
			internal int m_lowArrowStart;
			internal int m_lowArrowEnd;
			internal int m_lowResizeArrowStart;
			internal int m_lowResizeArrowEnd;
			internal int m_highResizeArrowStart;
			internal int m_highResizeArrowEnd;
			internal int m_highArrowStart;
			internal int m_highArrowEnd;
		}
		#endregion

		#region Non-public fields, constants and properties

		/// <summary>
		/// Which end(s) of the box the user may move. Both also enables the end arrows, the shafts
		/// and dragging the box itself.
		/// </summary>
		private ScaleEnd m_activeEnd = ScaleEnd.Both;

		/// <summary>
		/// Span in scroll units covered by the box at rest. The curves map the rest width
		/// m_xInitialRange onto exactly this span.
		/// </summary>
		private double m_tRange = 1;

		/// <summary>
		/// Across the rest width, the slope of the CT_LOW/CT_HIGH curves grows by this factor;
		/// m_resizeBase plays the same role for the two resize curves.
		/// </summary>
		private double m_base = 3.5;
		private double m_resizeBase = 3.5;
		/// <summary>
		/// Coefficients of t = c0 * exp(c1 * x) + c2, one entry per curve index
		/// CT_LOW..CT_RESIZE_BOTH, filled by CalcCoefficients.
		/// </summary>
		private double[] m_c0 = new double[SCROLLER_CURVE_TYPES];
		private double[] m_c1 = new double[SCROLLER_CURVE_TYPES];
		private double[] m_c2 = new double[SCROLLER_CURVE_TYPES];

		private ScrollerPositions m_scrollerPositions = new ScrollerPositions();
		/// <summary>
		/// Result of a resize drag, in scroll units around the box centre; InitInitialValues resets
		/// it to (-0.5, 0.5).
		/// </summary>
		private Range m_relativeRange = new Range();

		private ScrollDirection m_scrollDirection = ScrollDirection.Horizontal;

		private Timer m_timer;

		private ScrollerPart m_pressedPart = ScrollerPart.None;
		/// <summary>
		/// Distance from the press point to the edge being dragged (box centre, low grip end or
		/// high grip start), so the part keeps its grab point while the pointer moves.
		/// </summary>
		private int m_mouseScrollOffset;

		/// <summary>
		/// Pixel coordinate of the curve origin (x = 0), the rest width of the box in pixels, the
		/// scroll value of the box centre during a drag, and the exponent scale for the resize
		/// curves when only one end is active.
		/// </summary>
		private double m_xMiddle;
		private double m_xInitialRange;
		private double m_tMiddle;
		private double m_rangeMultiplier;

		/// <summary>
		/// Absolute scroll position last reported through ScrollTo; reset to 0 by
		/// InitInitialValues, so each gesture starts counting from zero.
		/// </summary>
		private double m_lastScrollPosition;

		/// <summary>
		/// End passed to ManualScaling and ManualScaleEnd: Low or High for a plain grip drag, Both
		/// for the box, the arrows, the shafts or a Shift grip drag.
		/// </summary>
		private ScaleEnd m_scaledScrollEnd;

		private int m_arrowScrollStartTickCount;

		/// <summary>
		/// Steps are in scroll units, and the speeds are scroll units per elapsed millisecond once
		/// the 500 ms start wait has passed.
		/// </summary>
		private double m_arrowFirstScrollStep = 0.05;
		private double m_arrowScrollSpeed = 0.001;
		private double m_shaftScrollSpeed = 0.02;
		private int m_arrowScrollStartWaitTime = 500;

		private const int SCROLLER_CURVE_TYPES = 4;

		/// <summary>
		/// Indices into the coefficient arrays: pan curves for the low and high halves, and resize
		/// curves for one-sided and Shift (symmetric) resizing.
		/// </summary>
		private const int CT_LOW = 0;
		private const int CT_HIGH = 1;
		private const int CT_RESIZE = 2;
		private const int CT_RESIZE_BOTH = 3;

		private const int ScrollTimerFrequency = 50;
		#endregion

		[Category("Action")]
		public event ScaleScrollEventHandler Scroll;
		[Category("Action")]
		public event ManualScaleEventHandler ManualScaling;
		[Category("Action")]
		public event ManualScaleEventHandler ManualScaleEnd;

		[Category("Action")]
		public event EventHandler ResetRelativeRange;
		[Category("Action")]
		public event EventHandler ManualScaleBegin;

		[Category("Action")]
		public event RangeChangeEventHandler RelativeRangeChange;

		/// <summary>
		/// Opaque means no background is erased, so OnPaint must cover every pixel itself;
		/// ResizeRedraw repaints the whole control after a size change.
		/// </summary>
		public ScaleScroller() : base() {
			SetStyle(ControlStyles.Opaque, true);
			SetStyle(ControlStyles.ResizeRedraw, true);
			this.Cursor = Cursors.Arrow;
			this.m_timer = new Timer();
			// NOTE: Due to the way that the timer fires in managed code,
			// we can't use the timer interval for the automatic scrolling.
			// Instead, we calculate the scrolling manually in the timer's
			// event handler, and for the time we use in the calculations to
			// correspond with the correct time.
			this.m_timer.Interval = 20;
			// The timer runs only between OnMouseDown and OnMouseUp.
			this.m_timer.Enabled = false;
			this.m_timer.Tick += new EventHandler(timer_timer);
		}

		#region Properties

		[Category("Appearance"), DefaultValue(ScaleEnd.Both), Description("Defines end of the scroller that is active.")]
		public ScaleEnd ActiveEnd {
			get { return this.m_activeEnd; }
			// Changing the active end moves the box centre and the rest width, so the whole layout
			// is rebuilt and repainted.
			set {
				if (this.m_activeEnd != value) {
					this.m_activeEnd = value;
					this.InitInitialValues(false, 0);
					this.Invalidate();
				}
			}
		}

		[Category("Appearance")]
		public ScrollDirection ScrollDirection {
			get { return this.m_scrollDirection; }
			set { this.m_scrollDirection = value; }
		}
		#endregion

		#region Non-public methods

		protected virtual void OnScroll(ScaleScrollEventArgs e) {
			if (this.Scroll != null) {
				this.Scroll(this, e);
			}
		}

		protected virtual void OnManualScaleEnd(ManualScaleEventArgs e) {
			if (this.ManualScaleEnd != null) {
				this.ManualScaleEnd(this, e);
			}
		}

		protected void OnManualScaling(ManualScaleEventArgs e) {
			if (this.ManualScaling != null) {
				this.ManualScaling(this, e);
			}
		}

		protected void OnResetRelativeRange(EventArgs e) {
			if (this.ResetRelativeRange != null) {
				this.ResetRelativeRange(this, e);
			}
		}

		protected void OnManualScaleBegin(EventArgs e) {
			if (this.ManualScaleBegin != null) {
				this.ManualScaleBegin(this, e);
			}
		}

		protected void OnRelativeRangeChange(RangeChangeEventArgs e) {
			if (this.RelativeRangeChange != null) {
				this.RelativeRangeChange(this, e);
			}
		}

		/// <summary>
		/// Distance from the arrow's edge to the back of the triangle; for len 15 this is 7 * 15 /
		/// 12 - 1 = 7, and CalcArrowSize gives a half-height of 5.
		/// </summary>
		private static int CalcArrowBack(int x) {
			return 7 * x / 12 - 1;
		}

		private static int CalcArrowSize(int x) {
			return x / 3;
		}

		/// <summary>
		/// Rounds x / 4.5 to the nearest integer; for a 300-pixel control with 17-pixel arrows,
		/// (300 - 34) / 4.5 = 59.1, which gives a rest width of 59.
		/// </summary>
		private static int CalcPlotScrollXRange(int x) {
			return (int)(x / 4.5 + 0.5);
		}

		/// <summary>
		/// Maps a pixel offset from m_xMiddle to scroll units on the chosen curve.
		/// </summary>
		private double CalculateT(double x, int type) {
			return this.m_c0[type] * Math.Exp(this.m_c1[type] * x) + this.m_c2[type];
		}

		/// <summary>
		/// Inverse of CalculateT on the same curve; it is defined only where (t - c2) / c0 is
		/// positive.
		/// </summary>
		private double CalculateX(double t, int type) {
			return Math.Log((t - this.m_c2[type]) / this.m_c0[type]) / this.m_c1[type];
		}

		/// <summary>
		/// Reads m_xInitialRange, m_tRange and m_rangeMultiplier, so InitXMiddleNInitialRange must
		/// run first.
		/// </summary>
		private void CalcCoefficients() {
			// For CT_HIGH, exp(c1 * xInitialRange) equals m_base, and c0 makes T(range/2) -
			// T(-range/2) equal m_tRange. With base 3.5 and tRange 1, exp(c1 * range/2) is about
			// 1.871, so c0 = 1 / (1.871 - 0.535) ≈ 0.748. Setting c2 = -c0 puts T(0) at 0.
			this.m_c1[CT_HIGH] = Math.Log(this.m_base) / this.m_xInitialRange;
			this.m_c0[CT_HIGH] = this.m_tRange / (Math.Exp(this.m_c1[CT_HIGH] * this.m_xInitialRange / 2) -
				Math.Exp(-this.m_c1[CT_HIGH] * this.m_xInitialRange / 2));
			this.m_c2[CT_HIGH] = -this.m_c0[CT_HIGH];

			// The resulting CT_LOW curve is the point mirror of CT_HIGH, with T_low(x) =
			// -T_high(-x). Together they form one curve through the origin, steepening away from
			// the centre on both sides.
			this.m_c1[CT_LOW] = -this.m_c1[CT_HIGH];
			this.m_c0[CT_LOW] = -this.m_tRange / (Math.Exp(-this.m_c1[CT_LOW] * this.m_xInitialRange / 2) -
				Math.Exp(this.m_c1[CT_LOW] * this.m_xInitialRange / 2));
			this.m_c2[CT_LOW] = -this.m_c0[CT_LOW];

			// The resize exponent is scaled by m_rangeMultiplier, which is 1 when both ends are
			// active.
			this.m_c1[CT_RESIZE] = Math.Log(this.m_resizeBase) / this.m_xInitialRange;
			this.m_c1[CT_RESIZE] *= this.m_rangeMultiplier;
			this.m_c0[CT_RESIZE] = this.m_tRange /
				(Math.Exp(this.m_c1[CT_RESIZE] * this.m_xInitialRange / 2) -
				Math.Exp(-this.m_c1[CT_RESIZE] * this.m_xInitialRange / 2));
			// Chosen so that T(-range/2) = -tRange/2 and T(range/2) = tRange/2; a grip left at its
			// rest position therefore yields a relative end of ±0.5.
			this.m_c2[CT_RESIZE] = -this.m_tRange / 2 -
				this.m_c0[CT_RESIZE] * Math.Exp(-this.m_c1[CT_RESIZE] * this.m_xInitialRange / 2);

			this.m_c1[CT_RESIZE_BOTH] = this.m_c1[CT_RESIZE];
			// The symmetric curve starts at T(0) = 0 and reaches tRange/2 at range/2, so a
			// half-width of x gives the range (-T(x), T(x)).
			this.m_c0[CT_RESIZE_BOTH] = this.m_tRange / (2 * (Math.Exp(this.m_c1[CT_RESIZE_BOTH] * this.m_xInitialRange / 2) - 1));
			this.m_c2[CT_RESIZE_BOTH] = -this.m_c0[CT_RESIZE_BOTH];
		}

		private int GetStripeSize(int nStripes) {
			return nStripes * 4;
		}

		/// <summary>
		/// Width of a grip arrow: a system scroll arrow plus two 4-pixel stripes and four borders.
		/// With a 1-pixel border and 17-pixel arrows this is 29.
		/// </summary>
		private int GetResizeArrowSize() {
			if (this.m_scrollDirection == ScrollDirection.Horizontal) {
				return 4 * SystemInformation.BorderSize.Width + GetStripeSize(2) +
					SystemInformation.HorizontalScrollBarArrowWidth;
			} else {
				return 4 * SystemInformation.BorderSize.Height + GetStripeSize(2) +
					SystemInformation.VerticalScrollBarArrowHeight;
			}
		}

		/// <summary>
		/// Recomputes every boundary in m_scrollerPositions from the client size, the active end
		/// and, while the box or a grip is held, the pointer coordinate pos (already corrected by
		/// m_mouseScrollOffset). Resize drags also update m_relativeRange, and box drags update
		/// m_tMiddle. The grip cases read the opposite grip's boundary left by the previous call.
		/// </summary>
		private void CalcScrollPositions(bool bothEnds, int pos) {
			Rectangle clientRect = this.ClientRectangle;
			int resizeArrowSize;

			int arrowWidth = SystemInformation.HorizontalScrollBarArrowWidth;
			int arrowHeight = SystemInformation.VerticalScrollBarArrowHeight;

			Size borderSize = SystemInformation.BorderSize;
			int borderWidth = borderSize.Width;
			int borderHeight = borderSize.Height;

			// With both ends active, system-sized arrows sit at each end. Otherwise both arrows
			// collapse to zero width at the control edges.
			if (this.m_activeEnd == ScaleEnd.Both) {
				if (this.m_scrollDirection == ScrollDirection.Horizontal) {
					this.m_scrollerPositions.m_lowArrowStart = 0;
					this.m_scrollerPositions.m_lowArrowEnd = arrowWidth;
					this.m_scrollerPositions.m_highArrowEnd = clientRect.Width;
					this.m_scrollerPositions.m_highArrowStart = this.m_scrollerPositions.m_highArrowEnd - arrowWidth;
					resizeArrowSize = 4 * borderWidth + GetStripeSize(2) + arrowWidth;
				} else {
					this.m_scrollerPositions.m_lowArrowStart = 0;
					this.m_scrollerPositions.m_lowArrowEnd = arrowHeight;
					this.m_scrollerPositions.m_highArrowEnd = clientRect.Height;
					this.m_scrollerPositions.m_highArrowStart = this.m_scrollerPositions.m_highArrowEnd - arrowHeight;
					resizeArrowSize = 4 * borderHeight + GetStripeSize(2) + arrowHeight;
				}
			} else {
				int length = m_scrollDirection == ScrollDirection.Horizontal ? clientRect.Width : clientRect.Height;
				m_scrollerPositions.m_lowArrowStart = 0;
				m_scrollerPositions.m_lowArrowEnd = 0;
				m_scrollerPositions.m_highArrowEnd = length;
				m_scrollerPositions.m_highArrowStart = length;
				if (m_scrollDirection == ScrollDirection.Horizontal) {
					resizeArrowSize = 4 * borderWidth + GetStripeSize(2) + arrowWidth;
				} else {
					resizeArrowSize = 4 * borderHeight + GetStripeSize(2) + arrowHeight;
				}
			}

			// Rest layout: box edges at ±range/2 around the middle and centre value 0. This is
			// used when nothing is held and for arrow or shaft presses.
			double low = -this.m_xInitialRange / 2;
			double high = this.m_xInitialRange / 2;
			m_tMiddle = 0;

			switch (m_pressedPart) {
				// The box keeps a span of exactly m_tRange in scroll units, so in pixels it
				// shrinks as it moves away from the centre, where the curve is steeper.
				case ScrollerPart.ScrollBox: {
							int type;
							// Calculate tMidlle
							double x = (pos - this.m_xMiddle);
							if (x < 0) {
								type = CT_LOW;
							} else {
								type = CT_HIGH;
							}
							m_tMiddle = CalculateT(x, type);

							// Initial guess for the pixel width: the x distance between centre ±
							// tRange/2 on the curve.
							double dx = this.CalculateX(this.m_tMiddle + this.m_tRange / 2, type) - this.CalculateX(this.m_tMiddle - this.m_tRange / 2, type);
							// Allow 30 iterations.
							for (int i = 0; i < 30; i++) {
								double tHigh = this.CalculateT(x + dx / 2, type);
								double tLow = this.CalculateT(x - dx / 2, type);
								double dt = tHigh - tLow;

								// Each pass measures the scroll span dt actually covered by a box
								// of width dx centred on x, and scales dx by tRange / dt toward a
								// span of m_tRange; 30 passes are made regardless.
								dx /= dt / this.m_tRange;
							}

							// CalculateX(m_tMiddle) returns x, so the box is centred on the
							// pointer offset.
							low = CalculateX(this.m_tMiddle, type) - dx / 2;
							high = low + dx;
							// If the box would overlap the end arrow, its outer edge is pinned at
							// the arrow. The centre value and inner edge are then recomputed from
							// that edge so the span stays m_tRange.
							if (type == CT_HIGH) {
								if (high + this.m_xMiddle > this.m_scrollerPositions.m_highArrowStart) {
									high = m_scrollerPositions.m_highArrowStart - this.m_xMiddle;
									double t = this.CalculateT(high, type);
									this.m_tMiddle = t - this.m_tRange / 2;
									low = this.CalculateX(t - this.m_tRange, type);
								}
							} else {
								if (low + this.m_xMiddle < this.m_scrollerPositions.m_lowArrowEnd) {
									low = this.m_scrollerPositions.m_lowArrowEnd - this.m_xMiddle;
									double t = this.CalculateT(low, type);
									this.m_tMiddle = t + this.m_tRange / 2;
									high = this.CalculateX(t + this.m_tRange, type);
								}
							}
						}
						break;
					// The low grip's end follows the pointer but never enters the space needed for
					// the grip beside the low arrow.
					case ScrollerPart.LowResizeArrow:
						low = pos - m_xMiddle;
						low = Math.Max(low, this.m_scrollerPositions.m_lowArrowEnd + resizeArrowSize - m_xMiddle);
						// With Shift, both edges move symmetrically: the half-width is at least
						// two borders, and the opposite edge mirrors this one.
						if (bothEnds) {
							if (m_scrollDirection == ScrollDirection.Horizontal) {
								low = Math.Min(-2 * borderWidth, low);
								m_relativeRange.From = -CalculateT(-low, CT_RESIZE_BOTH);
								m_relativeRange.To = -m_relativeRange.From;
							} else {
								low = Math.Min(-2 * borderHeight, low);
								m_relativeRange.To = CalculateT(-low, CT_RESIZE_BOTH);
								m_relativeRange.From = -m_relativeRange.To;
							}
							high = -low;
						} else {
							// One-sided: the edge stops 4 borders short of the high grip.
							// Horizontally this end sets From and To stays at the rest value 0.5;
							// vertically the roles swap, matching the sign flip ScrollTo applies
							// to vertical scrolling.
							if (m_scrollDirection == ScrollDirection.Horizontal) {
								low = Math.Min(m_scrollerPositions.m_highResizeArrowStart - 4 * borderWidth - m_xMiddle,
									low);
								m_relativeRange.From = -CalculateT(-low, CT_RESIZE);
								m_relativeRange.To = 0.5;
							} else {
								low = Math.Min(m_scrollerPositions.m_highResizeArrowStart - 4 * borderHeight - m_xMiddle,
									low);
								m_relativeRange.To = CalculateT(-low, CT_RESIZE);
								m_relativeRange.From = -0.5;
							}
						}
						break;
					// Mirror of the low grip case: the high edge is kept clear of the space for
					// the grip beside the high arrow, and the Shift and one-sided branches follow
					// the same rules with the ends exchanged.
					case ScrollerPart.HighResizeArrow:
						high = pos - m_xMiddle;
						high = Math.Min(high, this.m_scrollerPositions.m_highArrowStart - resizeArrowSize - m_xMiddle);
						if (bothEnds) {
							if (m_scrollDirection == ScrollDirection.Horizontal) {
								high = Math.Max(2 * borderWidth, high);
								m_relativeRange.To = CalculateT(high, CT_RESIZE_BOTH);
								m_relativeRange.From = -m_relativeRange.To;
							} else {
								high = Math.Max(2 * borderHeight, high);
								m_relativeRange.From = -CalculateT(high, CT_RESIZE_BOTH);
								m_relativeRange.To = -m_relativeRange.From;
							}
							low = -high;
						} else {
							if (m_scrollDirection == ScrollDirection.Horizontal) {
								high = Math.Max(this.m_scrollerPositions.m_lowResizeArrowEnd + 4 * borderWidth - m_xMiddle, high);
								m_relativeRange.To = CalculateT(high, CT_RESIZE);
								m_relativeRange.From = -0.5;
							} else {
								high = Math.Max(this.m_scrollerPositions.m_lowResizeArrowEnd + 4 * borderHeight - m_xMiddle, high);
								m_relativeRange.From = -CalculateT(high, CT_RESIZE);
								m_relativeRange.To = 0.5;
							}
						}
						break;
			}

			// Only the active end(s) take the computed edges. The grip sits outside the box edge,
			// ending at low and starting at high, and coordinates are truncated to whole pixels.
			if (m_activeEnd == ScaleEnd.Both || m_activeEnd == ScaleEnd.Low) {
				this.m_scrollerPositions.m_lowResizeArrowEnd = (int)(low + m_xMiddle);
				this.m_scrollerPositions.m_lowResizeArrowStart = this.m_scrollerPositions.m_lowResizeArrowEnd - resizeArrowSize;
			}
			if (this.m_activeEnd == ScaleEnd.Both || m_activeEnd == ScaleEnd.High) {
				this.m_scrollerPositions.m_highResizeArrowStart = (int)(high + m_xMiddle);
				this.m_scrollerPositions.m_highResizeArrowEnd = this.m_scrollerPositions.m_highResizeArrowStart + resizeArrowSize;
			}

			// An inactive end's grip collapses to zero width against its end arrow, so it is
			// neither painted nor hit.
			if (this.m_activeEnd == ScaleEnd.Low) {
				this.m_scrollerPositions.m_highResizeArrowStart = this.m_scrollerPositions.m_highArrowStart;
				this.m_scrollerPositions.m_highResizeArrowEnd = this.m_scrollerPositions.m_highArrowStart;
			}
			if (this.m_activeEnd == ScaleEnd.High) {
				this.m_scrollerPositions.m_lowResizeArrowStart = this.m_scrollerPositions.m_lowArrowEnd;
				this.m_scrollerPositions.m_lowResizeArrowEnd = this.m_scrollerPositions.m_lowArrowEnd;
			}
			// If a grip would spill past its end arrow, as in a control too small for the layout,
			// both grips are collapsed to zero width.
			if (this.m_scrollerPositions.m_lowResizeArrowStart < this.m_scrollerPositions.m_lowArrowEnd ||
				this.m_scrollerPositions.m_highResizeArrowEnd > this.m_scrollerPositions.m_highArrowStart) {
				this.m_scrollerPositions.m_lowResizeArrowStart = this.m_scrollerPositions.m_lowResizeArrowEnd;
				this.m_scrollerPositions.m_highResizeArrowEnd = this.m_scrollerPositions.m_highResizeArrowStart;
			}
		}

		/// <summary>
		/// Rest width of the box in pixels: about a 4.5th of the space between the end arrows when
		/// both ends are active, or half the control length for a single end.
		/// </summary>
		private int GetInitialRange(ScaleEnd activeEnd) {
			Rectangle clientRect = this.ClientRectangle;

			int arrowWidth = SystemInformation.HorizontalScrollBarArrowWidth;
			int arrowHeight = SystemInformation.VerticalScrollBarArrowHeight;
			int width;
			if (this.m_scrollDirection == ScrollDirection.Horizontal) {
				width = clientRect.Width;
				if (activeEnd == ScaleEnd.Both) {
					return CalcPlotScrollXRange(width - 2 * arrowWidth);
				} else {
					return width / 2;
				}
			} else {
				int height = clientRect.Height;
				if (activeEnd == ScaleEnd.Both) {
					return CalcPlotScrollXRange(height - 2 * arrowHeight);
				} else {
					return height / 2;
				}
			}
		}

		/// <summary>
		/// Sets the curve origin and rest width. For Both the origin is the control centre. For Low
		/// the box rests against the high edge, and for High against the low edge, each half a rest
		/// width in from that edge.
		/// </summary>
		protected void InitXMiddleNInitialRange() {
			Rectangle clientRect = this.ClientRectangle;

			this.m_xInitialRange = GetInitialRange(this.m_activeEnd);
			if (this.m_scrollDirection == ScrollDirection.Horizontal) {
				if (this.m_activeEnd == ScaleEnd.Both) {
					this.m_xMiddle = clientRect.X + clientRect.Width / 2.0;
				} else if (this.m_activeEnd == ScaleEnd.Low) {
					this.m_xMiddle = clientRect.X + clientRect.Width - this.m_xInitialRange / 2.0;
				} else if (this.m_activeEnd == ScaleEnd.High) {
					this.m_xMiddle = clientRect.X + this.m_xInitialRange / 2.0;
				}
			} else {
				if (this.m_activeEnd == ScaleEnd.Both) {
					this.m_xMiddle = clientRect.Y + clientRect.Height / 2.0;
				} else if (this.m_activeEnd == ScaleEnd.Low) {
					this.m_xMiddle = clientRect.Y + clientRect.Height - this.m_xInitialRange / 2.0;
				} else if (this.m_activeEnd == ScaleEnd.High) {
					this.m_xMiddle = clientRect.Y + this.m_xInitialRange / 2.0;
				}
			}

			// For a single end, the resize exponent is scaled by how much larger the one-sided
			// pixels-per-range ratio is than the two-sided one.
			if (this.m_activeEnd == ScaleEnd.Both) {
				this.m_rangeMultiplier = 1;
			} else {
				double bothEndsXRange = GetInitialRange(ScaleEnd.Both);
				double bothTRange;

				int resizeArrowSize = GetResizeArrowSize();
				if (this.m_scrollDirection == ScrollDirection.Horizontal) {
					bothTRange = clientRect.Width - 2 * resizeArrowSize - 2 * SystemInformation.HorizontalScrollBarArrowWidth;
				} else {
					bothTRange = clientRect.Height - 2 * resizeArrowSize - 2 * SystemInformation.VerticalScrollBarArrowHeight;
				}
				double range;
				if (this.m_scrollDirection == ScrollDirection.Horizontal) {
					range = clientRect.Width - resizeArrowSize;
				} else {
					range = clientRect.Height - resizeArrowSize;
				}
				// Example with a 300-pixel control, 1-pixel border and 17-pixel arrows: rest width
				// 150, grip 29, range 271, two-sided width 59, two-sided track 208. The multiplier
				// is (150 / 271) / (59 / 208) ≈ 1.95.
				this.m_rangeMultiplier = this.m_xInitialRange / range / (bothEndsXRange / bothTRange);
			}
		}

		/// <summary>
		/// Order matters: the coefficients need the middle and rest width, and the positions need
		/// the coefficients. The reported position and relative range are also reset here, so every
		/// caller restarts the gesture bookkeeping.
		/// </summary>
		private void InitInitialValues(bool bothEnds, int pos) {
			this.InitXMiddleNInitialRange();
			this.CalcCoefficients();

			this.m_lastScrollPosition = 0;
			m_relativeRange = new Range(-0.5, 0.5);
			this.CalcScrollPositions(bothEnds, pos);
		}

		/// <summary>
		/// pos is an absolute scroll value since the last reset. Only the difference from the
		/// previous call is sent, negated for vertical direction, and m_lastScrollPosition always
		/// ends up equal to pos. Example: last 0.2, pos 0.5 gives a vertical event of -0.3, and
		/// last becomes 0.5.
		/// </summary>
		private void ScrollTo(double pos) {
			double scrollDiff = pos - m_lastScrollPosition;
			if (this.m_scrollDirection == ScrollDirection.Vertical) {
				scrollDiff = -scrollDiff;
			}

			this.OnScroll(new ScaleScrollEventArgs(scrollDiff));

			if (this.m_scrollDirection == ScrollDirection.Horizontal) {
				this.m_lastScrollPosition += scrollDiff;
			} else {
				this.m_lastScrollPosition -= scrollDiff;
			}
		}

		/// <summary>
		/// Draws nStripes grip stripes 4 pixels apart, each a light line followed by two dark
		/// lines, running across the scroll axis for size pixels; this matches the 4 pixels per
		/// stripe in GetStripeSize.
		/// </summary>
		private void DrawStripes(Graphics g, int x, int y, int size, int nStripes) {
			for (int i = 0; i < nStripes; i++) {
				if (this.m_scrollDirection == ScrollDirection.Horizontal) {
					g.DrawLine(SystemPens.ControlLightLight, x + i * 4, y, x + i * 4, y + size);
				} else {
					g.DrawLine(SystemPens.ControlLightLight, x, y + i * 4, x + size, y + i * 4);
				}
			}
			for (int i = 0; i < nStripes; i++) {
				if (this.m_scrollDirection == ScrollDirection.Horizontal) {
					g.DrawLine(SystemPens.ControlDark, x + i * 4 + 1, y, x + i * 4 + 1, y + size);
					g.DrawLine(SystemPens.ControlDark, x + i * 4 + 2, y, x + i * 4 + 2, y + size);
				} else {
					g.DrawLine(SystemPens.ControlDark, x, y + i * 4 + 1, x + size, y + i * 4 + 1);
					g.DrawLine(SystemPens.ControlDark, x, y + i * 4 + 2, x + size, y + i * 4 + 2);
				}
			}
		}

		/// <summary>
		/// Uses the system scroll button when rect has exactly the system scroll-arrow size.
		/// Otherwise it draws a plain button with a filled triangle sized from the rect minus its
		/// borders, which is the path the wider grip arrows take.
		/// </summary>
		private void DrawArrow(Graphics g, Rectangle rect, ArrowDirection arrow, bool pressed) {
			bool modernLook;
			int arrowWidth = SystemInformation.HorizontalScrollBarArrowWidth;
			int arrowHeight = SystemInformation.HorizontalScrollBarHeight;
			int sbWidth = SystemInformation.VerticalScrollBarWidth;
			int sbHeight = SystemInformation.VerticalScrollBarArrowHeight;

			Size borderSize = SystemInformation.BorderSize;
			int borderWidth = borderSize.Width;
			int borderHeight = borderSize.Height;

			if (this.m_scrollDirection == ScrollDirection.Horizontal) {
				modernLook = (arrowWidth == rect.Width && arrowHeight == rect.Height);
			} else {
				modernLook = sbWidth == rect.Width && sbHeight == rect.Height;
			}

			if (modernLook) {
				ScrollButton sb = ScrollButton.Up;
				switch (arrow) {
					case ArrowDirection.Left:
						sb = ScrollButton.Left;
						break;
					case ArrowDirection.Right:
						sb = ScrollButton.Right;
						break;
					case ArrowDirection.Up:
						sb = ScrollButton.Up;
						break;
					case ArrowDirection.Down:
						sb = ScrollButton.Down;
						break;
				}
				// A pressed system arrow is drawn flat rather than pushed.
				ControlPaint.DrawScrollButton(g, rect, sb, pressed ? ButtonState.Flat : ButtonState.Normal);
			} else {
				ControlPaint.DrawButton(g, rect, pressed ? ButtonState.Pushed : ButtonState.Normal);
				rect.Inflate(-borderWidth, -borderHeight);

				int len;
				if (arrow == ArrowDirection.Left || arrow == ArrowDirection.Right) {
					len = rect.Height;
				} else {
					len = rect.Width;
				}
				// The triangle's tip and back are placed from the inner length: half-height len /
				// 3, and back CalcArrowBack(len) pixels from the leading edge.
				int arrowSize = CalcArrowSize(len);
				Point[] points = new Point[3];
				switch (arrow) {
					case ArrowDirection.Left:
						points[0] = new Point(rect.X + CalcArrowBack(len), rect.Y + rect.Height / 2 - arrowSize - 1);
						points[1] = new Point(points[0].X - arrowSize, points[0].Y + arrowSize);
						points[2] = new Point(points[0].X, points[0].Y + 2 * arrowSize);
						break;
					case ArrowDirection.Right:
						points[0] = new Point(rect.Right - CalcArrowBack(len), rect.Y + rect.Height / 2 - arrowSize - 1);
						points[1] = new Point(points[0].X + arrowSize, points[0].Y + arrowSize);
						points[2] = new Point(points[0].X, points[0].Y + 2 * arrowSize);
						break;
					case ArrowDirection.Up:
						points[0] = new Point(rect.X + rect.Width / 2 - arrowSize - 1, rect.Y + CalcArrowBack(len));
						points[1] = new Point(points[0].X + arrowSize, points[0].Y - arrowSize);
						points[2] = new Point(points[0].X + 2 * arrowSize, points[0].Y);
						break;
					case ArrowDirection.Down:
						points[0] = new Point(rect.X + rect.Width / 2 - arrowSize - 1, rect.Bottom - CalcArrowBack(len));
						points[1] = new Point(points[0].X + arrowSize, points[0].Y + arrowSize);
						points[2] = new Point(points[0].X + 2 * arrowSize, points[0].Y);
						break;
				}

				// The pressed custom arrow shifts its triangle one pixel right and down.
				if (pressed) {
					for (int i = 0; i < 3; i++) {
						points[i].X += 1;
						points[i].Y += 1;
					}
				}
				g.FillPolygon(SystemBrushes.ControlText, points);
				rect.Inflate(borderWidth, borderHeight);
			}
		}

		/// <summary>
		/// The box spans from the low grip's end to the high grip's start, across the full control
		/// thickness. In two-ended mode a raised 24-pixel grip panel with four stripes is drawn at
		/// its centre, but only when the box is longer than 24 pixels.
		/// </summary>
		private void DrawScrollBox(Graphics g, Rectangle clientRect) {
			Rectangle rect = new Rectangle();
			int a;
			int sSize;

			Size borderSize = SystemInformation.BorderSize;
			int borderWidth = borderSize.Width;
			int borderHeight = borderSize.Height;

			if (this.m_scrollDirection == ScrollDirection.Horizontal) {
				rect.X = this.m_scrollerPositions.m_lowResizeArrowEnd;
				rect.Y = clientRect.Y;
				rect.Width = this.m_scrollerPositions.m_highResizeArrowStart - rect.X;
				rect.Height = clientRect.Height;


				sSize = rect.Width - borderWidth;
				a = rect.X + rect.Width / 2;
			} else {
				rect.X = clientRect.X;
				rect.Y = this.m_scrollerPositions.m_lowResizeArrowEnd;
				rect.Width = clientRect.Width;
				rect.Height = this.m_scrollerPositions.m_highResizeArrowStart - rect.Y;

				sSize = rect.Height - borderHeight;
				a = rect.Y + rect.Height / 2;
			}

			ControlPaint.DrawButton(g, rect, ButtonState.Normal);
			if (m_activeEnd == ScaleEnd.Both) {
				int stripesSize = GetStripeSize(4);
				int minSizeToPaintStripes = 3 * stripesSize / 2;
				if (sSize > minSizeToPaintStripes) {
					int d = minSizeToPaintStripes / 2;
					if (this.m_scrollDirection == ScrollDirection.Horizontal) {
						rect.Inflate(0, -borderHeight);
						g.DrawLine(SystemPens.ControlLightLight, a - d, rect.Bottom - 1, a - d, rect.Y);
						g.DrawLine(SystemPens.ControlLightLight, a - d, rect.Y, a + d, rect.Y);
						g.DrawLine(SystemPens.ControlDark, a - d, rect.Bottom - 1, a + d, rect.Bottom - 1);
						g.DrawLine(SystemPens.ControlDark, a + d, rect.Bottom - 1, a + d, rect.Y);
						g.DrawLine(SystemPens.ControlDark, a + d + 1, rect.Y, a + d + 1, rect.Bottom);

						DrawStripes(g, a - stripesSize / 2 + 1, rect.Y + 1, rect.Height - 2, 4);
					} else {
						rect.Inflate(-borderWidth, 0);
						g.DrawLine(SystemPens.ControlLightLight, rect.Right - 1, a - d, rect.X, a - d);
						g.DrawLine(SystemPens.ControlLightLight, rect.X, a - d, rect.X, a + d);
						g.DrawLine(SystemPens.ControlDark, rect.Right - 1, a - d, rect.Right - 1, a + d);
						g.DrawLine(SystemPens.ControlDark, rect.Right - 1, a + d, rect.X, a + d);
						g.DrawLine(SystemPens.ControlDark, rect.X, a + d + 1, rect.Right, a + d + 1);

						DrawStripes(g, rect.X + 1, a - stripesSize / 2 + 1, rect.Width - 2, 4);
					}
				}
			}
		}

		/// <summary>
		/// Paints the box first, then the shafts through GDI with the system scroll-bar colour,
		/// then the end arrows and the grips. Each region covers its own pixels because the control
		/// is opaque.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e) {
			Rectangle clientRect = this.ClientRectangle;

			int arrowWidth = SystemInformation.HorizontalScrollBarArrowWidth;
			int arrowHeight = SystemInformation.VerticalScrollBarArrowHeight;

			Size borderSize = SystemInformation.BorderSize;
			int borderWidth = borderSize.Width;
			int borderHeight = borderSize.Height;

			Graphics g = e.Graphics;

			this.DrawScrollBox(g, clientRect);

			// The GDI brush is created for every paint and deleted at the end of OnPaint.
			int backgroundColor = Gdi.RGB(SystemColors.ScrollBar);
			IntPtr hBackground = Gdi.CreateSolidBrush(backgroundColor);
			IntPtr hDC;

			if (this.m_scrollDirection == ScrollDirection.Horizontal) {
				// Draw background
				hDC = g.GetHdc();
				// While the HDC is held, the Graphics object is not drawn on; it is released
				// before the arrows are painted with it.
				IntPtr hOldObject = Gdi.SelectObject(hDC, hBackground);
				Gdi.PatBlt(hDC, m_scrollerPositions.m_lowArrowEnd, clientRect.Y, m_scrollerPositions.m_lowResizeArrowStart - m_scrollerPositions.m_lowArrowEnd, clientRect.Height, Gdi.PATCOPY);
				// A held shaft is shown by inverting the colours of the area just filled.
				if (m_pressedPart == ScrollerPart.LowShaft)
					Gdi.PatBlt(hDC, m_scrollerPositions.m_lowArrowEnd, clientRect.Y, m_scrollerPositions.m_lowResizeArrowStart - m_scrollerPositions.m_lowArrowEnd, clientRect.Height, Gdi.DSTINVERT);
				Gdi.PatBlt(hDC, m_scrollerPositions.m_highResizeArrowEnd, clientRect.Y, m_scrollerPositions.m_highArrowStart - m_scrollerPositions.m_highResizeArrowEnd, clientRect.Height, Gdi.PATCOPY);
				if (m_pressedPart == ScrollerPart.HighShaft)
					Gdi.PatBlt(hDC, m_scrollerPositions.m_highResizeArrowEnd, clientRect.Y, m_scrollerPositions.m_highArrowStart - m_scrollerPositions.m_highResizeArrowEnd, clientRect.Height, Gdi.DSTINVERT);
				Gdi.SelectObject(hDC, hOldObject);
				g.ReleaseHdc(hDC);

				// Draw scroll arrows
				Rectangle r = new Rectangle(m_scrollerPositions.m_lowArrowStart, clientRect.Y, m_scrollerPositions.m_lowArrowEnd - m_scrollerPositions.m_lowArrowStart, clientRect.Height);
				// Arrows collapsed in single-end mode have zero width and are skipped
				// horizontally.
				if (r.Width > 0) {
					DrawArrow(g, r, ArrowDirection.Left, m_pressedPart == ScrollerPart.LowArrow);
				}
				r.X = m_scrollerPositions.m_highArrowStart;
				r.Width = m_scrollerPositions.m_highArrowEnd - m_scrollerPositions.m_highArrowStart;
				if (r.Width > 0) {
					DrawArrow(g, r, ArrowDirection.Right, m_pressedPart == ScrollerPart.HighArrow);
				}

				// Draw resize arrows
				if (m_scrollerPositions.m_lowResizeArrowStart != m_scrollerPositions.m_lowResizeArrowEnd) {
					// The stripes sit beside the triangle: the coordinate is the grip's centre
					// shifted by half of CalcArrowBack, minus half the 8-pixel stripe block. The
					// variable is an along-axis x coordinate despite its name.
					r.X = m_scrollerPositions.m_lowResizeArrowStart;
					r.Width = m_scrollerPositions.m_lowResizeArrowEnd - r.X;
					DrawArrow(g, r, ArrowDirection.Left, false);
					int y = (m_scrollerPositions.m_lowResizeArrowStart + CalcArrowBack(arrowWidth) + m_scrollerPositions.m_lowResizeArrowEnd) / 2 - GetStripeSize(2) / 2;
					DrawStripes(g, y, clientRect.Y + ( borderHeight + 1), clientRect.Height - 2 * borderHeight - 2, 2);
				}
				if (m_scrollerPositions.m_highResizeArrowStart != m_scrollerPositions.m_highResizeArrowEnd) {
					r.X = m_scrollerPositions.m_highResizeArrowStart;
					r.Width = m_scrollerPositions.m_highResizeArrowEnd - r.X;
					DrawArrow(g, r, ArrowDirection.Right, false);

					int y = (m_scrollerPositions.m_highResizeArrowStart + m_scrollerPositions.m_highResizeArrowEnd - CalcArrowBack(arrowWidth)) / 2 - GetStripeSize(2) / 2;
					DrawStripes(g, y, clientRect.Y + (borderHeight + 1), clientRect.Height - 2 * borderHeight - 2, 2);
				}
			} else { // m_scrollDirection == Vertical
				// Draw background
				hDC = g.GetHdc();
				IntPtr hOldObject = Gdi.SelectObject(hDC, hBackground);
				Gdi.PatBlt(hDC, clientRect.X, m_scrollerPositions.m_lowArrowEnd, clientRect.Width, m_scrollerPositions.m_lowResizeArrowStart - m_scrollerPositions.m_lowArrowEnd, Gdi.PATCOPY);
				if (m_pressedPart == ScrollerPart.LowShaft)
					Gdi.PatBlt(hDC, clientRect.X, m_scrollerPositions.m_lowArrowEnd, clientRect.Width, m_scrollerPositions.m_lowResizeArrowStart - m_scrollerPositions.m_lowArrowEnd, Gdi.DSTINVERT);
				Gdi.PatBlt(hDC, clientRect.X, m_scrollerPositions.m_highResizeArrowEnd, clientRect.Width, m_scrollerPositions.m_highArrowStart - m_scrollerPositions.m_highResizeArrowEnd, Gdi.PATCOPY);
				if (m_pressedPart == ScrollerPart.HighShaft)
					Gdi.PatBlt(hDC, clientRect.X, m_scrollerPositions.m_highResizeArrowEnd, clientRect.Width, m_scrollerPositions.m_highArrowStart - m_scrollerPositions.m_highResizeArrowEnd, Gdi.DSTINVERT);
				Gdi.SelectObject(hDC, hOldObject);
				g.ReleaseHdc(hDC);

				// Draw scroll arrows
				Rectangle r = new Rectangle(clientRect.X, m_scrollerPositions.m_lowArrowStart, clientRect.Width, m_scrollerPositions.m_lowArrowEnd - m_scrollerPositions.m_lowArrowStart);
				DrawArrow(g, r, ArrowDirection.Up, m_pressedPart == ScrollerPart.LowArrow);
				r.Y = this.m_scrollerPositions.m_highArrowStart;
				DrawArrow(g, r, ArrowDirection.Down, m_pressedPart == ScrollerPart.HighArrow);

				// Draw resize arrows
				if (m_scrollerPositions.m_lowResizeArrowStart != m_scrollerPositions.m_lowResizeArrowEnd) {
					r.Y = m_scrollerPositions.m_lowResizeArrowStart;
					r.Height = m_scrollerPositions.m_lowResizeArrowEnd - r.Y;
					DrawArrow(g, r, ArrowDirection.Up, false);
					int y = (m_scrollerPositions.m_lowResizeArrowStart + CalcArrowBack(arrowHeight) + m_scrollerPositions.m_lowResizeArrowEnd) / 2 - GetStripeSize(2) / 2;
					DrawStripes(g, clientRect.X + borderWidth + 1, y, clientRect.Width - 2 * borderWidth - 2, 2);
				}
				if (m_scrollerPositions.m_highResizeArrowStart != m_scrollerPositions.m_highResizeArrowEnd) {
					r.Y = m_scrollerPositions.m_highResizeArrowStart;
					r.Height = m_scrollerPositions.m_highResizeArrowEnd - r.Y;
					DrawArrow(g, r, ArrowDirection.Down, false);
					int y = (m_scrollerPositions.m_highResizeArrowStart + m_scrollerPositions.m_highResizeArrowEnd - CalcArrowBack(arrowHeight)) / 2 - GetStripeSize(2) / 2;
					DrawStripes(g, clientRect.X + borderWidth + 1, y, clientRect.Width - 2 * borderWidth - 2, 2);
				}
			}
			Gdi.DeleteObject(hBackground);
		}

		/// <summary>
		/// Acts only while a part is held, so base.OnMouseMove and MouseMove subscribers see only
		/// moves made during a press. pos subtracts the grab offset so the dragged edge stays under
		/// the same point of the pointer.
		/// </summary>
		protected override void OnMouseMove(MouseEventArgs e) {
			int pos = (this.m_scrollDirection == ScrollDirection.Horizontal ? e.X : e.Y) - m_mouseScrollOffset;
			if (this.m_pressedPart != ScrollerPart.None) {
				// Symmetric resizing needs Shift alone (no other modifier) and both ends active.
				this.CalcScrollPositions(ModifierKeys == Keys.Shift && this.m_activeEnd == ScaleEnd.Both, pos);
				// Raised before the switch below, so it carries the end recorded at the press or
				// the previous move.
				this.OnManualScaling(new ManualScaleEventArgs(this.m_scaledScrollEnd));

				switch (this.m_pressedPart) {
					case ScrollerPart.ScrollBox:
						// The box is repainted at its new place before Scroll handlers run, and
						// m_tMiddle is reported as the absolute position since the press.
						this.Invalidate();
						this.Update();

						this.ScrollTo(this.m_tMiddle);
						break;
					case ScrollerPart.LowResizeArrow:
						// Pressing or releasing Shift mid-drag changes the reported end on the
						// next move.
						this.m_scaledScrollEnd = ( ModifierKeys == Keys.Shift ? ScaleEnd.Both : ScaleEnd.Low);
						this.OnRelativeRangeChange(new RangeChangeEventArgs(this.m_relativeRange));

						this.Invalidate();
						this.Update();

						break;
					case ScrollerPart.HighResizeArrow:
						this.m_scaledScrollEnd = (ModifierKeys == Keys.Shift ? ScaleEnd.Both : ScaleEnd.High);
						this.OnRelativeRangeChange(new RangeChangeEventArgs(this.m_relativeRange));

						this.Invalidate();
						this.Update();

						break;
				}

				base.OnMouseMove(e);
			}
		}

		/// <summary>
		/// Only the left button starts a gesture, but base.OnMouseDown is called for every button.
		/// </summary>
		protected override void OnMouseDown(MouseEventArgs e) {
			if (e.Button == MouseButtons.Left) {
				int pos = (this.m_scrollDirection == ScrollDirection.Horizontal ? e.X : e.Y);

				// Hit-testing uses the layout from before the press.
				this.RetrievePressedPart(pos);

				this.m_scaledScrollEnd = ScaleEnd.Both;

				switch (this.m_pressedPart) {
					case ScrollerPart.ScrollBox:
						this.OnManualScaleBegin(new EventArgs());
						// Offset from the box centre; pos minus this offset equals m_xMiddle, so
						// the first move starts at centre value 0.
						this.m_mouseScrollOffset = (int)(pos - this.m_xMiddle);
						break;
					case ScrollerPart.LowResizeArrow:
						if (ModifierKeys != Keys.Shift) {
							this.m_scaledScrollEnd = ScaleEnd.Low;
						}
						this.OnManualScaleBegin(new EventArgs());
						// Offset from the grip's inner edge, so a click anywhere on the grip does
						// not jump the box edge.
						this.m_mouseScrollOffset = pos - m_scrollerPositions.m_lowResizeArrowEnd;
						this.OnResetRelativeRange(new EventArgs());
						break;
					case ScrollerPart.HighResizeArrow:
						if (ModifierKeys != Keys.Shift) {
							this.m_scaledScrollEnd = ScaleEnd.High;
						}
						this.OnManualScaleBegin(new EventArgs());
						this.m_mouseScrollOffset = pos - m_scrollerPositions.m_highResizeArrowStart;
						this.OnResetRelativeRange(new EventArgs());
						break;
					case ScrollerPart.LowArrow:
						this.OnManualScaleBegin(new EventArgs());
						// The first arrow step is sent immediately. InitInitialValues below then
						// resets the reported position to 0, so the timer's later positions count
						// from the same origin.
						this.ScrollTo(-this.m_arrowFirstScrollStep * this.m_tRange);
						this.m_arrowScrollStartTickCount = Environment.TickCount;

						break;
					case ScrollerPart.HighArrow:
						this.OnManualScaleBegin(new EventArgs());
						this.ScrollTo(this.m_arrowFirstScrollStep * this.m_tRange);
						this.m_arrowScrollStartTickCount = Environment.TickCount;

						break;
					case ScrollerPart.LowShaft:
						this.OnManualScaleBegin(new EventArgs());
						// A shaft click scrolls by one full box span, negative for the low shaft.
						this.ScrollTo(-this.m_tRange);
						this.m_arrowScrollStartTickCount = Environment.TickCount;

						break;
					case ScrollerPart.HighShaft:
						this.OnManualScaleBegin(new EventArgs());
						this.ScrollTo(this.m_tRange);
						this.m_arrowScrollStartTickCount = Environment.TickCount;

						break;
				}

				// Rebuilds the layout with the pressed part already set, so the pressed state is
				// painted by the Invalidate/Update below.
				this.InitInitialValues(ModifierKeys == Keys.Shift && this.m_activeEnd == ScaleEnd.Both, pos - this.m_mouseScrollOffset);

				m_timer.Enabled = true;
				Invalidate();
				Update();
			}

			base.OnMouseDown(e);
		}

		/// <summary>
		/// Walks the boundaries from low to high, so it relies on m_scrollerPositions being in
		/// ascending order; zero-width parts are never selected.
		/// </summary>
		private void RetrievePressedPart(int pos) {
			if (pos < m_scrollerPositions.m_lowArrowEnd) {
				m_pressedPart = ScrollerPart.LowArrow;
			} else if (pos < m_scrollerPositions.m_lowResizeArrowStart) {
				m_pressedPart = ScrollerPart.LowShaft;
			} else if (pos < m_scrollerPositions.m_lowResizeArrowEnd) {
				m_pressedPart = ScrollerPart.LowResizeArrow;
			} else if (pos < m_scrollerPositions.m_highResizeArrowStart) {
				m_pressedPart = ScrollerPart.ScrollBox;
			} else if (pos < m_scrollerPositions.m_highResizeArrowEnd) {
				m_pressedPart = ScrollerPart.HighResizeArrow;
			} else if (pos < m_scrollerPositions.m_highArrowStart) {
				m_pressedPart = ScrollerPart.HighShaft;
			} else {
				m_pressedPart = ScrollerPart.HighArrow;
			}

			// With a single active end, only that end's grip responds.
			if (this.m_activeEnd == ScaleEnd.Low && this.m_pressedPart != ScrollerPart.LowResizeArrow) {
				this.m_pressedPart = ScrollerPart.None;
			}
			if (this.m_activeEnd == ScaleEnd.High && this.m_pressedPart != ScrollerPart.HighResizeArrow) {
				this.m_pressedPart = ScrollerPart.None;
			}
		}

		/// <summary>
		/// Stops the timer, reports the end, and restores the rest layout, with m_pressedPart
		/// cleared first so CalcScrollPositions takes the rest branch.
		/// </summary>
		protected override void OnMouseUp(MouseEventArgs e) {
			this.m_timer.Enabled = false;

			ScrollerPart oldPressedPart = m_pressedPart;
			this.m_pressedPart = ScrollerPart.None;

			this.OnManualScaleEnd(new ManualScaleEventArgs(this.m_scaledScrollEnd));

			this.InitInitialValues(false, 0);

			// The cursor is moved back to keep its grab offset against the part's rest position,
			// because the box or grip snaps back when released.
			POINT p = new POINT();
			User.GetCursorPos(out p);
			Point wp = PointToClient(new Point(p.x, p.y));

			int pos;
			if (m_scrollDirection == ScrollDirection.Horizontal) {
				pos = wp.X;
			} else {
				pos = wp.Y;
			}

			switch (oldPressedPart) {
				case ScrollerPart.ScrollBox:
					// For other parts pos keeps the current cursor coordinate, so the cursor does
					// not move.
					pos = (int)(m_mouseScrollOffset + m_xMiddle);
					break;
				case ScrollerPart.LowResizeArrow:
					pos = m_mouseScrollOffset + m_scrollerPositions.m_lowResizeArrowEnd;
					break;
				case ScrollerPart.HighResizeArrow:
					pos = m_mouseScrollOffset + m_scrollerPositions.m_highResizeArrowStart;
					break;
			}

			if (m_scrollDirection == ScrollDirection.Horizontal) {
				wp.X = pos;
			} else {
				wp.Y = pos;
			}
			wp = PointToScreen(wp);
			User.SetCursorPos(wp.X, wp.Y);
			Invalidate();
			Update();
		}

		/// <summary>
		/// Any size change recomputes middle, rest width, curves and positions.
		/// </summary>
		protected override void OnResize(EventArgs e) {
			base.OnResize(e);
			this.InitInitialValues(false, 0);
		}

		/// <summary>
		/// Continues scrolling while an end arrow or shaft is held. Positions are computed from
		/// real elapsed time, so irregular ticks do not change the speed.
		/// </summary>
		protected void timer_timer(object Sender, EventArgs e) {
			try {
				switch (this.m_pressedPart) {
					case ScrollerPart.LowArrow:
					case ScrollerPart.LowShaft:
					case ScrollerPart.HighShaft:
					case ScrollerPart.HighArrow:
						int t = Environment.TickCount;
						// Milliseconds past the 500 ms wait that follows the press; before that,
						// nothing further is scrolled.
						t -= this.m_arrowScrollStartTickCount + this.m_arrowScrollStartWaitTime;
						if (t > 0) {
							double a, minStep;
							if (this.m_pressedPart == ScrollerPart.LowArrow || this.m_pressedPart == ScrollerPart.HighArrow) {
								a = this.m_arrowScrollSpeed;
								minStep = this.m_arrowFirstScrollStep;
							} else {
								a = this.m_shaftScrollSpeed;
								minStep = this.m_tRange;
							}
							// The target position grows linearly with time from the first step
							// size. ScrollTo emits only the change since the last tick. Example:
							// an arrow held 700 ms gives 200 * 0.001 + 0.05 = 0.25.
							double step = t * a + minStep;
							if (this.m_pressedPart == ScrollerPart.LowArrow || this.m_pressedPart == ScrollerPart.LowShaft) {
								step = -step;
							}
							this.ScrollTo(step);
						}
						break;
				}
			} catch (Exception ex) {
				// Exceptions are handed to ExceptionManager instead of escaping the timer tick.
				ExceptionManager.UnexpectedException(ex);
			}
		}

		#endregion
	}

}
