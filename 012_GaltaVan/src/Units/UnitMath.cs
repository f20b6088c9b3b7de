/*
 * Models units as products of powered terms and renders them as text or TeX. PrefixedUnit is one
 * unit with factor 1 and a 9-slot vector holding 1.0 at its position. ScaledUnit wraps terms under
 * a fixed display string. CompoundUnit holds an array of UnitTerm entries (unit, exponent,
 * optional prefix) and caches its rendered strings per output format. Adding a prefix climbs the
 * chain: a prefixed unit becomes a ScaledUnit over itself, which becomes a CompoundUnit over
 * itself, and a CompoundUnit changes its first term's prefix; StreamWrapper is a separate
 * pass-through Stream.
 */
using System;
using System.Collections;
using GaltaVan.Util;

namespace Units
{
	internal sealed partial class PrefixedUnit : Unit
	{
		//単位１つのミニマムパーツ
		// （単位（ミニマムパーツ）を組み合わせて複合単位
		//ができていることになっている。例：km/h　=　kｍ×hの逆行列）

		internal PrefixedUnit(string name, string alias, string print, DimensionId type, int pos)
			: base(1.0, GetBase(pos), true, false, print, type)
		{
			// Without a prefix argument the unit stays at Prefix.NONE, so ToLatex and ToText print
			// only its name.
			R = name;
			n = Prefix.NONE;
		}

		internal PrefixedUnit(string name, string alias, string print, DimensionId type,
				   Prefix prefix, int pos)
			: base(1.0, GetBase(pos), true, false, print, type)
		{
			R = name;
			n = prefix;
			// The base constructor and both assignments have already run, but an invalid prefix
			// still throws ArgumentException and no object reaches the caller.
			if (!prefix.O)
			{
				throw new ArgumentException("Prefix must be valid");
			}
		}


		/// <summary>
		/// Builds the 9-slot vector with 1.0 at pos and zeros elsewhere, e.g. pos 2 gives
		/// {0,0,1,0,0,0,0,0,0}; a pos outside 0..8 throws IndexOutOfRangeException.
		/// </summary>
		static double[] GetBase(int pos)
		{
			double[] b = new double[9]; b[pos] = 1.0; return b;
		}

		public override string ToLatex(bool tex, OutputFormat pref)
		{
			// The prefix symbol is prepended only when tex is true; pref is not consulted.
			if (tex && n != Prefix.NONE)
				return Prefix.h(n) + R;
			return R;
		}

		public override string ToText(bool tex, OutputFormat pref)
		{
			if (tex && n != Prefix.NONE)
				return Prefix.h(n) + R;
			return R;
		}

		public override Unit WithPrefix(Prefix prefix)
		{
			// Asking for the current prefix returns this unchanged. Otherwise this unit becomes
			// the single exponent-1 term of a new ScaledUnit whose value is Prefix.E of the new
			// and old prefix and whose display string is the name R.
			if (prefix == this.Prefix) return this;
			String name = R, alias = "", print = c_;
			Unit.UnitTerm[] val = new Unit.UnitTerm[] { new Unit.UnitTerm(this, 1.0, prefix) };
			return new ScaledUnit(name, alias, print, val, Prefix.E(prefix, 1.0, this.Prefix));
		}

		public override double Factor
		{
			get
			{
				return 1.0;
			}
		}

		public override Prefix Prefix
		{
			get
			{
				return n;
			}
		}

		public override Prefix[] SupportedPrefixes()
		{
			return Prefix.THOUSAND_PREFIXES;
		}
	}

	internal sealed partial class ScaledUnit : Unit
	{
		/// <summary>
		/// U(pows) scaled by value and X(pows) go to the base constructor with str. print is kept
		/// apart and is the only string ToLatex and ToText return; a null pre falls back to
		/// THOUSAND_PREFIXES.
		/// </summary>
		internal ScaledUnit(string print, string alias,
				  string str, DimensionId type, UnitTerm[] pows, double value,
				  Prefix[] pre)
			: base(U(pows) * value,
				X(pows),
				true,
				false,
				str, type)
		{
			k = print;
			if (pre == null)
			{
				x = Prefix.THOUSAND_PREFIXES;
				return;
			}
			x = pre;
		}

		/// <summary>
		/// The shorter overloads fill in type (DimensionId)(-1), value 1.0 and pre null.
		/// </summary>
		internal ScaledUnit(string print, string alias,
				  string str, UnitTerm[] pows, double value)
			: this(print, alias, str, (DimensionId)(-1), pows, value, null) { }

		internal ScaledUnit(string print, string alias,
				  string str, DimensionId type, UnitTerm[] pows)
			: this(print, alias, str, type, pows, 1.0, null) { }

		internal ScaledUnit(string print, string alias,
				  string str, UnitTerm[] pows, double value,
				  Prefix[] pre)
			: this(print, alias, str, (DimensionId)(-1), pows, value, pre) { }

		internal ScaledUnit(string print, string alias,
				  string str, UnitTerm[] pows, Prefix[] pre)
			: this(print, alias, str, (DimensionId)(-1), pows, 1.0, pre) { }

		/// <summary>
		/// Both arguments are ignored, so a ScaledUnit renders as the string it was built with.
		/// </summary>
		public override string ToLatex(bool tex, OutputFormat pref)
		{
			return k;
		}

		public override string ToText(bool tex, OutputFormat pref)
		{
			return k;
		}

		public override Unit WithPrefix(Prefix prefix)
		{
			// Prefix is always NONE here, so any other prefix wraps this unit as the single
			// exponent-1 term of a new CompoundUnit carrying c_.
			if (prefix == this.Prefix) return this;
			String str = c_;
			Unit.UnitTerm[] val = new Unit.UnitTerm[] { new Unit.UnitTerm(this, 1.0, prefix) };
			return new CompoundUnit(str, val);
		}

		public override double Factor
		{
			get
			{
				return 1.0;
			}
		}

		public override Prefix Prefix
		{
			get
			{
				return Prefix.NONE;
			}
		}

		public override Prefix[] SupportedPrefixes()
		{
			return x;
		}
	}

	internal sealed partial class CompoundUnit : Unit
	{
		/// <summary>
		/// The constructors differ only in the string and the flag they pass on: this one forwards
		/// suppl, the two-argument one passes true, and the one without a string passes "" and
		/// false.
		/// </summary>
		internal CompoundUnit(string str, UnitTerm[] val, bool suppl)
			: base(U(val),
				X(val),
				suppl,
				GetSuppl(val),
				str,
				0)
		{
			M = val;
		}

		internal CompoundUnit(string str, UnitTerm[] val)
			: base(U(val),
				X(val),
				true,
				GetSuppl(val),
				str,
				0)
		{
			M = val;
		}

		internal CompoundUnit(UnitTerm[] val)
			: base(U(val),
				X(val),
				false,
				GetSuppl(val),
				"",
				0)
		{
			M = val;
		}

		static bool GetSuppl(UnitTerm[] val)
		{
			return false;
		}

		internal bool IsEmpty
		{
			get
			{
				return M.Length == 0;
			}
		}

		public override Unit WithPrefix(Prefix prefix)
		{
			// Only the first term gets the new prefix; the other term objects are shared with this
			// unit. With no terms and a prefix other than NONE, the loop is skipped and an empty
			// CompoundUnit comes back.
			if (prefix == this.Prefix) return this;
			UnitTerm[] val = new UnitTerm[M.Length];
			for (int i = 0; i < val.Length; i++)
			{
				UnitTerm vl = M[i];
				if (i == 0)
				{
					val[0] = new UnitTerm(vl.O, vl.K, prefix);
				}
				else
				{
					val[i] = vl;
				}
			}
			return new CompoundUnit(base.c_, val, false);
		}

		/// <summary>
		/// Joins the terms left to right with * (or \bullet in TeX). pref decides where negative
		/// exponents go: csFact puts every negative term behind a slash and brackets a run of two
		/// or more, xFact does so only for a lone negative term, and any other format keeps
		/// negative exponents inline. So m^1, s^-1, kg^-1 comes out shaped like m/(s*kg) under
		/// csFact but m*s^-1*kg^-1 under xFact.
		/// </summary>
		String csString(bool tex, OutputFormat pref)
		{
			Prefix lpf = Prefix.NONE;
			System.Text.StringBuilder strBld = new System.Text.StringBuilder();
			bool inBracket = false;
			bool bracketChecked = false;
			bool bracketTest = false;
			for (int i = 0; i < M.Length; i++)
			{
				UnitTerm val = M[i];
				double p;
				bool bUp = false;

				if (val.K < 0.0)
				{
					if (!bracketChecked)
					{
						// bracketTest is decided once, at the first negative term of a run, by
						// whether the next term is negative too; a positive term resets it for the
						// next run.
						bracketTest = (i < M.Length - 1) && (M[i + 1].K < 0.0);
						bracketChecked = true;
					}

					if (pref == OutputFormat.csFact)
					{
						bUp = true;
					}
					else if (pref == OutputFormat.xFact)
					{
						if (!bracketTest)
						{
							bUp = true;
						}
					}
				}
				else
				{
					bracketChecked = false;
					bracketTest = false;
				}

				if (!bUp)
				{
					if (inBracket)
					{
						strBld.Append(")");
						inBracket = false;
					}

					if (i > 0)
					{
						if (tex) strBld.Append("\\bullet ");
						else strBld.Append("*");
					}
					p = val.K;
				}
				else
				{
					if (inBracket)
					{
						if (tex) strBld.Append("\\bullet ");
						else strBld.Append("*");
					}
					else
					{
						// An empty numerator is written as 1, so a lone s^-1 in csFact renders
						// like 1/s.
						if (strBld.Length == 0) strBld.Append("1");
						if (bracketTest)
						{
							strBld.Append("/(");
							inBracket = true;
						}
						else
						{
							strBld.Append("/");
						}
					}
					// The slash already carries the sign, so s^-2 behind it prints with exponent
					// 2.
					p = -val.K;
				}

				// Only a first term with positive exponent leaves its prefix out, because ToLatex
				// and ToText put the unit's prefix in front of the cached string for it.
				if (i > 0 || val.K < 0.0)
				{
					lpf = Prefix.NONE;
					if (val.X != Prefix.Undefined)
					{
						lpf = val.X;
					}
					else
					{
						lpf = val.O.Prefix;
					}
					strBld.Append(Prefix.h(lpf));
				}

				if (tex)
				{
					strBld.Append(val.O.a(false));
				}
				else
				{
					strBld.Append(val.O.h(false));
				}

				// Exponent 1 is omitted; others use G3, so 0.3333 prints as 0.333.
				if (p != 1.0)
				{
					if (tex)
					{
						strBld.Append("{\\super ");
						strBld.Append(p.ToString("G3"));
						strBld.Append("}");
					}
					else
					{
						strBld.Append("^");
						strBld.Append(p.ToString("G3"));
					}
				}
			}

			// A bracket still open after the last term is closed here.
			if (inBracket)
			{
				strBld.Append(')');
			}

			return strBld.ToString();
		}

		public override string ToLatex(bool tex, OutputFormat pref)
		{
			// The TeX string is rebuilt only when none is cached or it was built for another
			// format; ao records the format T belongs to.
			if (T == null || ao != pref)
			{
				T = this.csString(true, pref);
				ao = pref;
			}

			if (tex && Factor > 0.0 && this.Prefix != Prefix.NONE)
				return Prefix.h(this.Prefix) + T;
			return T;
		}
		public override string ToText(bool tex, OutputFormat pref)
		{
			// Same caching as ToLatex but with q, and here the prefix is added unless it is
			// Undefined, not unless it is NONE.
			if (q == null || k != pref)
			{
				q = this.csString(false, pref);
				k = pref;
			}

			if (tex && Factor > 0.0 && this.Prefix != Prefix.Undefined)
				return Prefix.h(this.Prefix) + q;

			return q;
		}

		public override double Factor
		{
			get
			{
				// A first term m^2 gives 2.0, while s^-1, no terms or a NaN exponent give 0.0.
				if (M.Length == 0) return 0.0;
				if (!(M[0].K > 0.0)) return 0.0;
				return M[0].K;
			}
		}

		public override Prefix Prefix
		{
			get
			{
				// An explicit prefix on the first term wins; Undefined means none was set, so that
				// unit's own prefix is used.
				if (M.Length == 0) return Prefix.NONE;
				else if (M[0].X != Prefix.Undefined) return M[0].X;
				return M[0].O.Prefix;
			}
		}

		public override Prefix[] SupportedPrefixes()
		{
			// A leading negative exponent yields an empty array.
			if (0 < M.Length && 0.0 < M[0].K)
				return M[0].O.SupportedPrefixes();
			return new Prefix[0];
		}


		/// <summary>
		/// Appends each distinct id other than -1 from the terms' units to lptypes from slot cur
		/// on, checked by a linear scan of the filled slots, and returns the new fill count;
		/// lptypes must have room for every new id.
		/// </summary>
		private int LiteralType(DimensionId[] lptypes, int cur)
		{
			for (int i = 0; i < M.Length; i++)
			{
				DimensionId t = M[i].O.J();
				if (t != (DimensionId)(-1))
				{
					int k = 0;
					for (; k < cur && lptypes[k] != t; k++) //配列内にLTが有るか確認
					{ }
					if (k >= cur) //無いなら配列追加
					{
						lptypes[cur++] = t;
					}
				}
			}
			return cur;
		}

		private DimensionId[] SelectLiteral()
		{
			// Sized by Unit.ak.Length; this unit's own id goes in first so LiteralType skips the
			// terms' copies of it, and the result is trimmed to the filled count.
			DimensionId[] lptypes = new DimensionId[Unit.ak.Length];
			int cur = 0;

			if (J() != (DimensionId)(-1))
			{
				lptypes[cur++] = J();
			}
			cur = this.LiteralType(lptypes, cur);

			DimensionId[] ret = new DimensionId[cur];
			for (int i = 0; i < cur; i++) { ret[i] = lptypes[i]; }
			return ret;
		}

		/// <summary>
		/// For each term whose unit has a() other than 1, valOut is divided by a() raised to the
		/// exponent and the unit's t() times the exponent is taken off bOut. What remains is what
		/// SimpleSetUp searches again, and the set-aside terms are returned merged.
		/// </summary>
		private UnitTerm[] IllustrateAlias(out double valOut, out double[] bOut)
		{

			valOut = this.a();
			bOut = new double[9];
			int i;
			for (i = 0; i < 9; i++) { bOut[i] = t()[i]; }

			ArrayList arList = new ArrayList();

			for (i = 0; i < M.Length; i++)
			{
				if (M[i].O.a() != 1)
				{
					// A new UnitTerm is made so the exponent sums below change only the copy, not
					// the term in M.
					arList.Add(new UnitTerm(M[i].O, M[i].K, M[i].X));
					valOut /= Math.Pow(M[i].O.a(), M[i].K);
					for (int k = 0; k < 9; k++) { bOut[k] -= M[i].O.t()[k] * M[i].K; }
				}
			}

			for (i = 0; i < arList.Count - 1; i++)
			{
				UnitTerm od1 = (UnitTerm)arList[i];
				for (int j = i + 1; j < arList.Count; j++)
				{
					UnitTerm od2 = (UnitTerm)arList[j];
					// Terms of the same unit object are merged into the earlier one, and j steps
					// back after each removal so no entry is skipped; a sum of 0 drops the term,
					// e.g. u^2 with u^-2.
					if ((object)od1.O == (object)od2.O)
					{
						od1.K += od2.K;
						arList.RemoveAt(j);
						j--;
					}
				}
				if (od1.K == 0)
				{
					arList.RemoveAt(i);
					i--;
				}
			}

			UnitTerm[] ods = new UnitTerm[arList.Count];
			arList.CopyTo(ods);

			return ods;
		}

		internal static int CountNonZero(double[] b)
		{
			int ret = 0;
			for (int i = 0; i < b.Length; i++)
			{
				if (b[i] != 0) ret++;
			}

			return ret;
		}

		/// <summary>
		/// One term per nonzero slot, using the UnitRegistry.ah unit at that index, e.g.
		/// {1,0,-2,0,...} gives ah[0]^1 and ah[2]^-2.
		/// </summary>
		internal static UnitTerm[] ToTerms(double[] b)
		{
			int s = CompoundUnit.CountNonZero(b);
			UnitTerm[] ret = new UnitTerm[s];
			int j = 0;

			for (int i = 0; i < b.Length; i++)
			{
				if (b[i] != 0)
				{
					ret[j++] = new UnitTerm(UnitRegistry.ah[i], b[i]);
				}
			}

			return ret;
		}

		/// <summary>
		/// Returns how many slots stay nonzero; e.g. b {1,0,-2}, bs {1,0,-1} and k 2 give {-1,0,0}
		/// and return 1. bs and outb must be at least as long as b.
		/// </summary>
		internal static int SubtractScaled(double[] b, double[] bs, double[] outb, double k)
		{
			int f = 0;
			for (int i = b.Length - 1; i >= 0; i--)
			{
				double diff = b[i] - bs[i] * k;
				if (diff != 0) f++;
				outb[i] = diff;
			}
			return f;
		}

		/// <summary>
		/// Cost of one exponent: 2d when not negative, 2|d|+1 when negative, so 1 costs 2 and -1
		/// costs 3, which breaks ties toward positive exponents.
		/// </summary>
		private static double Evaluate(double d)
		{
			if (d < 0.0) return -d * 2 + 1;
			return d * 2;
		}

		private static double EvaluateDB(double[] b)
		{
			double sum = 0;
			for (int i = 0; i < b.Length; i++)
			{
				sum += CompoundUnit.Evaluate(b[i]);
			}
			return sum;
		}

		private static double EvaluateD(UnitTerm[] od)
		{
			double sum = 0;
			for (int i = 0; i < od.Length; i++)
			{
				sum += CompoundUnit.Evaluate(od[i].K);
			}
			return sum;
		}

		/// <summary>
		/// A candidate needs a() exactly 1, an id other than -1, and that id marked true in check.
		/// </summary>
		private static bool CheckUnit(ScaledUnit u, bool[] check)
		{
			DimensionId t = u.J();
			return (u.a() == 1)
				&& t != (DimensionId)(-1)
				&& check[(int)t];
		}

		/// <summary>
		/// Recursively writes the residual b as registry units from index st on, each at ±1, ±2 or
		/// ±3, and returns the best term list or null. Fewer terms win, then the lower summed
		/// Evaluate cost. maxLen caps how many registry units may still be picked, and bLen caps
		/// the length of an answer.
		/// </summary>
		private static UnitTerm[] CheckingRestPattern(int st, double[] b, int maxLen, int bLen, bool[] pats)
		{
			if (bLen <= 0) return null;

			int prevLen = bLen - 1;
			int nextTarget = -1;
			double nextExp = 0;
			bool prevSome = false;

			double prevCount = CompoundUnit.EvaluateDB(b);

			// The plain ToTerms(b) form is the first candidate when it fits in bLen; prevLen
			// always holds length minus one, because the picked unit is added separately.
			int bCount0 = CompoundUnit.CountNonZero(b);
			if (bCount0 <= bLen)
			{
				prevSome = true;
				prevLen = bCount0 - 1;
			}

			UnitTerm[] prevOds = null;

			if (maxLen > 0)
			{
				double[] recNext = new double[UnitRegistry.ah.Count];
				for (int i = st; i < UnitRegistry.s.Count; i++)
				{
					if (CompoundUnit.CheckUnit(UnitRegistry.s[i], pats))
					{
						// Exponents are tried in the order 1, -1, 2, -2, 3, -3.
						for (int m = 1; m <= 3; m++)
						{
							for (int k = 1; k >= -1; k -= 2)
							{
								int bCount = CompoundUnit.SubtractScaled(b, UnitRegistry.s[i].t(), recNext, m * k);
								// An exact cancellation is a one-unit answer. The limits fall to 1
								// so later units are not searched deeper, and it replaces the best
								// unless that is also one term with equal or lower cost.
								if (bCount == 0)
								{
									maxLen = 1;
									bLen = 1;
									double cs = CompoundUnit.Evaluate(m * k);
									if (!prevSome || prevLen > 0 || prevCount > cs)
									{
										prevSome = true;
										nextTarget = i;
										nextExp = m * k;
										prevCount = cs;
										prevLen = 0;
									}
								}
								else
								{
									// The limits shrink to one more than the nonzero slots left.
									// The rest is searched from i+1, so each unit is used at most
									// once and each combination is tried in one order only.
									maxLen = Math.Min(maxLen, bCount + 1);
									bLen = Math.Min(bLen, bCount + 1);
									UnitTerm[] ods = CompoundUnit.CheckingRestPattern(i + 1, recNext, maxLen - 1, bLen - 1, pats);
									if (ods != null)
									{
										if (!prevSome || ods.Length < prevLen)
										{
											prevLen = ods.Length;
											prevCount = CompoundUnit.EvaluateD(ods) + CompoundUnit.Evaluate(m * k);
											prevOds = ods;
											nextTarget = i;
											prevSome = true;
											nextExp = (m * k);
										}
										else if (ods.Length == prevLen)
										{
											double thisCount = CompoundUnit.EvaluateD(ods) + CompoundUnit.Evaluate(m * k);
											if (thisCount < prevCount)
											{
												prevLen = ods.Length;
												prevCount = thisCount;
												prevOds = ods;
												nextTarget = i;
												prevSome = true;
												nextExp = (m * k);
											}
										}
									}
								}
							}
						}
					}
				}
			}

			// With no registry unit picked, the plain form is returned when it was a candidate or
			// fits in bLen; otherwise null.
			if (!prevSome || nextTarget < 0)
			{
				if (prevSome || CompoundUnit.CountNonZero(b) <= bLen)
				{
					return CompoundUnit.ToTerms(b);
				}
			}
			else
			{
				// After an exact hit prevLen is 0, so prevOds is not read.
				UnitTerm[] currOds = new UnitTerm[prevLen + 1];
				currOds[0] = new UnitTerm(UnitRegistry.s[nextTarget], nextExp);
				for (int i = 1; i <= prevLen; i++) { currOds[i] = prevOds[i - 1]; }

				return currOds;

			}
			return null;
		}

		/// <summary>
		/// Merges and orders the terms, then searches the registry for a rewrite of t(). Each found
		/// term is mapped back onto an original term that df.O.M accepts. The product of the mapped
		/// factors must equal a() within 1e-15, or a new prefix on one term must close the gap.
		/// Failing both, one retry runs with the terms whose a() is not 1 set aside by
		/// IllustrateAlias.
		/// </summary>
		private void SimpleSetUp()
		{
			this.Sort();
			UnitTerm[] aliasNum = new UnitTerm[0];

			double valOut = this.a();
			double[] bOut = t();
			bool ERROR = false;
			bool retried = false;
			do
			{
				ERROR = false;
				int maxLen = M.Length - aliasNum.Length;
				int bLen = Math.Min(maxLen, 4);

				// When the only id is 0 the allowed ids are those in ak[0], otherwise the union of
				// ak[id] over the nonzero ids; with no ids all stay false, and only the plain form
				// can come back.
				bool[] pats = new bool[Unit.ak.Length];
				DimensionId[] osts = this.SelectLiteral();
				if (osts.Length == 1 && osts[0] == 0)
				{
					for (int i = 0; i < ak[0].Length; i++)
						pats[(int)ak[0][i]] = true;
				}
				else
				{
					for (int i = 0; i < osts.Length; i++)
					{
						if (osts[i] != 0)
						{
							for (int j = 0; j < ak[(int)osts[i]].Length; j++)
							{
								DimensionId lt = ak[(int)osts[i]][j];
								pats[(int)lt] = true;
							}
						}
					}
				}

				// Arguments go by position: bLen, at most 4, fills the maxLen slot that caps the
				// registry units picked, and maxLen fills the bLen slot that caps the answer
				// length.
				UnitTerm[] converted = CheckingRestPattern(0, bOut, bLen, maxLen, pats);

				if (converted != null)
				{
					// Nulling slots in a clone lets each original term be claimed once without
					// touching M.
					UnitTerm[] defUnits = (UnitTerm[])this.M.Clone();
					UnitTerm[] aliasArrs = new UnitTerm[converted.Length];

					double matchVal = 1;
					for (int i = 0; i < converted.Length; i++)
					{
						UnitTerm sl = converted[i];
						bool found = false;
						for (int j = 0; !found && j < this.M.Length; j++)
						{
							for (int m = 1; !found && m < 3; m++)
							{
								UnitTerm df = defUnits[j];
								if (df != null)
								{
									if (df.O.M(sl.O, Math.Abs(m / sl.K)))
									{
										defUnits[j] = null;
										int n = (sl.K < 0.0) ? -m : m;
										aliasArrs[i] = new UnitTerm(df.O, n, df.X);

										// po is a(), divided by Prefix.W of the gap between the
										// term's explicit prefix and its unit's own, then raised
										// to n; matchVal multiplies them all.
										double po = df.O.a();

										if (df.X != Prefix.Undefined)
										{
											Prefix rpf = df.X - df.O.Prefix;
											po *= 1 / Prefix.W(rpf);
										}

										if (po != 1.0 && n != 1) po = Math.Pow(po, n);
										matchVal *= po;
										found = true;
									}
								}
							}
						}
						if (!found) aliasArrs[i] = sl;
					}

					// noConNum is the factor still unexplained.
					double noConNum = valOut / matchVal;

					bool match1 = Math.Abs(noConNum - 1) < 1.0E-15;

					if (!match1)
					{
						// Each term in turn gets a prefix from Prefix.h; the first whose
						// 1/Prefix.E lies within 1e-10 of the gap is kept.
						for (int k = 0; k < aliasArrs.Length; k++)
						{
							UnitTerm Ao = aliasArrs[k];
							Prefix invLft = (Ao.X != Prefix.Undefined) ? Ao.X : Ao.O.Prefix;
							Prefix assPrf = Prefix.h(noConNum, Ao.K, invLft, Ao.O.SupportedPrefixes());
							double tv = Prefix.E(assPrf, Ao.K, invLft);
							tv = 1 / tv;
							if (Math.Abs(tv - noConNum) < 1.0E-10)
							{
								aliasArrs[k] = new UnitTerm(Ao.O, Ao.K, assPrf);
								match1 = true;
								break;
							}
						}
					}

					// Only one retry is made. Failing on the retry, or getting null from the
					// search, leaves M as Sort made it.
					if (!match1 && !retried)
					{
						ERROR = true;
						retried = true;
						aliasNum = this.IllustrateAlias(out valOut, out bOut);
					}

					if (match1)
					{
						// Set-aside terms come first, then the mapped ones, before Arrange
						// reorders by sign.
						this.M = new UnitTerm[aliasNum.Length + aliasArrs.Length];
						for (int i = 0; i < aliasNum.Length; i++)
						{
							this.M[i] = aliasNum[i];
						}
						for (int i = 0; i < aliasArrs.Length; i++)
						{
							this.M[i + aliasNum.Length] = aliasArrs[i];
						}
						this.Arrange();
					}

				}
			}
			while (ERROR);

			q = null;
			T = null;
		}

		/// <summary>
		/// A CompoundUnit source gives a new array holding the same term objects; any other unit
		/// becomes one term. Caches are not cleared here, so ApplyChange clears them.
		/// </summary>
		private void AssignBase(Unit o)
		{
			if (o is CompoundUnit)
			{
				CompoundUnit uE = (CompoundUnit)o;
				M = new UnitTerm[uE.M.Length];
				for (int i = 0; i < M.Length; i++)
				{
					M[i] = uE.M[i];
				}
				return;
			}

			this.M = new UnitTerm[1] { new UnitTerm(o) };
		}

		/// <summary>
		/// A stable split puts positive exponents first and negatives after; zero or NaN exponents
		/// fail both tests and are dropped, so [s^-1, m^1, g^0] becomes [m^1, s^-1]. csString,
		/// Factor and Prefix all read the leading term.
		/// </summary>
		private void Arrange()
		{
			UnitTerm[] ras = new UnitTerm[M.Length];
			int count = 0;
			for (int i = 0; i < M.Length; i++)
			{
				if (M[i].K > 0.0)
				{
					ras[count++] = M[i];
				}
			}
			for (int i = 0; i < M.Length; i++)
			{
				if (M[i].K < 0.0)
				{
					ras[count++] = M[i];
				}
			}

			if (count < ras.Length)
			{
				Array.Resize(ref ras, count); //振り分け
			}

			M = ras;
			q = null;
			T = null;
		}

		/// <summary>
		/// Terms with the same unit object and prefix are summed, so [m^1, s^-1, m^1] becomes [m^2,
		/// s^-1]. Each sum goes into a new UnitTerm because terms in M may be shared with other
		/// units.
		/// </summary>
		private void Sort()
		{
			ArrayList ars = new ArrayList();
			ars.AddRange(M);
			for (int i = 0; i < ars.Count - 1; i++)
			{
				UnitTerm od1 = (UnitTerm)ars[i];
				for (int j = i + 1; j < ars.Count; j++)
				{
					UnitTerm od2 = (UnitTerm)ars[j];
					if ((object)od1.O == (object)od2.O &&
						od1.X == od2.X)
					{
						od1 = new UnitTerm(od1.O, od1.K + od2.K, od1.X);
						ars[i] = od1;
						ars.RemoveAt(j);
						j--;
					}
				}
				// The last entry is not checked here, but Arrange drops a zero exponent there too.
				if (od1.K == 0.0)
				{
					ars.RemoveAt(i);
					i--;
				}
			}

			M = (UnitTerm[])ars.ToArray(typeof(UnitTerm));
			this.Arrange();
		}

		/// <summary>
		/// ArrangeVal runs the registry search; ConvertVal takes the terms of the first unit in
		/// UnitRegistry.aj, then ai, whose P(this) holds; LockPrefix merges and orders; Simplify
		/// only orders. Any other value changes nothing.
		/// </summary>
		public override void ApplyChange(UnitChange u)
		{
			if (base.k) return; //透過UMット
			switch (u)
			{
				case UnitChange.ArrangeVal:
					this.SimpleSetUp();
					break;
				case UnitChange.ConvertVal:
					Unit cnv = null;
					for (int j = 0; cnv == null && j < UnitRegistry.aj.Count; j++)
					{
						Unit bas = UnitRegistry.aj[j];
						if (bas.P(this)) cnv = bas;
					}
					for (int j = 0; cnv == null && j < UnitRegistry.ai.Count; j++)
					{
						Unit bas = UnitRegistry.ai[j];
						if (bas.P(this)) cnv = bas;
					}

					if (cnv != null)
					{
						this.AssignBase(cnv);
						q = null;
						T = null;
					}
					break;
				case UnitChange.LockPrefix:
					this.Sort();
					break;
				case UnitChange.Simplify:
					this.Arrange();
					break;
			}
		}

		/// <summary>
		/// Returns the live array, so changing its elements changes this unit without clearing the
		/// cached strings.
		/// </summary>
		internal UnitTerm[] GetTerms()
		{
			return this.M;
		}
	}

	public partial class StreamWrapper : System.IO.Stream
	{
		/// <summary>
		/// Every Stream member forwards to E, so capabilities, length and position are those of the
		/// wrapped stream.
		/// </summary>
		public StreamWrapper(System.IO.Stream s)
		{
			E = s;
		}

		public System.IO.Stream InnerStream
		{
			get
			{
				return E;
			}
		}

		public override bool CanRead
		{
			get
			{
				return E.CanRead;
			}
		}
		public override bool CanSeek
		{
			get
			{
				return E.CanSeek;
			}
		}

		public override bool CanWrite
		{
			get
			{
				return E.CanWrite;
			}
		}

		public override long Length
		{
			get
			{
				return E.Length;
			}
		}

		public override long Position
		{
			get
			{
				return E.Position;
			}
			set
			{
				E.Position = value;
			}
		}

		/// <summary>
		/// Closing the wrapper closes the inner stream too.
		/// </summary>
		public override void Close()
		{
			E.Close();
		}

		public override IAsyncResult BeginRead(byte[] buffer, int offset,
						int count, AsyncCallback callback, Object state)
		{
			return E.BeginRead(buffer, offset, count, callback, state);
		}

		public override IAsyncResult BeginWrite(byte[] buffer, int offset,
						int count, AsyncCallback callback, Object state)
		{
			return E.BeginWrite(buffer, offset, count, callback, state);
		}

		public override int EndRead(IAsyncResult asyncresult)
		{
			return E.EndRead(asyncresult);
		}

		public override void EndWrite(IAsyncResult asyncresult)
		{
			E.EndWrite(asyncresult);
		}

		public override void Flush()
		{
			E.Flush();
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			return E.Read(buffer, offset, count);
		}

		public override int ReadByte()
		{
			return E.ReadByte();
		}

		public override long Seek(long offset, System.IO.SeekOrigin loc)
		{
			return E.Seek(offset, loc);
		}

		public override void SetLength(long value)
		{
			E.SetLength(value);
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			E.Write(buffer, offset, count);
		}

		public override void WriteByte(byte b)
		{
			E.WriteByte(b);
		}

		/// <summary>
		/// The current inner stream, if any, is closed before the new one is stored.
		/// </summary>
		protected void ReplaceStream(System.IO.Stream s)
		{
			if (E != null) E.Close();
			this.E = s;
		}

	}
}
