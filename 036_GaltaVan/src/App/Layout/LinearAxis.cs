/*
 * Implements coordinate mapping and tick labelling for linear, logarithmic and reciprocal chart
 * axes. Each LinearAxis.AxisMapper turns values into coordinates with a precomputed slope and
 * intercept. Those coefficients are recomputed whenever Configure or SetScale changes their
 * inputs, and a version counter reports the change. LinearAxis.LayoutTicks picks a tick step,
 * optional calendar units, a unit prefix or exponent notation, emits tick labels through a shared
 * static builder and assembles the axis title; Relayout runs it, and TryStep scrolls the window
 * before relaying out. TransformAxis mappers delegate to the axis's ValueToPixel and PixelToValue,
 * while LogAxis and ReciprocalAxis supply their own transforms, range checks and, for LogAxis, a
 * retrying tick layout.
 */
using System;
using System.Globalization;
using System.Text;
using GaltaVan.Diagnostics;
using GaltaVan.Util;
using MathUtil;
namespace App.Layout
{
	public sealed partial class LinearAxis : AxisBase
	{
		private sealed partial class AxisMapper : CoordinateMap
		{
			/// <summary>
			/// Starts with o at 1, so until SetScale runs, Recalculate multiplies by one. The
			/// stored context decides later whether Recalculate uses the horizontal or the vertical
			/// formulas.
			/// </summary>
			internal AxisMapper(LinearAxis g, ChartContext aa) : base(g)
			{
				o = 1;
				e = aa;
			}
			[System.Runtime.CompilerServices.SpecialName]
			public LinearAxis GetAxis()
			{
				return (LinearAxis)base.B;
			}
			/// <summary>
			/// Replaces every layout input at once and always recomputes the coefficients. The
			/// version is bumped only when ce is true, so callers can refresh the inputs without
			/// signalling a change to GetVersion readers.
			/// </summary>
			internal void Configure(double g, double aa, Interval al, double @as, double by, double cc, bool ce)
			{
				h = g;
				hs = aa;
				X = al;
				M = @as;
				D = by;
				i = cc;
				if (ce)
				{
					hv++;
				}
				Recalculate();
			}
			/// <summary>
			/// Only an actual change of either value bumps the version and recomputes. Repeated
			/// calls with the same pair leave GetVersion unchanged.
			/// </summary>
			internal void SetScale(double g, double aa)
			{
				if (o != g || f != aa)
				{
					o = g;
					f = aa;
					hv++;
					Recalculate();
				}
			}
			[System.Runtime.CompilerServices.SpecialName]
			internal double GetOffset()
			{
				return f;
			}
			/// <summary>
			/// When the owning axis has C set, each extent is shifted back by the current offset
			/// before the base clipping runs. A null extent, or one whose b check fails, is passed
			/// on as given.
			/// </summary>
			public override void ClipRange(Extent g, Extent aa)
			{
				Extent al = g, @as = aa;
				if (GetAxis().C)
				{
					if ((g != null) && g.b)
					{
						al = new Extent (g.e - GetOffset(), g.u - GetOffset());
					}
					if ((aa != null) && aa.b)
					{
						@as = new Extent (aa.e - GetOffset(), aa.u - GetOffset());
					}
				}
				base.ClipRange(al, @as);
			}
			/// <summary>
			/// Derives forward coefficients q, r and inverse coefficients b, hu so that MapForward
			/// and MapInverse are single multiply-adds that undo each other. Example, horizontal
			/// with M 100, D 200, o 1 and f, i, h, hs all 0: q is 0.5 and b is 2, so MapForward(10)
			/// gives 5 and MapInverse(5) gives 10. The vertical branch flips the slope sign. With D
			/// zero, all four coefficients become 0, so every input maps to 0.
			/// </summary>
			private void Recalculate()
			{
				if (D == 0)
				{
					q = 0;
					r = 0;
					b = 0;
					hu = 0;
				}
				else if (e == ChartContext.Horizontal)
				{
					// Horizontal
					b = D / M / o;
					hu = hs - (((f / o) + i) * D / M) - h;
					q = M / D * o;
					r = ((-hs + h) * M / D * o) + (i * o) + f;
				}
				else
				{
					// Vertical axis
					b = -D / M / o;
					hu = hs + (((f / o) + i) * D / M) + h;
					q = -M / D * o;
					r = ((hs + h) * M / D * o) + (i * o) + f;
				}
				// The bounds are X.a() and X.Pm() put through the same scale and offset. Example:
				// 0 and 10 with o 2 and f 1 give 1..21.
				K = new Interval (X.a() * o + f, X.Pm() * o + f);
			}
			[System.Runtime.CompilerServices.SpecialName]
			public override int GetVersion()
			{
				return hv;
			}
			public override double MapForward(double g)
			{
				return g * q + r;
			}
			public override double MapInverse(double g)
			{
				return g * b + hu;
			}
			public override Interval GetBounds()
			{
				return K;
			}
			/// <summary>
			/// Requires exactly the AxisMapper type, the same axis, and equal o and f. The other
			/// layout inputs and the version are not compared.
			/// </summary>
			public override bool Equals(CoordinateMap g)
			{
				if ((g != null) && g.GetType() == typeof (LinearAxis.AxisMapper))
				{
					AxisMapper aa = (AxisMapper) g;
					return ((aa.GetAxis() == GetAxis()) && (aa.o == o) && (aa.f == f));
				}
				return false;
			}
		}
		public yh Chart
		{
			get { return B; }
			set {
				if (B != value)
				{
					B = value;
				}
			}
		}
		/// <summary>
		/// Rebuilds the tick labels and the title from the range in gh. It either walks calendar
		/// units or uses a decimal step, then adds one label per tick through fw.x and finally
		/// composes fy. The static builder hq is shared, so every use clears its Length first.
		/// </summary>
		private void LayoutTicks()
		{
			fw.D();
			fx = null;
			he = false;
			var a = GaltaVan.Util.Prefix.NONE;
			var g = gh.a();
			var k = gh.Pm();
			// A span returned by B.U rescales both ends by its i factor. That factor is kept in aa
			// so tick positions can be divided back to axis units when labels are placed.
			double aa = 1;
			AxisSpan al = null;
			if (B != null)
			{
				al = B.U(System.Math.Abs(k - g), ff, o);
				if (al != null)
				{
					aa = al.i;
					k *= aa;
					g *= aa;
				}
			}
			// @as enables calendar-unit ticks, which are only possible in modes r and g and only
			// without a span override. by permits the automatic prefix choice later.
			var @as = ((X == AxisMode.r) || (X == AxisMode.g)) && ((al == null));
			var by = (al == null);
			TickUnit cc = TickUnit.Second;
			// ce is the range divided by ew.g, for example 3600 over 10 gives 360. It is compared
			// against the step sizes built from hm and w.
			var ce = System.Math.Abs((k - g) / ew.g);
			if (@as)
			{
				// In mode g, a ratio below 1 falls back to decimal ticks. Above w[5], Year units
				// are used instead: mode g divides both ends by w[5], mode r converts them with
				// TickMath.wt, and both then continue with decimal spacing.
				if ((X == AxisMode.g) && (ce < 1))
				{
					@as = false;
				}
				else if (ce > w[5])
				{
					cc = TickUnit.Year;
					if (X == AxisMode.g)
					{
						k /= w[5];
						g /= w[5];
					}
					else
					{
						// Time tick
						g = TickMath.wt(g);
						k = TickMath.wt(k);
					}
					by = false;
					@as = false;
				}
			}
			var ch = Y;
			var cm = false;
			var cn = K.p;
			var co = cn.Calendar;
			if (@as)
			{
				int cq = 0;
				// Walks the multipliers in hm[cc] from the smallest unit upward until one
				// multiplier times w[cc] covers ce. cq wraps to 0 when the walk moves to the next
				// unit. The cc <= Year test runs first, so hm is not indexed beyond Year.
				while ((cc <= TickUnit.Year) && (ce > (hm[(int) cc][cq] * w[(int) cc])))
				{
					cq++;
					if (cq >= hm[(int) cc].Length)
					{
						cq = 0;
						cc++;
					}
				}
				// Calendar ticks in mode r start from the lower end. That end is converted with
				// wM, passed through U and converted back with wE. The loop then calls m until the
				// position reaches the lower end, and fz keeps the value from before the last
				// call.
				if (X == AxisMode.r)
				{
					double cr;
					double cs;
					if (g < k)
					{
						cr = g;
						cs = k;
					}
					else
					{
						cr = k;
						cs = g;
					}
					var cu = TickMath.wM(cr);
					cu = U(cu, cc, cq);
					var cx = TickMath.wE(cu);
					do
					{
						fz = cx;
						cx = m(cx, cc, cq);
					}
					while (cx < cr);
					cu = TickMath.wM(cx);
					// dd holds the previous tick's date for TickMath.o. It starts at year 1 for
					// Year ticks, at the first day of the current year in K.p's calendar for Day
					// or Month, and at today otherwise.
					var dd = DateTime.Today;
					switch (cc)
					{
					case TickUnit.Year:
						dd = new DateTime(1, 1, 1);
						break;
					case TickUnit.Day:
					case TickUnit.Month:
						dd = new DateTime(co.GetYear(dd), 1, 1);
						break;
					}
					var dg = hq;
					while (cx <= cs)
					{
						dg.Length = 0;
						var dj = TickMath.o(dd, cu, LabelFormat.Short, cc, dg, cn);
						// The value returned by TickMath.o indexes fs, which selects the style
						// passed to fw.x for this label.
						fw.x(dg.ToString(), cx, fs[(int) dj]);
						dd = cu;
						cx = m(cx, cc, cq);
						cu = TickMath.wM(cx);
					}
					// gb receives the first position past the upper end. cm set to true skips the
					// decimal section below.
					gb = cx;
					cm = true;
				}
				else
				{
					// Mode g with calendar units divides both ends by the chosen unit size and
					// uses the multiplier as step T. Positions are multiplied back by w[cc] after
					// labelling.
					k /= w[(int) cc];
					g /= w[(int) cc];
					T = hm[(int) cc][cq];
				}
				ch.L = cq;
				ch.T = (int) cc;
			}
			else
			{
				m(System.Math.Abs(k - g), ch);
				T = D(ch);
			}
			p = c(ch, ex.g, @as);
			if (!cm)
			{
				// Ordinary handling of ticks
				var ds = (int) System.Math.Floor(System.Math.Log(T) / eo);
				var ee = System.Math.Max(System.Math.Abs(g), System.Math.Abs(k));
				int eh = (int) System.Math.Floor(System.Math.Log(ee) / eo);
				if (((eh - ds) > 3) && !C && !v)
				{
					d = e(g, T);
					g -= d;
					k -= d;
					ee = System.Math.Max(System.Math.Abs(g), System.Math.Abs(k));
					eh = (int) System.Math.Floor(System.Math.Log(ee) / eo);
				}
				else
				{
					d = 0;
				}
				double ei;
				double el;
				if (g < k)
				{
					ei = g;
					el = k;
				}
				else
				{
					ei = k;
					el = g;
				}
				// The prefix is chosen automatically only when there is no span override and no
				// Year switch happened, and only in mode 0 with o set. ERROR falls back to NONE.
				if (by && (al == null))
				{
					if ((X == 0) && (o != null))
					{
						a = GaltaVan.Util.Prefix.Ar(eh);
					}
					else
					{
						a = GaltaVan.Util.Prefix.NONE;
					}
					if (a == GaltaVan.Util.Prefix.ERROR)
					{
						a = GaltaVan.Util.Prefix.NONE;
					}
				}
				string ey;
				// Fixed notation applies when ds is at most three decades below the prefix
				// exponent Ag and eh at most six above it. ey then comes from ho, indexed by how
				// many decades below Ag the step lies; for example, ds minus Ag of -2 selects
				// ho[2]. Otherwise exponent notation is used: he is set, the prefix is dropped,
				// and the format comes from hp, indexed by eh minus ds capped at 3.
				if ((((ds - GaltaVan.Util.Prefix.Ag(a)) >= -3) && ((eh - GaltaVan.Util.Prefix.Ag(a)) <= 6)))
				{
					hf = (eh - GaltaVan.Util.Prefix.Ag(a) > 3);
					ey = ho[(int) System.Math.Max(0, -(ds - GaltaVan.Util.Prefix.Ag(a)))];
				}
				else
				{
					hf = true;
					ey = hp[(int) Math.Min (eh - ds, 3)];
					he = true;
					a = GaltaVan.Util.Prefix.NONE;
				}
				double fu;
				double ga;
				double gl;
				double gm;
				double gu;
				double ey1 = 1;
				if (he)
				{
					// In exponent mode each value is multiplied by 10 to the power -(eh - Ag)
					// before printing. The exponent is then appended as superscript markup.
					ey1 = System.Math.Pow(10, -(eh - GaltaVan.Util.Prefix.Ag(a)));
				}
				// fu starts at e(ei, T) and moves up by T until it reaches the lower end. fz ends
				// as the position just before the first drawn tick, or as the first tick itself if
				// no step was needed; d is added back and the result divided by aa.
				fu = e(ei, T);
				fz = fu + d;
				while (fu < ei)
				{
					fz = fu + d;
					fu += T;
				}
				fz /= aa;
				var ga1 = hq;
				while (fu <= el)
				{
					ga1.Length = 0;
					if (!v)
					{
						if (!he)
						{
							ga = fu * GaltaVan.Util.Prefix.AA(a);
							ga1.Append(ga.ToString(ey, K.p));
						}
						else
						{
							gl = fu * ey1 * GaltaVan.Util.Prefix.AA(a);
							ga1.Append(gl.ToString(ey, K.p));
							ga1.Append("\\bullet 10{\\super ");
							ga1.Append(eh - GaltaVan.Util.Prefix.Ag(a));
							ga1.Append("}");
						}
					}
					// Labels print fu without the offset, but the position passed to fw.x adds d
					// back and divides by aa, which returns it to axis units.
					fw.x(ga1.ToString(), (fu + d) / aa, fp);
					fu += T;
				}
				gb = (fu + d) / aa;
				// A nonzero offset becomes fx with a trailing '+'. With C set and no offset, fx is
				// just "+".
				if (d != 0)
				{
					ga1.Length = 0;
					if (!he)
					{
						gm = d * GaltaVan.Util.Prefix.AA(a);
						ga1.Append(gm.ToString(ey, K.p));
					}
					else
					{
						gu = d * ey1 * GaltaVan.Util.Prefix.AA(a);
						ga1.Append(gu.ToString(ey, K.p));
						ga1.Append("\\bullet 10{\\super ");
						ga1.Append(eh - GaltaVan.Util.Prefix.Ag(a));
						ga1.Append("}");
					}
					ga1.Append('+');
					fx = ga1.ToString();
				}
				else if (C)
				{
					fx = "+";
				}
				// In mode r the decimal values here are year numbers. They are truncated to int,
				// turned into the first day of that year and converted with TickMath.wE, and each
				// stored tick position gets the same treatment.
				if (X == AxisMode.r)
				{
					// Handle tick-positions and delta-positions on time axis
					if (d != 0)
					{
						var @in = new DateTime ((int)d, 1, 1, co);
						d = TickMath.wE (@in);
					}
					var qh = new DateTime ((int)fz, 1, 1);
					fz = TickMath.wE (qh);
					qh = new DateTime ((int)gb, 1, 1);
					gb = TickMath.wE (qh);
					for (int @if = 0; @if < fw.T; @if++)
					{
						var ir = new DateTime ((int)fw.B (@if).t, 1, 1);
						fw.B (@if).t = TickMath.wE (ir);
					}
				}
				else if (X == AxisMode.g)
				{
					if (d != 0)
					{
						d *= w[(int) cc];
					}
					fz *= w[(int) cc];
					gb *= w[(int) cc];
					for (var @is = 0; @is < fw.T; @is++)
					{
						fw.B(@is).t *= w[(int) cc];
					}
				}
			}
			hi = true;
			// Mode g replaces o with the text from TickMath.J or TickMath.G for the chosen unit,
			// depending on bit 4 of M.
			if (X == AxisMode.g)
			{
				if ((M & (1 << 4)) != 0)
				{
					o = TickMath.J(cc, K.p);
				}
				else
				{
					o = TickMath.G(cc, K.p);
				}
			}
			// The title is the first part (span G, else ff) plus the unit part (span R, else o
			// prefixed by AW(a)). Bit 3 of M puts the unit in parentheses after a space; otherwise
			// it follows a comma, so 'Length' and 'km' give 'Length (km)' or 'Length, km'. In mode
			// r the unit alone creates no title. fy is null when neither part applies.
			string jd = null, jf = null;
			if (al != null)
			{
				jd = al.G;
				jf = al.R;
			}
			if (jd == null)
			{
				jd = ff;
			}
			if (jf == null)
			{
				jf = o;
				if ((jf != null) && (jf.Length > 0))
				{
					jf = GaltaVan.Util.Prefix.AW(a) + jf;
				}
			}
			if ((jd != null) || ((jf != null) && (X != AxisMode.r)))
			{
				var jg = hq;
				jg.Length = 0;
				if (jd != null)
				{
					jg.Append(jd);
				}
				if ((M & (1 << 3)) != 0)
				{
					if ((jf != null) && (jf.Length > 0))
					{
						if (jg.Length > 0)
						{
							jg.Append(' ');
						}
						jg.Append('(');
						jg.Append(jf);
						jg.Append(')');
					}
				}
				else if ((jf != null) && (jf.Length > 0))
				{
					if (jg.Length > 0)
					{
						jg.Append(", ");
					}
					jg.Append(jf);
				}
				fy = jg.ToString();
			}
			else
			{
				fy = (null);
			}
		}
		/// <summary>
		/// With v set, s is called on every mapper. With C set, each mapper gets scale 1 and the
		/// offset ComputeCenterOffset picks for interval a.
		/// </summary>
		protected override void ApplyMappings(Interval a)
		{
			if (v)
			{
				foreach (AxisMapper za in b_)
				{
					s(za);
				}
			}
			if (C)
			{
				foreach (AxisMapper za in b_)
				{
					var zb = ComputeCenterOffset(za, a);
					za.SetScale(1, zb);
				}
			}
		}
		/// <summary>
		/// Offers two candidate offsets: ce from e(difference of midpoints, step) and ch, one step
		/// further. For each candidate it measures the smaller of the two margins between the
		/// shifted extent w and the Pj and Pb ends of g, and returns the candidate with the larger
		/// smaller margin; ties go to ce. Example: margins 3 and 5 against 4 and 4 return ch. It
		/// returns 0 when w is null or g has zero width.
		/// </summary>
		private double ComputeCenterOffset(AxisMapper a, Interval g)
		{
			if (a.w == null)
			{
				return 0;
			}
			var zc = a.w.e + a.GetOffset();
			var k = a.w.u + a.GetOffset();
			var aa = k - zc;
			// Axis size
			var al = zc + (aa / 2);
			// Middle of axis
			var @as = (g.a() + g.Pm()) / 2;
			// Middle of exposure
			var zd = hr;
			var by = System.Math.Abs(g.Pm() - g.a());
			if (by != 0)
			{
				m(by, zd);
				var ze = D(zd);
				var cc = al - @as;
				var ce = e(cc, ze);
				var ch = ce + ze;
				var cm = zc - ce - g.Pj();
				var cn = g.Pb() - (k - ce);
				var co = zc - ch - g.Pj();
				var cq = g.Pb() - (k - ch);
				var cr = System.Math.Min(cm, cn);
				var cs = System.Math.Min(co, cq);
				if (cr < cs)
				{
					return ch;
				}
				return ce;
			}
			return 0;
		}
		protected override bool IsValidRange(Interval a)
		{
			// No limits.
			return true;
		}
		protected override void Relayout()
		{
			LayoutTicks();
			J(false);
		}
		protected override void OnRefresh()
		{
			base.OnRefresh();
			J(true);
		}
		/// <summary>
		/// a is a pixel step added to the scroll gp. Each pixel is worth gq/gv units from origin
		/// gr, and the window keeps width gq. Example: gr 0, gq 10, gv 100 and gp plus a equal to 5
		/// give 0.5..10.5. Mode r rejects widths below 2 and windows reaching outside em..en. The
		/// range and gp are stored before Relayout, and the result is true only if the offset d is
		/// unchanged.
		/// </summary>
		protected internal override bool TryStep(int a)
		{
			if (gv == 0)
			{
				return false;
			}
			long g = (gp + a);
			double k = gr + (g * gq / gv);
			double aa = k + gq;
			if (X == AxisMode.r)
			{
				var al = System.Math.Abs(k - aa);
				if (al < 2.0)
				{
					return false;
				}
				if (((k < em) || (aa < em)) || ((k >= en) || (aa >= en)))
				{
					return false;
				}
			}
			gh.J(k);
			gh.Oq(aa);
			gp = g;
			var @as = d;
			Relayout();
			if (K != null)
			{
				K.eO(this, gh);
			}
			return d == @as;
		}
		#region AxisTransform
		/// @brief Converts linear scale to current scale.
		protected override double Forward(ScaleValue a, double g)
		{
			return g;
		}
		/// @brief Converts current scale to linear scale.
		protected override double Inverse(ScaleValue a, double g)
		{
			return g;
		}
		/// @brief Converts coordinates from axis to screen.
		public override double ValueToPixel(double a)
		{
			if (gv == 0)
			{
				return 0;
			}
			if (((ChartPanel)this).f == ChartContext.Horizontal)
			{
				return ((a - gr) * gv / gq) + D.Left - gp;
			}
			else
			{
				return D.Bottom - ((a - gr) * gv / gq) + gp;
			}
		}
		/// @brief converts coordinates from screen to axis.
		public override double PixelToValue(double a)
		{
			if (((ChartPanel)this).f == ChartContext.Horizontal)
			{
				return (((gv != 0) ? (a - D.Left + gp) * gq / gv : 0)) + (gr);
			}
			else
			{
				return (gv != 0 ? (D.Bottom - a + gp) * gq / gv : 0) + gr;
			}
		}
		#endregion
		/// @brief Returns a new Renderer for the axis.
		public override Renderer CreateRenderer()
		{
			return new AxisRenderer(this);
		}
		/// <summary>
		/// Every constructor creates the two TickSet instances that LayoutTicks (Y) and
		/// ComputeCenterOffset (hr) fill.
		/// </summary>
		public LinearAxis(ChartContext a) : base(a, AxisKind.I)
		{
			hr = new TickSet ();
			Y = new TickSet ();
		}
		public LinearAxis(ChartContext a, string g, string k, int aa) : base(a, AxisKind.I, g, k, aa)
		{
			hr = new TickSet ();
			Y = new TickSet ();
		}
		public LinearAxis(AxisRenderer a) : base((AxisSource) a)
		{
			hr = new TickSet ();
			Y = new TickSet ();
		}
		static LinearAxis()
		{
			// One builder is shared by all LinearAxis instances for labels and titles.
			hq = new StringBuilder();
		}
	}
	public abstract partial class TransformAxis : AxisBase
	{
		private sealed partial class TransformMapper : CoordinateMap
		{
			/// <summary>
			/// The mapper keeps no coefficients: MapForward goes through the axis's PixelToValue
			/// and MapInverse through ValueToPixel. Its version changes only when Bump is called.
			/// </summary>
			internal TransformMapper(TransformAxis g, ChartContext aa) : base(g)
			{
				X = g;
			}
			internal void Bump()
			{
				x++;
			}
			[System.Runtime.CompilerServices.SpecialName]
			public override int GetVersion()
			{
				return x;
			}
			public override double MapForward(double g)
			{
				return X.PixelToValue(g);
			}
			public override double MapInverse(double g)
			{
				return X.ValueToPixel(g);
			}
			public override Interval GetBounds()
			{
				return X.gh;
			}
			public override void ClipRange(Extent g, Extent aa)
			{
				X.s(g, aa);
			}
			public override void SetPosition(double g)
			{
				X.ke(g);
			}
			/// <summary>
			/// Two transform mappers are equal whenever they belong to the same axis.
			/// </summary>
			public override bool Equals(CoordinateMap g)
			{
				TransformMapper aa = g as TransformMapper;
				return ((aa != null) && (X == aa.X));
			}
		}
	}
	public partial class LogAxis : TransformAxis
	{
		/// <summary>
		/// Defaults are base 10 and style s. The initial range 1..100 passed to kJ has both ends
		/// positive, as IsValidRange requires.
		/// </summary>
		public LogAxis(ChartContext a) : base(a, AxisKind.Q)
		{
			ih = 10;
			E = LabelStyleKind.s;
			g = new TickSet ();
			W = new TickSet ();
			kJ(new Interval (1, 100));
		}
		public LogAxis(ChartContext a, string k, string aa, int al) : base(a, AxisKind.Q, k, aa, al)
		{
			ih = 10;
			E = LabelStyleKind.s;
			g = new TickSet ();
			W = new TickSet ();
			kJ(new Interval (1, 100));
		}
		/// @brief Gets or sets the logbase of axis. Default is 10.
		public double LogBase
		{
			get { return ih; }
			// Values of 1 or below are rejected. Math.Log(1) is 0, and TryLayout and
			// LayoutLogTicks divide by the log of the base.
			set {
				if (value <= 1)
				{
					throw new System.ArgumentException("LogBase must greater or equal to 1");
				}
				else
				{
					ih = value;
				}
			}
		}
		#region AxisTransform
		/// @brief Converts linear scale to current scale.
		protected override double Forward(ScaleValue a, double k)
		{
			// On side e, values are negated before the log so negative ranges transform like
			// positive ones, and Inverse restores the sign. Example: side e maps -100 to ln 100,
			// about 4.605.
			var aa = ((a == e)?-1:1);
			return Math.Log(k*aa);
		}
		/// @brief Converts current scale to linear scale.
		protected override double Inverse(ScaleValue a, double k)
		{
			var aa = ((a == e)?-1:1);
			return aa*System.Math.Exp(k);
		}
		#endregion
		public LabelStyleKind LabelStyle
		{
			get { return E; }
			// Relayout runs only on a real change and only once K is set.
			set {
				if (E != value)
				{
					E = value;
					if (K != null)
					{
						Relayout();
					}
				}
			}
		}
		protected override bool IsValidRange(Interval a)
		{
			// Valid only when both ends share a sign and neither is zero, so the logarithm is
			// defined across the whole range.
			return a.a() * a.Pm() > 0;
		}
		private static AxisDirection DirectionOf(double a)
		{
			if (a < 0)
			{
				return e;
			}
			else
			{
				return B;
			}
		}
		/// <summary>
		/// The side follows whichever of Pb and Pj has the larger magnitude. A negative end selects
		/// e, for example Pj -5 and Pb 2 give e.
		/// </summary>
		protected override ScaleValue SelectSide(Interval a)
		{
			if (System.Math.Abs(a.Pb()) >= System.Math.Abs(a.Pj()))
			{
				return DirectionOf(a.Pb());
			}
			else
			{
				return DirectionOf(a.Pj());
			}
		}
		/// <summary>
		/// Transforms both ends, ignores any end for which NumberUtil.J is false, and maps the
		/// transformed minimum and maximum back. With no usable end it returns plus or minus
		/// 1/sqrt(1000)..sqrt(1000), about 0.0316..31.6. If both ends give the same value, the
		/// interval becomes that value divided by 1000 up to the value itself.
		/// </summary>
		protected override Interval GetBoundsFor(ScaleValue a, Interval k)
		{
			var aa = Forward(a, k.a());
			var al = Forward(a, k.Pm());
			var @as = double.NegativeInfinity;
			var by = double.PositiveInfinity;
			if (NumberUtil.J(aa))
			{
				@as = System.Math.Max(@as, aa);
				by = System.Math.Min(by, aa);
			}
			if (NumberUtil.J(al))
			{
				@as = System.Math.Max(@as, al);
				by = System.Math.Min(by, al);
			}
			double cc;
			if (Double.IsNegativeInfinity(@as))
			{
				cc = (a == e) ? -1 : 1;
				return new Interval (cc / (System.Math.Sqrt(1000)), cc * (System.Math.Sqrt(1000)));
			}
			var ce = Inverse(a, @as);
			var ch = Inverse(a, by);
			if (ce == ch)
			{
				return new Interval (ce / 1000, ce);
			}
			return new Interval (ch, ce);
		}
		private bool TryLayout(double a, double k, TickSet aa, GaltaVan.Util.Prefix al, double @as)
		{
			var by = (a_ == e) ? -1 : 1;
			fw.O();
			he = false;
			var cc = System.Math.Log(a) / System.Math.Log(ih);
			var ce = System.Math.Log(k) / System.Math.Log(ih);
			var ch = ce - cc;
			// Keep power to give some padding to area before first tick
			var cm = (int) System.Math.Floor(cc);
			var co = System.Math.Pow(ih, cm);
			var cq = System.Math.Pow(ih, cm + 1);
			var cr = D(aa) * co;
			var cs = AxisBase.e(a, cr);
			var cu = cs / co;
			if (co >= a)
			{
				// Handle the case that all the positions are above the lower bound, in which
				// case tick-spacing is not increading is not increasing
				cm--;
				cs = a;
				cq = co;
			}
			var cx = -1;
			var dd = D(aa);
			double dg = cs;
			var dj = false; // if true previous tick was drawn, and lcp have been calced
			double @do = 0;
			while (dg <= k)
			{
				if (aa.T <= 0)
				{
					do
					{
						cx++;
						dg = cs + (cr * cx);
					}
					while (dg < a);
					if ((dg + (0.99 * cr)) > cq)
					{
						// Change of power
						cm++;
						co = cq;
						cq = System.Math.Pow(ih, cm + 1);
						if (cq < k)
						{
							// Same tick-spacings
							cr = D(aa) * co;
						}
						else
						{
							// Near the top power, a trial walk from co to k checks whether the
							// current spacing keeps the fractions passing G and the tick count
							// within ew.g. If not, the spacing is reset to D(aa) times co.
							var ds = co;
							var ee = @do;
							var eh = dj;
							var ei = true;
							var el = fw.T;
							while (ds <= k)
							{
								var ey = System.Math.Log(ds) / System.Math.Log(ih);
								var fu = (ey - cc) / ch;
								if (eh)
								{
									if (!G(fu, ee))
									{
										ei = false;
										break;
									}
								}
								ee = fu;
								eh = true;
								el++;
								ds += cr;
							}
							if (el > ew.g)
							{
								ei = false;
							}
							if (!ei)
							{
								cr = D(aa) * co;
							}
						}
						dd = cr / co;
						cx = 0;
						if (cr < co)
						{
							cs = co;
						}
						else
						{
							cs = 0;
						}
						cu = cs / co;
						dg = co;
					}
				}
				else
				{
					// With aa.T positive, only whole powers are used, and the exponent jumps by
					// aa.T until the value reaches a.
					do
					{
						cm += aa.T;
						dg = System.Math.Pow(ih, cm);
					}
					while (dg < a);
				}
				if (dg <= k)
				{
					var ga = ii;
					ga.Length = 0;
					var gl = by * dg;
					// Style s, and style G on the first tick of a power, print power markup,
					// preceded by the multiplier and a separator for later ticks. Other ticks
					// print the plain signed value.
					if ((E == LabelStyleKind.s) || ((cx == 0) && (E == LabelStyleKind.G)))
					{
						if (cx >= 1)
						{
							var gm = by*(cu+dd*cx);
							ga.Append(gm);
							ga.Append("\\'b7");
						}
						else if (by<0)
						{
							ga.Append ('-');
						}
						if (ih == System.Math.E)
						{
							ga.Append("e{\\super ");
						}
						else
						{
							ga.Append(ih);
							ga.Append("{\\super ");
						}
						ga.Append(cm);
						ga.Append("}");
						he = true;
					}
					else
					{
						ga.Append(gl);
					}
					var gn = System.Math.Log(dg) / System.Math.Log(ih);
					var gu = (gn - cc) / ch;
					if (dj)
					{
						if (!G(gu, @do))
						{
							return false;
						}
					}
					@do = gu;
					dj = true;
					fw.x(ga.ToString(), (gl) * @as, fp);
				}
			}
			// gb gets the first value past k. The title is then composed by the same rules as in
			// LinearAxis, using ff and o.
			gb = dg;
			hi = true;
			p = c(aa, ex.g, false);
			string @if = ff;
			string ir = o;
			if ((ir != null) && (ir.Length > 0))
			{
				ir = GaltaVan.Util.Prefix.AW(al) + ir;
			}
			if ((@if != null) || ((ir != null) && (X != AxisMode.r)))
			{
				var @is = ii;
				@is.Length = 0;
				if (@if != null)
				{
					@is.Append(@if);
				}
				if ((M & (1 << 3)) != 0)
				{
					if ((ir != null) && (ir.Length > 0))
					{
						if (@is.Length > 0)
						{
							@is.Append(' ');
						}
						@is.Append('(');
						@is.Append(ir);
						@is.Append(')');
					}
				}
				else if ((ir != null) && (ir.Length > 0))
				{
					if (@is.Length > 0)
					{
						@is.Append(", ");
					}
					@is.Append(ir);
				}
				fy = @is.ToString();
			}
			else
			{
				fy = (null);
			}
			return true;
		}
		/// <summary>
		/// The lower magnitude is the smaller absolute end when both ends share a sign, otherwise a
		/// thousandth of the larger one. A prefix, when chosen, scales both magnitudes, and cq, its
		/// reciprocal factor, is passed on so positions return to data units. Starting at kx(dg)
		/// minus 2, the W spacing index is raised until TryLayout succeeds with at most ew.g ticks.
		/// </summary>
		protected override void LayoutLogTicks()
		{
			// Keep tick positions-spacings as powers of 10, and multiply on that if
			// data is not in relevant area.
			var cc = System.Math.Log(ih);
			var ce = System.Math.Max(System.Math.Abs(gh.Pj()), System.Math.Abs(gh.Pb()));
			double cn;
			if ((gh.Pb() * gh.Pj()) > 0)
			{
				cn = System.Math.Min(System.Math.Abs(gh.Pj()), System.Math.Abs(gh.Pb()));
			}
			else
			{
				cn = ce * 1.0E-3;
			}
			GaltaVan.Util.Prefix co;
			double cq = 1;
			if ((X == 0) && (o != null))
			{
				co = GaltaVan.Util.Prefix.AU(System.Math.Max(System.Math.Abs(cn), System.Math.Abs(ce)));
			}
			else
			{
				co = GaltaVan.Util.Prefix.NONE;
			}
			if (co == GaltaVan.Util.Prefix.ERROR)
			{
				co = GaltaVan.Util.Prefix.NONE;
			}
			else
			{
				var cr = GaltaVan.Util.Prefix.AA(co);
				cn *= cr;
				ce *= cr;
				cq = 1F / cr;
			}
			var cs = System.Math.Log(cn) / cc;
			var cu = System.Math.Log(ce) / cc;
			// Check drawing area
			var cx = cu - cs;
			double dd;
			if (System.Math.Floor(cu) > System.Math.Floor(cs))
			{
				// eg. From 800 to 1200, and power decreasing log-ticks
				dd = 1;
			}
			else
			{
				dd = (cu - System.Math.Floor(cu));
			}
			var dg = cc * System.Math.Pow(ih, dd) * cx;
			var dj = kx(dg);
			int @do = dj - 2;
			var ds = W;
			while (true)
			{
				ds.s(@do);
				if (TryLayout(cn, ce, ds, co, cq) && (fw.T <= ew.g))
				{
					return;
				}
				@do++;
			}
		}
		public override Renderer CreateRenderer()
		{
			return null;
		}
		static LogAxis()
		{
			// B holds direction 1 and e holds -1. Forward, Inverse, DirectionOf and TryLayout
			// compare against e to choose the sign.
			B = new AxisDirection (1);
			e = new AxisDirection (-1);
			b = true;
			ii = new StringBuilder();
		}
		#region Fields
		private sealed class AxisDirection : AxisBase.ScaleValue
		{
			internal AxisDirection(double a)
			{
				b = a;
			}
		}
		#endregion
	}
	public partial class ReciprocalAxis : TransformAxis
	{
		/// <summary>
		/// The default range 1..100 is valid for the initial offset f, whose value is 0 unless set
		/// elsewhere.
		/// </summary>
		public ReciprocalAxis(ChartContext a) : base(a, AxisKind.J)
		{
			kJ(new Interval (1, 100));
		}
		public ReciprocalAxis(ChartContext a, string k, string aa, int al) : base(a, AxisKind.J, k, aa, al)
		{
			kJ(new Interval (1, 100));
		}
		public double Offset {
			get { return f; }set {
				f = value;
				// Changing the offset can make the current range cross the pole at -f. In that case
				// the range is reset to 1..100 shifted by -f. Otherwise the axis is relaid out, but
				// only once it is attached.
				if (!IsValidRange(gh))
				{
					kJ(new Interval (1 - f, 100 - f));
				}
				else
				{
					if (K != null)
					{
						Relayout();
					}
				}
			}
		}
		protected override bool IsValidRange(Interval a)
		{
			// The range is valid only if both ends lie on the same side of -f, where 1 / (k + f) is
			// undefined.
			return (a.a() + f) * (a.Pm() + f) > 0;
		}
		#region AxisTransform
		/// @brief Converts linear scale to current scale.
		protected override double Forward(ScaleValue a, double k)
		{
			// Example with f equal to 1: Forward maps 4 to 0.2, and Inverse maps 0.2 back to 1/0.2
			// - 1 = 4.
			return 1 / (k + f);
		}
		/// @brief Converts current scale to linear scale.
		protected override double Inverse(ScaleValue a, double k)
		{
			return 1 / k - f;
		}
		#endregion
	}
}
