using System;
using GaltaVan.Util;
using System.Collections;

namespace Units
{
    /// <summary>
    /// A fundamental unit, optionally with a metric prefix.
    /// </summary>
    internal sealed class PrefixedBaseUnit : Unit
    {
        private readonly String fullName;
        private readonly Prefix prefix;

        /// <summary>
        /// Creates a fundamental unit without prefix.
        /// </summary>
        /// <param name="name">The full name of the unit.</param>
        /// <param name="symbol">The ASCII unit symbol.</param>
        /// <param name="symbolTEX">The TeX unit symbol.</param>
        /// <param name="basis">The unit basis.</param>
        /// <param name="fundamental">The fundamental unit.</param>
        internal PrefixedBaseUnit(String name, String symbol, String symbolTEX, UnitIndex basis, int fundamental)
            : base(1.0, createExponents(fundamental), true, false, symbolTEX, basis)
        {
            fullName = name;
            prefix = Prefix.NONE;
        }

        /// <summary>
        /// Creates a fundamental unit with the given prefix.
        /// </summary>
        /// <param name="name">The full name of the unit.</param>
        /// <param name="symbol">The ASCII unit symbol.</param>
        /// <param name="symbolTEX">The TeX unit symbol.</param>
        /// <param name="basis">The unit basis.</param>
        /// <param name="prefix">The metric unit's prefix.</param>
        /// <param name="fundamental">The fundamental unit.</param>
        internal PrefixedBaseUnit(String name, String symbol, String symbolTEX, UnitIndex basis, Prefix prefix, int fundamental)
            : base(1.0, createExponents(fundamental), true, false, symbolTEX, basis)
        {
            fullName = name;
            this.prefix = prefix;
            // The prefix is checked only after the fields are set, so an invalid prefix throws out
            // of the constructor and no instance is returned.
            if (!prefix.valid)
            {
                throw new ArgumentException("Prefix must be valid");
            }
        }

        /// <summary>
        /// Builds an exponent vector with a single 1 at the given fundamental index; the index must
        /// lie in 0..8 or the array store throws.
        /// </summary>
        private static double[] createExponents(int index)
        {
            double[] b = new double[9];
            b[index] = 1f;
            return b;
        }

        public override String GetLatexSymbol(bool tex, UnitFormat format)
        {
            // Prefixes are applied only in TeX mode; plain mode always returns the bare name even
            // when a prefix is set.
            if (tex && prefix != Prefix.NONE)
            {
                return Prefix.ID(prefix) + fullName;
            }
            return fullName;
        }

        public override String GetPlainSymbol(bool tex, UnitFormat format)
        {
            if (tex && prefix != Prefix.NONE)
            {
                return Prefix.ID(prefix) + fullName;
            }
            return fullName;
        }

        public override double Multiplier
        {
            get
            {
                return 1.0;
            }
        }

        public override Prefix UnitPrefix
        {
            get
            {
                return prefix;
            }
        }

        public override Prefix[] AllowedPrefixes()
        {
            return Prefix.THOUSAND_PREFIXES;
        }
    }


    /// <summary>
    /// A named unit defined by a product of other units.
    /// </summary>
    internal sealed class SymbolicDerivedUnit : Unit
    {
        private readonly String fullName;
        private readonly Prefix[] prefixes;

        /// <summary>
        /// Creates a derived unit.
        /// </summary>
        /// <remarks>Creates a derived unit with the given parameters.</remarks>
        /// <param name="name">The full name of the unit.</param>
        /// <param name="symbol">The ASCII unit symbol.</param>
        /// <param name="symbolTex">The TeX unit symbol.</param>
        /// <param name="basis">The unit basis.</param>
        ///  <param name="definition">The definition of the unit.</param>
        ///  <param name="coefficient">A coefficient (ratio) between the definition and the unit.</param>
        /// <param name="prefixes">The available prefixes for the unit. If null, a metric unit is assumed.</param>
		internal SymbolicDerivedUnit(String name, String symbol, String symbolTex, UnitIndex basis, Unit.UnitTerm[] definition,
			double coefficient, Prefix[] prefixes)
            : base(Unit.getTermCoefficient(definition) * coefficient,
			Unit.getTermCoefficients(definition), true, false, symbolTex, basis)
		{
			this.fullName = name;
			// A null prefix list falls back to the thousand-step prefixes, so the allowed prefixes
			// are never null.
			if (prefixes == null)
			{
				prefixes = Prefix.THOUSAND_PREFIXES;
			}
			this.prefixes = prefixes;
		}
		/// <summary>
		/// Creates a derived unit without basis.
		/// </summary>
		/// <param name="name">The full name of the unit.</param>
		/// <param name="symbol">The ASCII unit symbol.</param>
		/// <param name="symbolTex">The TeX unit symbol.</param>
		///  <param name="definition">The definition of the unit.</param>
		///  <param name="coefficient">A coefficient (ratio) between the definition and the unit.</param>
		internal SymbolicDerivedUnit(String name, String symbol, String symbolTex, Unit.UnitTerm[] definition,
			double coefficient)
            : this(name, symbol, symbolTex, UnitIndex.UNDEFINED, definition, coefficient, null)
		{
		}
		/// <summary>
		/// Creates a derived unit with the given basis.
		/// </summary>
		/// <param name="name">The full name of the unit.</param>
		/// <param name="symbol">The ASCII unit symbol.</param>
		/// <param name="symbolTex">The TeX unit symbol.</param>
		/// <param name="basis">The unit basis.</param>
		///  <param name="definition">The definition of the unit.</param>
		internal SymbolicDerivedUnit(String name, String symbol, String symbolTex, UnitIndex basis,
			Unit.UnitTerm[] definition)
            : this(name, symbol, symbolTex, basis, definition, 1.0f, null)
		{
		}
		/// <summary>
		/// Creates a derived unit without basis.
		/// </summary>
		/// <param name="name">The full name of the unit.</param>
		/// <param name="symbol">The ASCII unit symbol.</param>
		/// <param name="symbolTex">The TeX unit symbol.</param>
		///  <param name="definition">The definition of the unit.</param>
		///  <param name="coefficient">A coefficient (ratio) between the definition and the unit.</param>
		///  <param name="prefixes">The available prefixes for the unit. If null, a metric unit is assumed.</param>
		internal SymbolicDerivedUnit(String name, String symbol, String symbolTex,
			Unit.UnitTerm[] definition, double coefficient, Prefix[] prefixes)
            : this(name, symbol, symbolTex, UnitIndex.UNDEFINED, definition, coefficient, prefixes)
		{
		}
		/// <summary>
		/// Creates a derived unit without basis.
		/// </summary>
		/// <param name="name">The full name of the unit.</param>
		/// <param name="symbol">The ASCII unit symbol.</param>
		/// <param name="symbolTex">The TeX unit symbol.</param>
		///  <param name="definition">The definition of the unit.</param>
		///  <param name="prefixes">The available prefixes for the unit. If null, a metric unit is assumed.</param>
		internal SymbolicDerivedUnit(String name, String symbol, String symbolTex,
			Unit.UnitTerm[] definition, Prefix[] prefixes)
            : this(name, symbol, symbolTex, UnitIndex.UNDEFINED, definition, 1.0f, prefixes)
		{
		}
		public override String GetLatexSymbol(bool tex, UnitFormat format)
		{
			return fullName;
		}
		public override String GetPlainSymbol(bool tex, UnitFormat format)
		{
			return fullName;
		}
		public override double Multiplier
		{
			get
			{
				return 1.0;
			}
		}
		public override Prefix UnitPrefix
		{
			get
			{
				return Prefix.NONE;
			}
		}
		public override Prefix[] AllowedPrefixes()
		{
			return prefixes;
		}
	}

	/// <summary>
	/// A unit made up of a product of unit terms with exponents.
	/// </summary>
	internal sealed class CompoundUnit : Unit
	{
		private Unit.UnitTerm[] terms;
		private String formatted;
		private UnitFormat oldformat;
		private String formattedName;
		private UnitFormat oldformatName;

		/// <summary>
		/// Creates a new named compound unit.
		/// </summary>
		/// <param name="name">The symbol of the unit.</param>
		///  <param name="definition">The terms that define the unit.</param>
		internal CompoundUnit(String name, Unit.UnitTerm[] definition)
            : base(Unit.getTermCoefficient(definition), Unit.getTermCoefficients(definition), true,
                initterms(definition), name, UnitIndex.NONE)
		{
			terms = definition;
		}
		/// <summary>
		/// Creates a new unnamed compound unit.
		/// </summary>
		///  <param name="definition">The terms that define the unit.</param>
		internal CompoundUnit(Unit.UnitTerm[] definition)
            : base(Unit.getTermCoefficient(definition),
			Unit.getTermCoefficients(definition), false,
            initterms(definition), "", UnitIndex.NONE)
		{
			terms = definition;
		}

		private static bool initterms(Unit.UnitTerm[] terms)
		{
            return false;
		}

		/// <summary>
		/// Tests whether the unit is dimensionless with no prefix.
		/// </summary>
        internal bool IsDimensionless
		{
			get
			{
				return terms.Length == 0;
			}
		}

		/// <summary>
		/// Builds the symbol from the terms in array order. Positive terms are joined by "*" (or
		/// "\bullet " in TeX). A run of negative terms goes after "/", wrapped in parentheses when
		/// the run has more than one term; if nothing precedes the first negative term, a leading
		/// "1" is written. For example m, s^-1, kg^-1 in DIVIDE format gives "m/(s*kg)".
		/// </summary>
		private String formatFraction(bool tex, UnitFormat format)
		{
			Prefix prefix = Prefix.NONE;

			System.Text.StringBuilder formatted = new System.Text.StringBuilder();
			bool parens = false;
			bool negativeStarted = false;
			bool negativeParens = false;
			for (int i = 0; i < terms.Length; ++i)
			{
				Unit.UnitTerm term = terms[i];
				double exponent;

				bool negative = false;
				if (term.exponent < 0)
				{
					if (!negativeStarted)
					{
						// The parentheses decision is made once, at the first negative term of a
						// run, by checking only whether the next term is also negative.
						negativeParens = i < terms.Length-1?terms[i+1].exponent < 0:false;
						negativeStarted = true;
					}
					if (format == UnitFormat.DIVIDE)
					{
						negative = true;
					}
					else if (format == UnitFormat.NEGATIVE_EXPONENT && !negativeParens)
					{
						negative = true;
					}
				} else
				{
					negativeStarted = false;
					negativeParens = false;
				}

				if (!negative)
				{
					if (parens)
					{
						formatted.Append(")");
						parens = false;
					}
					if (i > 0)
					{
						if (tex)
						{
							formatted.Append("\\bullet ");
						} else
						{
							formatted.Append("*");
						}
					}
					exponent = term.exponent;
				}
				else // negative
				{
					if (parens)
					{
						if (tex)
						{
							formatted.Append("\\bullet ");
						} else
						{
							formatted.Append("*");
						}
					} else
					{
						if (formatted.Length == 0)
						{
							formatted.Append("1");
						}
						if (negativeParens)
						{
							formatted.Append("/(");
							parens = true;
						} else
						{
							formatted.Append("/");
						}
					}

					exponent = -term.exponent;
				}

				// The first term carries no prefix here because the compound unit's own prefix is
				// taken from it and added by the callers.
				if (i > 0 || term.exponent < 0 )
				{
					prefix = Prefix.NONE;
					if (term.prefix != Prefix.UNDEFINED)
					{
						prefix = term.prefix;
					} else
					{
						prefix = term.unit.UnitPrefix;
					}
					formatted.Append(Prefix.ID(prefix));
				}

				if (tex)
				{
					formatted.Append(term.unit.formatLatex(false));
				}
				else
				{
					formatted.Append(term.unit.formatPlain(false));
				}
				// Exponents other than one are appended. After a "/" the exponent has already been
				// negated, so s^-2 in a denominator prints as "s^2".
				if (exponent != 1f)
				{
					if (tex)
					{
						formatted.Append("{\\super ");
						NumberFormatter.format(exponent, "###.", formatted);
						formatted.Append("}");
					}
					else
					{
						formatted.Append("^");
						NumberFormatter.format(exponent, "###.", formatted);
					}
				}
			}

			if (parens)
			{
				formatted.Append(')');
			}

			return formatted.ToString();
		}

		public override String GetLatexSymbol(bool tex, UnitFormat format)
		{
			// The formatted text is cached for each output mode and rebuilt only when the
			// requested format changes. Any change to the terms must clear both caches.
			if (this.formatted == null || this.oldformat != format)
			{
				this.formatted = formatFraction(true, format);
				this.oldformat = format;
			}

			if (tex && Multiplier > 0 && this.UnitPrefix != Prefix.NONE)
			{
				return Prefix.ID(this.UnitPrefix) + this.formatted;
			}
			return formatted;
		}

		public override String GetPlainSymbol(bool tex, UnitFormat format)
		{
			if (this.formattedName == null || this.oldformatName != format)
			{
				this.formattedName = formatFraction(false, format);
				this.oldformatName = format;
			}

            // This compares against UNDEFINED, while GetLatexSymbol compares against NONE.
            if (tex && Multiplier > 0 && this.UnitPrefix != Prefix.UNDEFINED)
            {
                return Prefix.ID(this.UnitPrefix) + this.formattedName;
            }
            else
            {
                return this.formattedName;
            }
		}

		public override double Multiplier
		{
			get
			{

				// Returns 0 when there are no terms or when the first term is not positive;
				// otherwise it returns the first term's exponent.
				if (terms.Length == 0)
				{
					return 0;
				}
				if (!(terms[0].exponent > 0))
				{
					return 0;
				}
				return terms[0].exponent;
			}
		}

		public override Prefix UnitPrefix
		{
			get
			{
				if (terms.Length == 0)
				{
					return Prefix.NONE;
				}

				// Return virtual prefix, if any
				if (terms[0].prefix != Prefix.UNDEFINED)
				{
					return terms[0].prefix;
				}
				return (terms[0].unit).UnitPrefix;
			}
		}

		public override Prefix[] AllowedPrefixes()
		{
			if (terms.Length > 0)
			{
				if (terms[0].exponent > 0)
				{
					return terms[0].unit.AllowedPrefixes();
				}
			}
			// Only a leading term with a positive exponent can take a prefix; in every other case
			// an empty array is returned.
			return new Prefix[0];
		}


		/// <summary>
		/// Appends each basis not yet present in bases[0..baseUsed) and returns the new count. The
		/// caller's array must be large enough to hold every distinct basis.
		/// </summary>
		private int getUniqueBases(UnitIndex[] bases, int baseUsed)
		{
			for (int i = 0; i < terms.Length; ++i)
			{
				UnitIndex basis = (terms[i].unit).getBasis();

				if (basis != UnitIndex.UNDEFINED)
				{
					int j = 0;
					while (j < baseUsed && (bases[j] != basis))
					{
						++j;
					}
					if (j >= baseUsed)
					{
						bases[baseUsed++] = basis;
					}
				}
			}
			return baseUsed;
		}

		private UnitIndex[] getUniqueBases()
		{
			UnitIndex[] bases = new UnitIndex[Unit.basisUnits.Length];
			int baseUsed = 0;
			// The unit's own basis is placed first, ahead of the bases of its terms.
			if (getBasis() != UnitIndex.UNDEFINED)
			{
				bases[baseUsed++] = getBasis();
			}

			baseUsed = getUniqueBases(bases, baseUsed);

			UnitIndex[] retBases = new UnitIndex[baseUsed];
			for (int i = 0; i < baseUsed; ++i)
			{
				retBases[i] = bases[i];
			}
			return retBases;
		}

		/// <summary>
		/// Collects the terms whose unit has a coefficient other than one and removes them
		/// from the given coefficient and exponents.
		/// </summary>
		private Unit.UnitTerm[] getPrefixTerms(out double coefficient, out double[] exponents)
		{
			// Begins from the unit's full coefficient and exponent vector. The contribution of
			// every term whose unit coefficient is not one is then removed. For example, a term
			// with coefficient 1000 and exponent 2 divides the coefficient by 1e6.
			coefficient = getCoefficient();
			exponents = new double[9];
			int i;
			for (i = 0; i < 9; ++i)
			{
				exponents[i] = getTermCoefficients()[i];
			}

			System.Collections.ArrayList prefixTerms = new System.Collections.ArrayList();
			for (i = 0; i < terms.Length; ++i)
			{
				Unit termUnit = terms[i].unit;
				if (termUnit.getCoefficient() != 1)
				{
					prefixTerms.Add(new Unit.UnitTerm(terms[i].unit, terms[i].exponent, terms[i].prefix));
					coefficient = coefficient / Math.Pow(termUnit.getCoefficient(), terms[i].exponent);
					for (int k = 0; k < 9; ++k)
					{
						exponents[k] -= termUnit.getTermCoefficients()[k] * terms[i].exponent;
					}
				}
			}

			// Terms that share the same unit are merged and dropped once their exponent sums to
			// zero.
			for (i = 0; i < prefixTerms.Count-1; ++i)
			{
				Unit.UnitTerm term = (Unit.UnitTerm)prefixTerms[i];
				for (int j = i+1; j < prefixTerms.Count; ++j)
				{
					Unit.UnitTerm term2 = (Unit.UnitTerm)prefixTerms[j];
					if (term.unit == term2.unit)
					{
						// Same unit, merge exponent
						term.exponent += term2.exponent;
						prefixTerms.RemoveAt(j);
						--j;
					}
				}

				if (term.exponent == 0)
				{
					prefixTerms.RemoveAt(i);
					--i;
				}
			}

			return (Unit.UnitTerm[])prefixTerms.ToArray(typeof(Unit.UnitTerm));
		}

		/// <summary>
		/// Gets the number of nonzero exponents in them given double array of exponents.
		/// </summary>
		internal static int CountNonZero(double[] exponents)
		{
			int usedCount = 0;
			for (int i = 0; i < exponents.Length; ++i)
			{
				if (exponents[i] != 0)
				{
					++usedCount;
				}
			}

			return usedCount;
		}

		/// <summary>
		/// Creates the array of terms representing the given exponents.
		/// </summary>
		internal static Unit.UnitTerm[] FromExponentVector(double[] exponents)
		{
			int usedCount = CountNonZero(exponents);
			Unit.UnitTerm[] terms = new Unit.UnitTerm[usedCount];
			int term = 0;
			for (int i = 0; i < exponents.Length; ++i)
			{
				if (exponents[i] != 0)
				{
					terms[term++] = new Unit.UnitTerm((Unit)Unit.fundamentalUnits[i], exponents[i]);
				}
			}
			return terms;
		}


		/// <summary>
		/// Stores the values minus the scaled exponents of a unit in the result array.
		/// </summary>
		/// <returns>The remaining number of used exponents</returns>
		internal static int SubtractScaled(double[] values, double[] unitValues, double[] result,
			double factor)
		{
			int usedCount = 0;
			// Runs from the last index down to the first; values, unitValues and result must all
			// have the same length.
			int i = values.Length;
			while (--i >= 0)
			{
				double value = values[i] - unitValues[i] * factor;
				if (value != 0)
				{
					++usedCount;
				}

				result[i] = value;
			}

			return usedCount;
		}

		/// <summary>
		/// Each negative exponent costs one more than a positive exponent of the same size: 2 costs
		/// 4, while -2 costs 5. This makes the search favour forms with fewer denominators.
		/// </summary>
		private static double getNegativeCost2(double exponent)
		{
			if (exponent < 0)
			{
				return -exponent*2 + 1;
			}
			return exponent*2;
		}

		private static double getNegativeCost(double[] exponents)
		{
			double usedCount = 0;
			for (int i = 0; i < exponents.Length; ++i)
			{
				usedCount += getNegativeCost2(exponents[i]);
			}

			return usedCount;
		}

		private static double getNegativeCost(Unit.UnitTerm[] terms)
		{
			double usedCount = 0;
			for (int i = 0; i < terms.Length; ++i)
			{
				usedCount += getNegativeCost2(terms[i].exponent);
			}
		
			return usedCount;
		}
		/// <summary>
		/// Tests whether a unit may be used in the reduction process.
		/// </summary>
		/// <returns>True, if the unit has a coefficient of one and one of the allowed bases.</returns>
		private static bool isCandidateUnit(SymbolicDerivedUnit unit, bool[] bases)
		{
			UnitIndex basis = unit.getBasis();
			return unit.getCoefficient() == 1 && basis != UnitIndex.UNDEFINED && bases[(int)basis];
		}

		/// <returns>The array of fundamental units, null if the values cannot be reduced</returns>
		private static Unit.UnitTerm[] reduceFundamentals(int lastIndex, double[] values,
			int maxSize, int maxTermCount, bool[] bases)
		{
			// Searches by backtracking for the fewest terms that express the exponent vector. Each
			// candidate unit from lastIndex onward is tried with exponents ±1..±3, and the search
			// recurses on what remains. Ties are broken by the lowest negative cost. It returns
			// null when nothing fits within maxTermCount.
			if (maxTermCount <= 0)
			{
				return null;
			}

			int bestTermCount = maxTermCount-1;
			
			int bestUnitIndex = -1;
			double bestExponent = 0;
			
			bool hasResult = false;


			double bestNegativeCost = getNegativeCost(values);

			int usedCount = CountNonZero(values);
			if (usedCount <= maxTermCount)
			{
				hasResult = true;
				bestTermCount = usedCount-1;
			}
			
			Unit.UnitTerm[] resultTerms = null;
			if (maxSize > 0)
			{
				double[] newValues = new double[Unit.fundamentalUnits.Length];

				// Try removing a unit from the original unit
				for (int i = lastIndex; i < Unit.referenceableUnits.Length; ++i)
				{

					if (!isCandidateUnit(Unit.referenceableUnits[i], bases))
					{
						continue;
					}


					for (int exp = 1; exp <= 3; ++exp)
					{
						for (int sign = 1; sign >= -1; sign -= 2)
						{
							int newUsedCount = SubtractScaled(
								values, Unit.referenceableUnits[i].getTermCoefficients(),
								newValues, exp*sign);
							
							
							// An exact match gives a single term, so both bounds are tightened to
							// one; this prunes the deeper searches that follow.
							if (newUsedCount == 0)
							{
								// Perfect score
								maxSize = 1;
								maxTermCount = 1;

								double newNegativeCost = getNegativeCost2(exp*sign);
								if (!hasResult || bestTermCount > 0 || bestNegativeCost > newNegativeCost)
								{
									hasResult = true;
									bestUnitIndex = i;
									bestExponent = exp*sign;
									bestNegativeCost = newNegativeCost;
									bestTermCount = 0;
								}

							} else
							{
								// Any later solution must be shorter than this remainder plus the
								// unit just used, so both bounds shrink as results are found.
								maxSize = Math.Min(maxSize, newUsedCount+1);
								maxTermCount = Math.Min(maxTermCount, newUsedCount+1);
							
								Unit.UnitTerm[] terms = reduceFundamentals(
									i+1, newValues,
									maxSize-1,
									maxTermCount-1, bases);
							
								if (terms != null)
								{
									if (!hasResult || 
										terms.Length < bestTermCount)
									{
										bestTermCount = terms.Length;
										bestNegativeCost = getNegativeCost(terms) + getNegativeCost2(exp*sign);
										resultTerms = terms;
										
										bestUnitIndex = i;
										hasResult = true;
										bestExponent = exp*sign;
									} else if (terms.Length == bestTermCount)
									{
										double subNegativeCost = getNegativeCost(terms) + getNegativeCost2(exp*sign);
										if (subNegativeCost < bestNegativeCost)
										{
											bestTermCount = terms.Length;
											bestNegativeCost = subNegativeCost;
											resultTerms = terms;
										
											bestUnitIndex = i;
											hasResult = true;
											bestExponent = exp*sign;
										}
									}
								}
							}
						}
					}
				}
			}

			if (!hasResult || bestUnitIndex < 0)
			{
				// When no derived unit helps, the plain fundamental units are returned, provided
				// they fit within the limit.
				if (hasResult || CountNonZero(values) <= maxTermCount)
				{
					return FromExponentVector(values);
				}
			} else
			{
				Unit.UnitTerm[] newTerms = new Unit.UnitTerm[bestTermCount+1];
				newTerms[0] = new Unit.UnitTerm(Unit.referenceableUnits[bestUnitIndex], bestExponent);
				for (int j = 1; j <= bestTermCount; ++j)
				{
					newTerms[j] = resultTerms[j-1];
				}
				return newTerms;
			}
			return null;
		}

		/// <summary>
		/// Rewrites the terms as a minimal set of referenceable units. It then looks for a prefix
		/// that absorbs the coefficient left over. If none fits, it retries once with the terms of
		/// non-unit coefficient held aside, and those terms are kept as they are.
		/// </summary>
		private void reduceFundamentalsCore()
		{

			combineDuplicateTerms();

			Unit.UnitTerm[] prefixTerms = new Unit.UnitTerm[0];
			double origCoefficient = getCoefficient();
			double[] exps = getTermCoefficients();
			bool firstPass;
			bool prefixed = false;
			do
			{
				firstPass = false;

				int newMaxTermCount = terms.Length - prefixTerms.Length;
				int newMaxSize = Math.Min(newMaxTermCount, 4);

				bool[] bases = new bool[Unit.basisUnits.Length];



				UnitIndex[] usedBases = getUniqueBases();
				// When the only basis is NONE, candidates are drawn from the first basis list;
				// otherwise they come from every list named by the bases in use.
				if (usedBases.Length == 1 && usedBases[0] == UnitIndex.NONE)
				{
					for (int i = 0; i < Unit.basisUnits[0].Length; ++i)
					{
						bases[(int)Unit.basisUnits[0][i]] = true;
					}
				} else
				{
					for (int i = 0; i < usedBases.Length; ++i)
					{
						if (usedBases[i] != UnitIndex.NONE)
						{
							for (int j = 0; j < Unit.basisUnits[(int)usedBases[i]].Length; ++j)
							{
								UnitIndex idx = Unit.basisUnits[(int)usedBases[i]][j];
								bases[(int)idx] = true;
							}
						}
					}
				}


				Unit.UnitTerm[] newTerms = reduceFundamentals(0, exps, newMaxSize, newMaxTermCount, bases);

				if (newTerms != null)
				{
					
					Unit.UnitTerm[] reduced = (Unit.UnitTerm[])terms.Clone();

					Unit.UnitTerm[] prefixedTerms = new Unit.UnitTerm[newTerms.Length];
					double prefixedCoefficient = 1;

					int i;
					for (i = 0; i < newTerms.Length; ++i)
					{
						Unit.UnitTerm nterm = newTerms[i];
						bool found = false;

						int j;
						// Each new term is matched, where possible, with an original term that
						// scales to it, so that the original unit and prefix carry over. Setting
						// the slot to null stops the same original term from being matched twice.
						for (j = 0; !found && j < terms.Length; ++j)
						{
							int exp;
							for (exp = 1; !found && exp < 3; ++exp)
							{
								Unit.UnitTerm t = reduced[j];
								if (t != null && t.unit.isScalable(nterm.unit, Math.Abs(exp/nterm.exponent)))
								{
									reduced[j] = null;

									int reducedExp = nterm.exponent < 0?-exp:exp;

									prefixedTerms[i] = new Unit.UnitTerm(t.unit, reducedExp, t.prefix);

									double tmpCoefficient = t.unit.getCoefficient();
									if (t.prefix != Prefix.UNDEFINED)
									{
										Prefix diffPrefix = (t.prefix - t.unit.UnitPrefix);
										tmpCoefficient = tmpCoefficient * (1/Prefix.getBase(diffPrefix));
									}
									if (tmpCoefficient != 1 && reducedExp != 1)
									{
										tmpCoefficient = Math.Pow(tmpCoefficient, reducedExp);
									}
									prefixedCoefficient *= tmpCoefficient;
									found = true;
								}
							}
						}
						if (!found)
						{
							prefixedTerms[i] = nterm;
						}
					}

					// The ratio of the original coefficient to the coefficient of the rewritten
					// terms must come out as one, or else be absorbed by a prefix on one of the
					// terms.
					double reqdPower = origCoefficient/prefixedCoefficient;

					bool valid = Math.Abs(reqdPower - 1) < 1e-15;
					if (!valid)
					{
						for (i = 0; i < prefixedTerms.Length; ++i)
						{
							Unit.UnitTerm nterm = prefixedTerms[i];
							Prefix termPrefix = (nterm.prefix!=Prefix.UNDEFINED)?nterm.prefix:nterm.unit.UnitPrefix;
							Prefix prefix = Prefix.getPrefix(reqdPower, nterm.exponent, termPrefix,
								nterm.unit.AllowedPrefixes());
							double representedUnitCoefficient = Prefix.getPrefixed(prefix, nterm.exponent,
								termPrefix);
							representedUnitCoefficient = 1/representedUnitCoefficient;

							if (Math.Abs(representedUnitCoefficient - reqdPower) < 1e-10)
							{
								// Found appropriate prefix
								prefixedTerms[i] = new Unit.UnitTerm(nterm.unit, nterm.exponent, prefix);
								valid = true;
								break;
							}
						}
					}

					if (!valid && !prefixed)
					{
						// Retry once, keeping the terms whose unit has a coefficient other than one as they are.
						firstPass = true;
						prefixed = true;
						prefixTerms = getPrefixTerms(out origCoefficient, out exps);
					}

					if (valid)
					{
						terms = new Unit.UnitTerm[prefixTerms.Length + prefixedTerms.Length];

						for (i = 0; i < prefixTerms.Length; ++i)
						{
							terms[i] = prefixTerms[i];
						}
						for (i = 0; i < prefixedTerms.Length; ++i)
						{
							terms[i+prefixTerms.Length] = prefixedTerms[i];
						}

						// Recheck sorting
						initterms();
					}
				}

			} while (firstPass);

			// The terms have changed, so the cached strings are cleared.
			formatted = null;
			formattedName = null;
		}

		private void simplify(Unit unitDef)
		{
            if (unitDef is CompoundUnit)
			{
                CompoundUnit mUnitDef = (CompoundUnit)unitDef;
				
				this.terms = new Unit.UnitTerm[mUnitDef.terms.Length];
				for (int i = 0; i < this.terms.Length; ++i)
				{
					this.terms[i] = mUnitDef.terms[i];
				}
			} else
			{
				this.terms = new Unit.UnitTerm[] {new Unit.UnitTerm(unitDef)};
			}
		}

		/// <summary>
		/// Reorders the terms so that every positive term comes before every negative one, keeping
		/// their relative order. Terms with a zero exponent are dropped.
		/// </summary>
		private void initterms()
		{
			// Sort terms so that all positive terms come first and all negative terms come after
			Unit.UnitTerm[] sortedTerms = new Unit.UnitTerm[terms.Length];
			int idx = 0;

			int i;
			for (i = 0; i < terms.Length; ++i)
			{
				if (terms[i].exponent > 0)
				{
					sortedTerms[idx++] = terms[i];
				}
			}
			for (i = 0; i < terms.Length; ++i)
			{
				if (terms[i].exponent < 0)
				{
					sortedTerms[idx++] = terms[i];
				}
			}

			if (idx < sortedTerms.Length)
			{
				sortedTerms = (Unit.UnitTerm[])ArrayHelper.shortenArray(sortedTerms, idx);
			}

			terms = sortedTerms;
			formatted = null;
			formattedName = null;
		}

		private void combineDuplicateTerms()
		{
			System.Collections.ArrayList newterms = new System.Collections.ArrayList();
			newterms.AddRange(terms);
			int i;
			for (i = 0; i < newterms.Count-1; ++i)
			{
				Unit.UnitTerm term = (Unit.UnitTerm)newterms[i];
				int j;
				for (j = i+1; j < newterms.Count; ++j)
				{
                    Unit.UnitTerm term2 = (Unit.UnitTerm)newterms[j];
					// Terms are merged only when both the unit and the prefix are the same; a term
					// with its exponent at zero is then removed.
					if (term.unit == term2.unit && 
						term.prefix == term2.prefix)
					{
						// Same unit, merge exponent
						term = new Unit.UnitTerm(term.unit, term.exponent + term2.exponent, term.prefix);
						newterms[i] = term;
						newterms.RemoveAt(j);
						--j;
					}
				}

				if (term.exponent == 0)
				{
					// Exponent is zero -> remove unit from list
					newterms.RemoveAt(i);
					--i;
				}
			}

			terms = (Unit.UnitTerm[])newterms.ToArray(typeof(Unit.UnitTerm));

			initterms();
		}

		public override void ApplyOperation(UnitOperation cloneOption)
		{
			// Referenceable units are left unchanged by every operation.
			if (this.referenceable)
			{
				// We may not change a fundamental unit.
				return;
			}
			switch (cloneOption)
			{
				case UnitOperation.REDUCE:
					reduceFundamentalsCore();
					break;
				
				case UnitOperation.SIMPLIFY:
					// combine like units
					combineDuplicateTerms();
					break;

				case UnitOperation.SIMPLE_PREFIX:
					Unit simpleUnitDef = null;
					int i;
					// Simple units are searched before alternative units, and the first match is
					// the one used.
					for (i=0; simpleUnitDef == null 
							 && i < Unit.simpleUnits.Length; ++i)
					{
						Unit unitDef = Unit.simpleUnits[i];
						if (unitDef.isMatch(this))
						{
							simpleUnitDef = unitDef;
						}
					}

					for (i=0; simpleUnitDef == null 
							  && i < Unit.alternativeUnits.Length; ++i)
					{
						Unit unitDef = Unit.alternativeUnits[i];
						if (unitDef.isMatch(this))
						{
							simpleUnitDef = unitDef;
						}
					}

					if (simpleUnitDef != null)
					{
						// Simple units found -> replace unit
                        simplify(simpleUnitDef);
                        formatted = null;
                        formattedName = null;
					}
					break;

				case UnitOperation.SORT:
					initterms();
					break;
			}
		}

        /// <summary>
        /// Returns the internal array itself, so any change made to it alters this unit.
        /// </summary>
        internal Unit.UnitTerm[] GetTerms()
		{
			return terms;
		}
	}
}
