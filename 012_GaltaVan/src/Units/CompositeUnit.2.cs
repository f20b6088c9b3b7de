/*
 * Represents a unit as an ordered array of terms, each a unit raised to a power with an optional
 * prefix. The constructors pass the terms to static helpers that compute the SI factor and
 * dimensions for the base class, then keep the array in factors. The display methods build markup
 * or plain text from the terms and cache one string per style in symbol and name. ApplyOperation
 * rewrites factors in place: it can merge and reorder terms, swap in an equivalent unit from Bases
 * or Derived, or search ScaledUnits for a shorter equal expression. Every rewrite clears the
 * cached strings.
 */
using System;
using System.Text;
using System.Collections;
using GaltaVan.Util;

namespace Units
{
	/// <summary>Unit composed of powers of other units.</summary>
	sealed partial class CompositeUnit : Unit
	{
		/// <summary>
		/// The base arguments are computed from p before the body runs. The array is then kept by
		/// reference, so later changes the caller makes to p show through factors but not in the
		/// base SI factor.
		/// </summary>
		internal CompositeUnit(string n, UnitTerm[] p) :
			base(reduceBaseUnitFactors(p), combineDimensions(p), true, useEquals(p), n, BaseDimension.Dimensionless)
		{
			this.factors = p;
		}

		internal CompositeUnit(UnitTerm[] p) :
			base(reduceBaseUnitFactors(p), combineDimensions(p), false, useEquals(p), "", BaseDimension.Dimensionless)
		{
			this.factors = p;
		}

		/// <summary>
		/// Ignores f and returns false, so both constructors pass false for this base argument.
		/// </summary>
		private static bool useEquals(UnitTerm[] f)
		{
			return false;
		}

		internal bool IsEmpty()
		{
			return factors.Length == 0;
		}

		// mixed
		private string makeSymbol(bool useprefixes, UnitNameStyle p)
		{
			// The useprefixes flag picks the format: true gives markup with \bullet separators and
			// {\super n} exponents, false gives plain * and ^n. SCREEN style writes every
			// negative-power term after a slash with its power negated. CONVENTIONAL does that
			// only for a lone negative term and leaves runs of two or more in line with negative
			// exponents. Any other style keeps every term in line.
			Prefix ur = Prefix.NONE;
			StringBuilder sb = new StringBuilder();

			bool denom = false;
			bool par_last = false;
			bool par_start = false;

			for (int i = 0; i < factors.Length; i++)
			{
				UnitTerm f = factors[i];
				double pow;
				bool display_in_denom = false;
				if (f.factor < 0)
				{
					// par_start makes the look-ahead happen only at the first term of a negative
					// run, so par_last stays fixed for the whole run. It is true when the run has
					// at least two terms, and such a run is bracketed as /(...).
					if (!par_start)
					{
						par_last = i < factors.Length - 1 && factors[i + 1].factor < 0;
						par_start = true;
					}
					if (p == UnitNameStyle.SCREEN)
					{
						display_in_denom = true;
					}
					else if (p == UnitNameStyle.CONVENTIONAL)
					{
						if (!par_last)
						{
							display_in_denom = true;
						}
					}
				}
				else
				{
					par_start = false;
					par_last = false;
				}
				if (!display_in_denom)
				{
					if (denom)
					{
						sb.Append(")");
						denom = false;
					}
					if (i > 0)
					{
						if (useprefixes)
						{
							sb.Append("\\bullet ");
						}
						else
						{
							sb.Append("*");
						}
					}
					pow = f.factor;
				}
				else
				{
					if (denom)
					{
						if (useprefixes)
						{
							sb.Append("\\bullet ");
						}
						else
						{
							sb.Append("*");
						}
					}
					else
					{
						// A leading negative term has nothing to divide, so 1 is written first, as
						// in 1/s.
						if (sb.Length == 0)
						{
							sb.Append("1");
						}
						// Example in SCREEN style with terms a^1, b^-1, c^-2: at b the run has two
						// terms, so /( opens a group. c is joined with a separator and given
						// exponent 2, and the loop end closes the group. Apart from prefix symbols
						// and number formatting, the markup is a/(b\bullet c{\super 2}).
						if (par_last)
						{
							sb.Append("/(");
							denom = true;
						}
						else
						{
							sb.Append("/");
						}
					}
					pow = -f.factor;
				}
				// Every term except a positive first one gets its prefix symbol here. The term's
				// own prefix is used unless it is UNDEFINED, in which case the unit's prefix is
				// used.
				if (i > 0 || f.factor < 0)
				{
					ur = Prefix.NONE;
					if (f.definedPrefix != Prefix.UNDEFINED)
					{
						ur = f.definedPrefix;
					}
					else
					{
						ur = f.unit.definedPrefix;
					}
					sb.Append(Prefix.GetSymbol(ur));
				}
				if (useprefixes)
				{
					sb.Append(f.unit.GetName(false));
				}
				else
				{
					sb.Append(f.unit.GetPluralName(false));
				}
				// pow is the displayed power, already sign-flipped for terms below the slash, so a
				// power of -1 written under a slash shows no exponent.
				if (pow != 1.0)
				{
					if (useprefixes)
					{
						sb.Append("{\\super ");
						NumberFormatter.AppendFormatted(pow, "###.", sb);
						sb.Append("}");
					}
					else
					{
						sb.Append("^");
						NumberFormatter.AppendFormatted(pow, "###.", sb);
					}
				}
			}

			if (denom)
			{
				sb.Append(')');
			}
			return sb.ToString();
		}


		// Functional: return symbol, possibly with prefix.
		public override string GetName(bool useprefixes, UnitNameStyle p)
		{
			// cache it
			if (symbol == null || symbolconv != p)
			{
				// Only one style is cached at a time; a call with another style rebuilds the
				// string and overwrites the cache.
				symbol = makeSymbol(true, p);
				symbolconv = p;
			}
			// A prefix is prepended only when requested, when the first term's power is positive
			// (Magnitude above zero) and when definedPrefix is not NONE.
			if (useprefixes && Magnitude() > 0.0 && definedPrefix != Prefix.NONE)
			{
				return Prefix.GetSymbol(definedPrefix) + symbol;
			}
			else
			{
				return symbol;
			}
		}

		// Functional: return name, possibly with prefix.
		public override string GetPluralName(bool useprefixes, UnitNameStyle p)
		{
			// cache it
			if (name == null || nameconv != p)
			{
				name = makeSymbol(false, p);
				nameconv = p;
			}
			if (useprefixes && Magnitude() > 0.0 && definedPrefix != Prefix.UNDEFINED)
			{
				return Prefix.GetSymbol(definedPrefix) + name;
			}
			else
			{
				return name;
			}
		}

		// functional: return prefixed value
		public override double Magnitude()
		{
			// Returns the first term's power if it is positive, otherwise 0. An empty list, a
			// negative first power and NaN all give 0, since !(x > 0.0) holds for NaN. Example:
			// terms m^2, s^-1 give 2.
			if (factors.Length == 0)
			{
				return 0.0;
			}
			if (!(factors[0].factor > 0.0))
			{
				return 0.0;
			}
			else
			{
				return factors[0].factor;
			}
		}

		// functional: return definition
		public override Prefix DefaultPrefix()
		{
			if (factors.Length == 0)
			{
				return Prefix.NONE;
			}
			if (factors[0].definedPrefix != Prefix.UNDEFINED)
			{
				return factors[0].definedPrefix;
			}
			else
			{
				return factors[0].unit.definedPrefix;
			}
		}

		// mixed: which prefixes are allowed
		public override Prefix[] GetSupportedPrefixes()
		{
			if (factors.Length > 0 && factors[0].factor > 0)
			{
				return factors[0].unit.GetSupportedPrefixes();
			}
			else
			{
				return new Prefix[0];
			}
		}

		/// <summary>
		/// Appends to ays, from position z on, each distinct known OwnSIQ of the term units and
		/// returns the new count. Example: z = 1 with ays[0] = A, and units giving A, B, Unknown,
		/// B, returns 2 with ays = A, B.
		/// </summary>
		private int combineOneSIU(BaseDimension[] ays, int z)
		{
			for (int i = 0; i < factors.Length; i++)
			{
				BaseDimension q = factors[i].unit.OwnSIQ();
				if (q != BaseDimension.Unknown)
				{
					int j = 0;
					for (; j < z; j++)
					{
						if (ays[j] == q)
						{
							break;
						}
					}
					if (j >= z)
					{
						ays[z++] = q;
					}
				}
			}
			return z;
		}

		private BaseDimension[] combineSIQ()
		{
			BaseDimension[] ays = new BaseDimension[DimensionalTypes.Length];
			int z = 0;

			if (OwnSIQ() != BaseDimension.Unknown)
			{
				ays[z++] = OwnSIQ();
			}
			z = this.combineOneSIU(ays, z);
			BaseDimension[] qa2 = new BaseDimension[z];
			for (int i = 0; i < z; i++)
			{
				qa2[i] = ays[i];
			}
			return qa2;
		}

		/// <summary>
		/// Puts the terms whose unit SI factor is not 1 into a merged list and leaves the remainder
		/// in fs and ds. Both start from this unit's SI factor and nine dimension entries. Each
		/// such term divides fs by SIFactor^power and subtracts its dimensions times its power from
		/// ds. Example: a term with SI factor 1000 and power 2 divides fs by 1e6.
		/// </summary>
		private UnitTerm[] combineFactors(out double fs, out double[] ds)
		{
			fs = this.SIFactor();
			ds = new double[9];
			for (int i = 0; i < 9; i++)
			{
				ds[i] = this.Dimensions()[i];
			}
			ArrayList fv = new ArrayList();
			for (int i = 0; i < factors.Length; i++)
			{
				if (factors[i].unit.SIFactor() != 1.0)
				{
					// Copies are stored, so the in-place power merge below changes only these
					// copies and never the terms in factors.
					fv.Add(new UnitTerm(factors[i].unit, factors[i].factor, factors[i].definedPrefix));
					fs = fs / Math.Pow(factors[i].unit.SIFactor(), factors[i].factor);
					for (int j = 0; j < 9; j++)
					{
						ds[j] = ds[j] - factors[i].unit.Dimensions()[j] * factors[i].factor;
					}
				}
			}
			// Merges copies of the same unit by adding their powers, whatever their prefixes, and
			// removes sums of 0. The j-- and i-- steps revisit the index that RemoveAt refilled.
			for (int i = 0; i < fv.Count - 1; i++)
			{
				UnitTerm a = (UnitTerm) fv[i];
				for (int j = i + 1; j < fv.Count; j++)
				{
					UnitTerm b = (UnitTerm) fv[j];
					if (a.unit == b.unit)
					{
						a.factor += b.factor;
						fv.RemoveAt(j);
						j--;
					}
				}
				if (a.factor == 0.0)
				{
					fv.RemoveAt(i);
					i--;
				}
			}
			UnitTerm[] bfl = new UnitTerm[fv.Count];
			fv.CopyTo(bfl);
			return bfl;
		}

		internal static int CountNonZero(double[] dims)
		{
			int c = 0;
			for (int i = 0; i < dims.Length; i++)
			{
				if (dims[i] != 0.0)
				{
					c++;
				}
			}
			return c;
		}

		/// <summary>
		/// Writes the vector in base units: one term per nonzero entry, with BaseUnits[i] as the
		/// unit, so BaseUnits must follow the dimension order. Example: [0, 2, 0, -1] gives
		/// BaseUnits[1]^2, BaseUnits[3]^-1.
		/// </summary>
		internal static UnitTerm[] ToTerms(double[] dims)
		{
			int c = CountNonZero(dims);
			UnitTerm[] ts = new UnitTerm[c];
			int j = 0;
			for (int i = 0; i < dims.Length; i++)
			{
				if (dims[i] != 0.0)
				{
					ts[j++] = new UnitTerm(BaseUnits[i], dims[i]);
				}
			}
			return ts;
		}

		/// <summary>
		/// Fills residual with dd - trial*s and returns the number of nonzero entries. Example: dd
		/// = [1, -2], trial = [1, -1], s = 1 give [0, -1] and 1.
		/// </summary>
		internal static int SubtractScaled(double[] dd, double[] trial, double[] residual, double s)
		{
			int c = 0;
			int i = dd.Length;
			while (--i >= 0)
			{
				double q = dd[i] - trial[i]*s;
				if (q != 0.0)
				{
					c++;
				}
				residual[i] = q;
			}
			return c;
		}

		/// <summary>
		/// Cost of one power: 2r for positive r and 2|r| + 1 for negative r, so 2 rates 4, -2 rates
		/// 5 and 0 rates 0. The overloads below sum this over a vector or a term list.
		/// </summary>
		private static double rateResidual(double r)
		{
			if (r < 0.0)
			{
				return -r*2 + 1;
			}
			else
			{
				return r*2;
			}
		}

		private static double rateResidual(double[] r)
		{
			double q = 0;
			for (int i = 0; i < r.Length; i++)
			{
				q += rateResidual(r[i]);
			}
			return q;
		}

		private static double rateResidual(UnitTerm[] fl)
		{
			double q = 0;
			for (int i = 0; i < fl.Length; i++)
			{
				q += rateResidual(fl[i].factor);
			}
			return q;
		}

		private static bool tryThis(ScaledUnit pu, bool[] ok)
		{
			BaseDimension q = pu.OwnSIQ();
			return pu.SIFactor() == 1.0 && q != BaseDimension.Unknown && ok[(int) q];
		}

		/// <summary>
		/// Recursively looks for the fewest terms that write dims as one scaled unit raised to ±1,
		/// ±2 or ±3, followed by a solution for the residual. Base units from ToTerms are the
		/// fallback at every level. startpu moves past each chosen unit, so along one path a unit
		/// appears at most once and in index order. loops bounds the depth and bestn the term
		/// count. Ties in length go to the lower rateResidual total, and null means nothing fits in
		/// bestn terms.
		/// </summary>
		private static UnitTerm[] likes(int startpu, double[] dims, int loops, int bestn, bool[] oksiu)
		{
			if (bestn <= 0)
			{
				return null;
			}

			int besti = bestn - 1;
			int bestj = -1;
			double bestx = 0;
			bool found = false;
			double bestr = rateResidual(dims);
			int ndims = CountNonZero(dims);
			// If the base-unit form already fits, it counts as found with besti = ndims - 1 terms
			// after the first. Example: 3 nonzero entries and bestn = 4 give besti = 2, and an
			// exact scaled match then wins because besti > 0.
			if (ndims <= bestn)
			{
				found = true;
				besti = ndims - 1;
			}

			UnitTerm[] bestBFlist = null;
			if (loops > 0)
			{
				double[] trial = new double[BaseUnits.Length];
				for (int i = startpu; i < ScaledUnits.Length; i++)
				{
					if (tryThis(ScaledUnits[i], oksiu))
					{
						for (int j = 1; j <= 3; j++)
						{
							for (int k = 1; k >= -1; k -= 2)
							{
								int n = SubtractScaled(dims, ScaledUnits[i].Dimensions(), trial, j*k);
								if (n == 0)
								{
									// Exact single-term match. Setting loops and bestn to 1 makes
									// every later recursive call at this level get 0 for both and
									// return null. From then on, only another exact match with a
									// lower rating can replace this one.
									loops = 1;
									bestn = 1;
									double res = rateResidual(j*k);
									if (!found || besti > 0 || bestr > res)
									{
										found = true;
										bestj = i;
										bestx = j*k;
										bestr = res;
										besti = 0;
									}
								}
								else
								{
									// A residual with n nonzero entries fits in n base-unit terms,
									// so the depth and term budgets are capped at n + 1. The caps
									// stay in place for the remaining candidates of this level.
									loops = Math.Min(loops, n+1);
									bestn = Math.Min(bestn, n+1);
									UnitTerm[] bfl2 = likes(i + 1, trial, loops - 1, bestn - 1, oksiu);
									if (bfl2 != null)
									{
										if (!found || bfl2.Length < besti)
										{
											besti = bfl2.Length;
											bestr = rateResidual(bfl2) + rateResidual(j*k);
											bestBFlist = bfl2;
											bestj = i;
											found = true;
											bestx = j*k;
										}
										else if (bfl2.Length == besti)
										{
											double res = rateResidual(bfl2) + rateResidual(j*k);
											if (res < bestr)
											{
												besti = bfl2.Length;
												bestr = res;
												bestBFlist = bfl2;
												bestj = i;
												found = true;
												bestx = j*k;
											}
										}
									}
								}
							}
						}
					}
				}
			}

			if (!found || bestj < 0)
			{
				if (found || CountNonZero(dims) <= bestn)
				{
					return ToTerms(dims);
				}
				else
				{
					return null;
				}
			}

			// besti is 0 for an exact match, so bestBFlist is only read when a residual list was
			// kept.
			UnitTerm[] bfl = new UnitTerm[besti + 1];
			bfl[0] = new UnitTerm(ScaledUnits[bestj], bestx);
			for (int i = 1; i <= besti; i++)
			{
				bfl[i] = bestBFlist[i - 1];
			}
			return bfl;
		}

		/// <summary>
		/// Rewrites factors as a product of its own units with small integer powers, guided by
		/// likes(). After simplify, it searches for a short expression of the dimension vector and
		/// maps each found term onto an unused existing term that is compatible at power 1 or 2.
		/// The result is kept only if the SI factors agree, possibly after adjusting one prefix.
		/// Otherwise the search is retried once, with non-unit-factor terms set aside by
		/// combineFactors; those terms then lead the new list.
		/// </summary>
		private void toEquals()
		{
			this.simplify();

			UnitTerm[] bfl = new UnitTerm[0];

			double fs = this.SIFactor();
			double[] ds = this.Dimensions();
			bool changed;
			bool simplified = false;

			do
			{
				changed = false;
				int remaining = factors.Length - bfl.Length;
				int bigi = Math.Min(remaining, 4);
				bool[] oksiu = new bool[DimensionalTypes.Length];

				BaseDimension[] uc = this.combineSIQ();
				int ucl = uc.Length;
				// A dimensionless unit allows the quantities in DimensionalTypes[0]. Otherwise
				// each non-dimensionless quantity from combineSIQ adds its DimensionalTypes row to
				// the oksiu mask read by tryThis.
				if (ucl == 1 && uc[0] == BaseDimension.Dimensionless)
				{
					for (int i = 0; i < DimensionalTypes[0].Length; i++)
					{
						oksiu[(int)DimensionalTypes[0][i]] = true;
					}
				}
				else
				{
					for (int i = 0; i < ucl; i++)
					{
						if (uc[i] != BaseDimension.Dimensionless)
						{
							for (int j = 0; j < DimensionalTypes[(int)uc[i]].Length; j++)
							{
								BaseDimension ci = DimensionalTypes[(int)uc[i]][j];
								oksiu[(int)ci] = true;
							}
						}
					}
				}

				UnitTerm[] bfl3 = likes(0, ds, bigi, remaining, oksiu);

				if (bfl3 != null)
				{
					// A matched term is nulled in this copy so it cannot match twice, while
					// factors stays untouched until the result is accepted.
					UnitTerm[] fu = (UnitTerm[])factors.Clone();

					UnitTerm[] equalFactors = new UnitTerm[bfl3.Length];
					double fn = 1.0;
					for (int i = 0; i < bfl3.Length; i++)
					{
						UnitTerm bf3 = bfl3[i];
						bool matched = false;
						// what units do we use to equate the two values
						for (int j = 0; !matched && j < factors.Length; j++)
						{
							for (int k = 1; !matched && k < 3; k++)
							{
								UnitTerm bfj = fu[j];
								if (bfj != null && bfj.unit.IsCompatible(bf3.unit, Math.Abs(k/bf3.factor)))
								{
									fu[j] = null;
									int fj = bf3.factor<0 ? -k : k;
									equalFactors[i] = new UnitTerm(bfj.unit, fj, bfj.definedPrefix);
									// fo is the SI factor this term contributes. It starts as the
									// unit's factor, is scaled by the reciprocal of the
									// prefix-difference factor if the term has its own prefix, and
									// is then raised to fj. fn is the product of fo over all
									// matched terms.
									double fo = bfj.unit.SIFactor();
									if (bfj.definedPrefix != Prefix.UNDEFINED)
									{
										Prefix fp = bfj.definedPrefix - bfj.unit.definedPrefix;
										fo *= 1/Prefix.GetFactor(fp);
									}
									if (fo != 1.0 && fj != 1)
										fo = Math.Pow(fo, fj);
									fn *= fo;
									matched = true;
								}
							}
						}
						if (!matched)
						{
							// nothing matched
							equalFactors[i] = bf3;
						}
					}
					// fr is the leftover ratio of SI factors. If it is not within 1e-15 of 1, each
					// term in turn gets the prefix Prefix.GetPrefix suggests for fr. The first
					// term whose inverted prefixed value is within 1e-10 of fr keeps that prefix.
					double fr = fs/fn;

					bool okay = Math.Abs (fr - 1) < 1E-15;

					if (!okay)
					{
						for (int i = 0; i < equalFactors.Length; i++)
						{
							UnitTerm ef = equalFactors[i];
							Prefix fp = ef.definedPrefix != Prefix.UNDEFINED ? ef.definedPrefix : ef.unit.definedPrefix;
							Prefix fpt = Prefix.GetPrefix(fr, ef.factor, fp, ef.unit.GetSupportedPrefixes());
							double fpv = Prefix.GetPrefixedValue(fpt, ef.factor, fp);
							fpv = 1/fpv;
							if (Math.Abs(fpv - fr) < 1E-10)
							{
								equalFactors[i] = new UnitTerm(ef.unit, ef.factor, fpt);
								okay = true;
								break;
							}
						}
					}

					// The simplified flag limits the combineFactors fallback to one try, and
					// changed reruns the search with the reduced fs and ds.
					if (!okay && !simplified)
					{
						changed = true;
						simplified = true;
						bfl = combineFactors(out fs, out ds);
					}

					if (okay)
					{
						this.factors = new UnitTerm[bfl.Length + equalFactors.Length];
						for (int i = 0; i < bfl.Length; i++) {
							factors[i] = bfl[i];
						}
						for (int i = 0; i < equalFactors.Length; i++) {
							factors[i+bfl.Length] = equalFactors[i];
						}
						this.reset ();
					}
				}
			} while (changed);

			name = null;
			symbol = null;
		}

		private void setFrom(Unit pu)
		{
			if (pu is CompositeUnit)
			{
				CompositeUnit cceu = (CompositeUnit) pu;
				this.factors = new UnitTerm[cceu.factors.Length];
				for (int i = 0; i < factors.Length; i++)
				{
					factors[i] = cceu.factors[i];
				}
			}
			else
			{
				this.factors = new UnitTerm[]{new UnitTerm(pu)};
			}
		}

		// order terms with positive powers first, then negative powers, dropping zero powers
		private void reset()
		{
			// Both passes keep the relative order of terms, and a power of 0 or NaN fails both
			// tests and is dropped. Example: s^-1, m^2, k^0 becomes m^2, s^-1.
			UnitTerm[] fa = new UnitTerm[factors.Length];
			int n = 0;
			for (int i = 0; i < factors.Length; i++)
			{
				if (factors[i].factor > 0.0)
				{
					fa[n++] = factors[i];
				}
			}
			for (int i = 0; i < factors.Length; i++)
			{
				if (factors[i].factor < 0.0)
				{
					fa[n++] = factors[i];
				}
			}
			if (n < fa.Length)
			{
				fa = (UnitTerm[]) ArrayUtil.Truncate(fa, n);
			}
			factors = fa;
			name = null;
			symbol = null;
		}

		private void simplify()
		{
			// Merges terms with the same unit and prefix into a new term, so shared term objects
			// are not altered, and drops sums of 0. Example: m, s^-1, m gives m^2, s^-1, while one
			// unit under two prefixes stays as two terms.
			ArrayList fv = new ArrayList();
			fv.AddRange(factors);

			for (int i = 0; i < fv.Count - 1; i++)
			{
				UnitTerm a = (UnitTerm) fv[i];
				for (int j = i + 1; j < fv.Count; j++)
				{
					UnitTerm b = (UnitTerm) fv[j];
					if (a.unit == b.unit && a.definedPrefix == b.definedPrefix)
					{
						a = new UnitTerm(a.unit, a.factor + b.factor, a.definedPrefix);
						fv[i] = a;
						fv.RemoveAt(j);
						j--;
					}
				}
				if (a.factor == 0.0)
				{
					fv.RemoveAt(i);
					i--;
				}
			}

			factors = (UnitTerm[]) fv.ToArray(typeof (UnitTerm));
			this.reset();
		}

		// mixed
		public override void ApplyOperation(UnitOperation r)
		{
			if (IsUnity)
			{
				return;
			}
			switch (r)
			{
				case UnitOperation.EQ:
					toEquals();
					return;

				// Takes the first unit that IsEquivalent to this one, searching Bases before
				// Derived. If there is no match, the terms are left unchanged.
				case UnitOperation.FACTOR:
					Unit bu = null;
					for (int i = 0; bu == null && i < Bases.Length; i++)
					{
						Unit pu = Bases[i];
						if (pu.IsEquivalent(this))
						{
							bu = pu;
						}
					}
					for (int i = 0; bu == null && i < Derived.Length; i++)
					{
						Unit pu = Derived[i];
						if (pu.IsEquivalent(this))
						{
							bu = pu;
						}
					}

					if (bu != null)
					{
						setFrom(bu);
						name = null;
						symbol = null;
					}
					return;

				case UnitOperation.SIMPLE:
					simplify();
					return;

				case UnitOperation.FULL:
					reset();
					return;

				default:
					return;
			}
		}

		/// <summary>
		/// Returns the internal array itself. Writes through it do not clear the cached name and
		/// symbol.
		/// </summary>
		internal UnitTerm[] GetTerms()
		{
			return factors;
		}
	}
}
