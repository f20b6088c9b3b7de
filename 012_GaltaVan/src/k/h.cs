/*
 * DerivedUnit is a uH that prints only its fixed symbol, and CompositeUnit is a uH built from an
 * array of uH.rwx components that it prints, caches and rewrites. CompositeUnit text comes from
 * FormatComponents, cached per rendering and ZI division style and dropped whenever the array is
 * replaced. oR drives rewriting: depending on the ZD mode it merges repeated units, puts positive
 * powers first, copies the components of the first matching unit in uH.bh or uH.bg, or runs
 * Simplify. Simplify takes a shorter unit set from FindDecomposition and commits it only when the
 * us() factor still matches.
 */
using System;
using System.Collections;
using System.Text;

using GaltaVan.Util;

namespace k {
    /// <summary>
    /// Every text form is the symbol, ot() is 1, oU() is Prefix.NONE, and oS() returns the prefix
    /// list chosen in the constructor.
    /// </summary>
    internal sealed class DerivedUnit : uH {
        private string symbol;
        private Prefix[] validPrefixes;

        /// <summary>
        /// The base receives uH.le(components) multiplied by factor. A null prefixValues means
        /// Prefix.THOUSAND_PREFIXES is offered instead.
        /// </summary>
        internal DerivedUnit(string symbol, string label, string key, ZY weightClass, uH.rwx[] components, double factor, Prefix[] prefixValues) : base(uH.le(components) * factor, uH.lG(components), true, false, key, weightClass) {
            this.symbol = symbol;
            if (prefixValues == null) {
                this.validPrefixes = Prefix.THOUSAND_PREFIXES;
                return ;
            }
            this.validPrefixes = prefixValues;
        }
		/// <summary>
		/// The shorter overloads fill the gaps with (ZY)(-1) for weightClass, 1 for factor, and
		/// null for prefixValues, which selects Prefix.THOUSAND_PREFIXES.
		/// </summary>
		internal DerivedUnit(string symbol, string label, string key, uH.rwx[] components, double factor) : this(symbol, label, key, (ZY)(-1), components, factor, null) {}
		internal DerivedUnit(string symbol, string label, string key, ZY weightClass, uH.rwx[] components) : this(symbol, label, key, weightClass, components, 1d, null) {}
		internal DerivedUnit(string symbol, string label, string key, uH.rwx[] components, double factor, Prefix[] prefixValues) : this(symbol, label, key, (ZY)(-1), components, factor, prefixValues) {}
		internal DerivedUnit(string symbol, string label, string key, uH.rwx[] components, Prefix[] prefixValues) : this(symbol, label, key, (ZY)(-1), components, 1d, prefixValues) {}

        public override string om(bool withPrefix, ZI divisionStyle) {
            return this.symbol;
        }
        public override string oB(bool withPrefix, ZI divisionStyle) {
            return this.symbol;
        }
        public override double ot() {
            return 1d;
        }
        public override Prefix oU() {
            return Prefix.NONE;
        }
        public override Prefix[] oS() {
            return this.validPrefixes;
        }
    }

    /// <summary>
    /// Each component pairs a unit L with a power F and a prefix x; unless x is Prefix.UNDEFINED,
    /// it takes the place of L.e when printed. The array is stored as given, and every rewrite
    /// below assigns a fresh array rather than writing into the stored one.
    /// </summary>
    internal sealed class CompositeUnit : uH {
        private uH.rwx[] components;
        /// <summary>
        /// Cached outputs of FormatComponents, each valid only for the division style kept beside
        /// it. Null means the text is not yet built or was invalidated by a change to components.
        /// </summary>
        private string latexText;
        private ZI latexDivisionStyle;
        private string plainText;
        private ZI plainDivisionStyle;

        internal CompositeUnit(string key, uH.rwx[] components) : base(uH.le(components), uH.lG(components), true, GetDefaultFlag(components), key, 0) {
            this.components = components;
        }
		
		internal CompositeUnit(uH.rwx[] components) : base(uH.le(components), uH.lG(components), false, GetDefaultFlag(components), "", 0) {
            this.components = components;
        }
		
		private static bool GetDefaultFlag(uH.rwx[] components) {
			return false;
		}
		/// <summary>
		/// Indicates whether this unit has no components within it
		/// </summary>
		internal bool IsEmpty {
			get {
				return components.Length == 0;
			}
		}

		/// <summary>
		/// Builds the text left to right, joining terms with * (or \bullet for latex) and deciding
		/// for each negative power whether to print it as a divisor with its sign flipped or as a
		/// negative exponent. With style 0 every negative becomes a divisor, and a run of two or
		/// more consecutive negatives is wrapped in /( ... ). Otherwise ZI.o divides out only a
		/// lone negative, and any other style never divides. Example, style 0 with m^1, s^-1,
		/// kg^-1: m, then /( and s, then * and kg, then ), giving m/(s*kg) with each divisor
		/// preceded by its Prefix.YB text.
		/// </summary>
		private string FormatComponents(bool latex, ZI divisionStyle)
		{
			Prefix prefix = Prefix.NONE;
			
			StringBuilder text = new StringBuilder();
			bool groupOpen = false;
			bool inNegativeRun = false, groupNegatives = false;

			for (int i=0; i < components.Length; i++) {
				uH.rwx component = components[i];
				double power;
				bool asDivisor=false;

				// inNegativeRun marks consecutive negative powers. groupNegatives is decided once,
				// at the first negative of a run, by whether the next component is negative too,
				// and it holds for the whole run.
				if (component.F < 0d) {
					if (!inNegativeRun) {
						groupNegatives = i < components.Length - 1 && 
							components[i+1].F < 0d;
						inNegativeRun = true;
					}
					if (divisionStyle == 0) {
						asDivisor = true;
					}
					else if (divisionStyle == ZI.o &&
						!groupNegatives) {
						asDivisor = true;
					}
				}
				else {
					inNegativeRun = false;
					groupNegatives = false;
				}

				if (!asDivisor)
				{ 
                    // A positive power, or a negative printed as an exponent, closes any open
                    // divisor group before the separator is added.
                    if (groupOpen)
					{
						text.Append(")");
						groupOpen = false;
					}
					if (i>0) {
						if (latex) text.Append("\\bullet ");
						else text.Append("*");
					}
					power=component.F;
				}
				else {
					if (groupOpen) {
						if (latex) text.Append("\\bullet ");
						else text.Append("*");
					}
					else {
						// A divisor with nothing before it gets a numerator of 1. A lone s^-1
						// under style 0 prints as 1/ followed by its prefix text and s, since its
						// flipped power 1 is not written.
						if (text.Length==0){
							text.Append('1');
						}
						if (groupNegatives) {
							text.Append("/(");
							groupOpen = true;
						}
						else {
							text.Append("/");
						}
					}
					power=-component.F;
				}
		
				// The first component gets no prefix here when its power is not negative; om and
				// oB may put the unit's own prefix e in front instead. Other components use x, or
				// L.e when x is Prefix.UNDEFINED.
				if (i > 0 || component.F < 0d) {
					prefix = Prefix.NONE;
					if (component.x != Prefix.UNDEFINED)
						prefix = component.x;
					else
						prefix = component.L.e;
					text.Append(Prefix.YB(prefix));
				}
				if (latex)
					text.Append(component.L.lV(false));
				else
					text.Append(component.L.la(false));
				
				// A power of exactly 1 is not printed, which also covers divisors whose power was
				// -1 before the sign flip.
				if (power != 1d) {
					if (latex) {
						text.Append("{\\super ");
						Zv.E(power, "###.", text);
						text.Append('}');
					}
					else {
						text.Append("^");
						Zv.E(power, "###.", text);
					}
				}
			}
			// Closes a group still open because the last component was a divisor inside a run.
			if (groupOpen) 
			{
				text.Append(')');
			}

			return text.ToString();
		}

        public override string om(bool withPrefix, ZI divisionStyle) {
            // Rebuilt only when nothing is cached or the requested division style differs from the
            // cached one.
            if (this.latexText == null || this.latexDivisionStyle != divisionStyle) {
                this.latexText = this.FormatComponents(true, divisionStyle);
                this.latexDivisionStyle = divisionStyle;
            }
            // ot() is positive only when the first component has a positive power, which is the
            // case where FormatComponents printed no prefix for it. The unit's e is therefore put
            // in front.
            if (withPrefix && this.ot() > 0d && this.e != Prefix.NONE) {
                return Prefix.YB(this.e) + this.latexText;
            }
            return this.latexText;
        }
        public override string oB(bool withPrefix, ZI divisionStyle) {
			if(this.plainText == null || this.plainDivisionStyle != divisionStyle)
			{
				this.plainText = this.FormatComponents(false, divisionStyle);
				this.plainDivisionStyle = divisionStyle;
			}
			if(withPrefix && this.ot() > 0d && this.e != Prefix.UNDEFINED)
				return Prefix.YB(this.e) + this.plainText;
			return this.plainText;
        }

        /// <summary>
        /// Returns the first component's power when it is positive. An empty array, or a first
        /// power of zero or below, gives 0.
        /// </summary>
        public override double ot() {
            if (components.Length == 0) {
                return 0d;
            }
            if (!(components[0].F > 0d)) {
                return 0d;
            }
            return components[0].F;
        }

        /// <summary>
        /// The first component's explicit prefix x, else its unit's e, or Prefix.NONE when there
        /// are no components.
        /// </summary>
        public override Prefix oU() {
            if (components.Length == 0) {
                return Prefix.NONE;
            }
            if (components[0].x != Prefix.UNDEFINED) {
                return components[0].x;
            }
            return components[0].L.e;
        }

        /// <summary>
        /// Only a first component with a positive power passes on its unit's allowed prefixes;
        /// otherwise an empty list is returned.
        /// </summary>
        public override Prefix[] oS() {
            if (components.Length > 0 && components[0].F > 0d) {
                return components[0].L.oS();
            }
            return new Prefix[0];
        }

        /// <summary>
        /// Appends each distinct uc() of the component units, skipping (ZY)(-1), to classes after
        /// its first count entries. A linear search skips classes already present, and the new
        /// count is returned. The caller sizes classes to uH.bi.Length, which bounds how many
        /// distinct classes fit.
        /// </summary>
        private int CollectWeightClasses(ZY[] classes, int count) {
            for (int index=0; index < this.components.Length; index++) {
                ZY weightClass = this.components[index].L.uc();
                if (weightClass != (ZY)(-1)) {
                    int known=0;
                    for (; known < count && classes[known] != weightClass; known++) {}
                    if (known >= count) {
                        classes[count++] = weightClass;
                    }
                }
            }
            return count;
        }

        /// <summary>
        /// Collects this unit's own uc() first, when it is not (ZY)(-1), then the components'
        /// classes without repeats, and trims the result to the number found.
        /// </summary>
        private ZY[] GetWeightClasses() {
            ZY[] collected = new ZY[uH.bi.Length];
            int count = 0;
            if (this.uc() != (ZY)(-1)) {
                collected[count++] = this.uc();
            }
            count = this.CollectWeightClasses(collected, count);
            ZY[] result = new ZY[count];
            for (int index = 0; index < count; index++) {
                result[index] = collected[index];
            }
            return result;
        }

        /// <summary>
        /// Pulls out every component whose unit has a us() other than 1. factor starts at this.us()
        /// and is divided by us()^F for each such component, and the copied nine uu() entries each
        /// lose uu()*F, leaving what the other components must still account for. Example: one
        /// extracted component with us() 1000 and F 2 divides factor by 1,000,000. Entries with the
        /// same unit object are then summed, keeping the first one's prefix, and sums of zero are
        /// removed.
        /// </summary>
        private uH.rwx[] ExtractWeightedComponents(out double factor, out double[] dimensions) {
            factor = this.us();
            dimensions = new double[9];
            for (int index = 0; index < 9; index++) {
                dimensions[index] = this.uu()[index];
            }
            ArrayList weighted = new ArrayList();
            for (int index = 0; index < this.components.Length; index++) {
                if (this.components[index].L.us() != 1d) {
                    weighted.Add(this.components[index]);
                    factor = factor / Math.Pow(this.components[index].L.us(), this.components[index].F);
                    for (int dimension=0; dimension < 9; dimension++) {
                        dimensions[dimension] -= this.components[index].L.uu()[dimension] * this.components[index].F;
                    }
                }
            }
            for (int first=0; first < weighted.Count - 1; first++) {
                uH.rwx original = (uH.rwx)weighted[first];
                // A new rwx is made before F is summed, so the component objects shared with
                // this.components stay unchanged.
                uH.rwx merged = new uH.rwx(original.L, original.F, original.x);
                weighted[first] = merged;
                for (int other=first + 1; other < weighted.Count; other++) {
                    uH.rwx candidate = (uH.rwx)weighted[other];
                    if (object.ReferenceEquals(merged.L, candidate.L)) {
                        merged.F = merged.F + candidate.F;
                        weighted.RemoveAt(other);
                        other--;
                    }
                }
                // A zero sum drops the entry, and first steps back so the element that slid into
                // its place is still visited.
                if (merged.F == 0d) {
                    weighted.RemoveAt(first);
                    first--;
                }
            }
            uH.rwx[] result = new uH.rwx[weighted.Count];
            weighted.CopyTo(result);
            return result;
        }

        internal static int CountNonZero(double[] dimensions) {
            int count = 0;
            for (int index = 0; index < dimensions.Length; index++) {
                if (dimensions[index] != 0d) {
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// Makes one component per non-zero entry, using the uH.b unit at the same index and the
        /// entry as its power. An all-zero array gives an empty result.
        /// </summary>
        internal static uH.rwx[] ToComponents(double[] dimensions) {
            int count = CompositeUnit.CountNonZero(dimensions);
            uH.rwx[] result = new uH.rwx[count];
            int next = 0;
            for (int index = 0; index < dimensions.Length; index++) {
                if (dimensions[index] != 0d) {
                    result[next++] = new uH.rwx(uH.b[index], dimensions[index]);
                }
            }
            return result;
        }

        /// <summary>
        /// Writes source minus subtrahend times multiplier into result, element by element, and
        /// returns how many differences are non-zero. Example: source {1, -2}, subtrahend {1, -1}
        /// and multiplier 1 give {0, -1} and return 1. The length comes from source, so subtrahend
        /// and result must be at least as long.
        /// </summary>
        internal static int SubtractScaled(double[] source, double[] subtrahend, double[] result, double multiplier) {
            int count = 0;
            int index = source.Length;
            while ((index = index - 1) >= 0) {
                double difference = source[index] - subtrahend[index] * multiplier;
                if (difference != 0d) {
                    count++;
                }
                result[index] = difference;
            }
            return count;
        }

        /// <summary>
        /// The cost of a power is twice its size, plus 1 when negative: 2 costs 4, -2 costs 5 and 0
        /// costs 0. When component counts tie, the search prefers smaller and positive powers.
        /// </summary>
        private static double ExponentCost(double exponent) {
            if (exponent < 0d) {
                return -exponent * 2d + 1d;
            }
            return exponent * 2d;
        }

        private static double DimensionsCost(double[] dimensions) {
            double cost = 0d;
            for (int index=0; index < dimensions.Length; index++) {
                cost += CompositeUnit.ExponentCost(dimensions[index]);
            }
            return cost;
        }

        private static double ComponentsCost(uH.rwx[] components) {
            double cost = 0d;
            for (int index=0; index < components.Length; index++) {
                cost += CompositeUnit.ExponentCost(components[index].F);
            }
            return cost;
        }

        /// <summary>
        /// Only units with a us() of exactly 1, a class other than (ZY)(-1), and that class marked
        /// in allowedClasses take part in the search.
        /// </summary>
        private static bool IsCandidate(DerivedUnit unit, bool[] allowedClasses) {
            ZY weightClass = unit.uc();
            return unit.us() == 1d && weightClass != (ZY)(-1) && allowedClasses[(int) weightClass];
        }

        /// <summary>
        /// Searches for the fewest components, at most maxCount, whose uu() exponents scaled by
        /// their powers account for dimensions, breaking ties by lower cost. It tries each
        /// candidate in uH.bf from start onward with powers 1, -1, 2, -2, 3, -3, then recurses on
        /// the remainder using only later units. Each unit thus appears at most once, in uH.bf
        /// order. Leaving the dimensions as raw per-dimension components is the fallback. Returns
        /// null when nothing fits within maxCount; depth limits how many levels the recursion goes.
        /// </summary>
        private static uH.rwx[] FindDecomposition(int start, double[] dimensions, int depth, int maxCount, bool[] allowedClasses) {
            if (maxCount <= 0) {
                return null;
            }
            int bestRestCount = maxCount - 1;
            int bestIndex = -1;
            double bestPower = 0d;
            bool found = false;
            // The raw decomposition is the starting best, with its cost and, when its nonZero
            // components fit within maxCount, a rest count of nonZero - 1.
            double bestCost = CompositeUnit.DimensionsCost(dimensions);
            int nonZero = CompositeUnit.CountNonZero(dimensions);
            if (nonZero <= maxCount) {
                found = true;
                bestRestCount = nonZero - 1;
            }
            uH.rwx[] bestRest = null;

            if (depth > 0) {
                double[] remainder = new double[uH.b.Length];
                for (int unitIndex=start; unitIndex < uH.bf.Length; unitIndex++) {
                    if (IsCandidate(uH.bf[unitIndex], allowedClasses)) {
                        for (int magnitude = 1; magnitude <= 3; magnitude++) {
                            for (int sign=1; sign >= -1; sign -= 2) {
                                int left = CompositeUnit.SubtractScaled(dimensions, uH.bf[unitIndex].uu(), remainder, magnitude * sign);
                                // An exact single-unit match caps depth and maxCount at 1, so
                                // later candidates at this level can only compete as single units.
                                // It wins over any longer best, or over a single unit of higher
                                // cost.
                                if (left == 0) {
                                    depth = 1;
                                    maxCount = 1;
                                    double cost = CompositeUnit.ExponentCost(magnitude * sign);
                                    if (!found || bestRestCount > 0 || bestCost > cost) {
                                        found = true;
                                        bestIndex = unitIndex;
                                        bestPower = magnitude * sign;
                                        bestCost = cost;
                                        bestRestCount = 0;
                                    }
                                } else {
                                    // Otherwise both limits shrink to left + 1, the count of this
                                    // unit plus the raw remainder's components, and they never
                                    // grow again during this call.
                                    depth = Math.Min(depth, left + 1);
                                    maxCount = Math.Min(maxCount, left + 1);
                                    uH.rwx[] rest = CompositeUnit.FindDecomposition(unitIndex + 1, remainder, depth - 1, maxCount - 1, allowedClasses);
                                    if (rest != null) {
                                        // A recursive answer replaces the best when it has fewer
                                        // rest components, or the same number with a lower total
                                        // cost including this unit's power.
                                        if (!found || rest.Length < bestRestCount) {
                                            bestRestCount = rest.Length;
                                            bestCost = CompositeUnit.ComponentsCost(rest) + CompositeUnit.ExponentCost(magnitude * sign);
                                            bestRest = rest;
                                            bestIndex = unitIndex;
                                            found = true;
                                            bestPower = magnitude * sign;
                                        } else if (rest.Length == bestRestCount) {
                                            double restCost = CompositeUnit.ComponentsCost(rest) + CompositeUnit.ExponentCost(magnitude * sign);
                                            if (restCost < bestCost) {
                                                bestRestCount = rest.Length;
                                                bestCost = restCost;
                                                bestRest = rest;
                                                bestIndex = unitIndex;
                                                found = true;
                                                bestPower = magnitude * sign;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Without a chosen unit, the raw per-dimension components are returned when they fit
            // within maxCount. With a chosen unit, it is placed first, followed by its rest.
            if (!found || bestIndex < 0) {
                if (found || CountNonZero(dimensions) <= maxCount) {
                    return CompositeUnit.ToComponents(dimensions);
                }
            } else {
                uH.rwx[] result = new uH.rwx[bestRestCount + 1];
                result[0] = new uH.rwx(uH.bf[bestIndex], bestPower);
                for (int index = 1; index <= bestRestCount; index++) {
                    result[index] = bestRest[index - 1];
                }
                return result;
            }
            return null;
        }

        /// <summary>
        /// Merges repeated units, then looks for a decomposition of the uu() exponents with no more
        /// components than now and maps it back onto the existing components. The array is replaced
        /// only if the us() factor is reproduced, either directly or by giving one component a
        /// prefix. If it is not, components whose unit has a us() other than 1 are extracted once,
        /// kept in front, and the search is repeated on what remains. Both caches are cleared at
        /// the end.
        /// </summary>
        private void Simplify() {
            MergeSameUnits();
            uH.rwx[] weighted = new uH.rwx[0];
            double factor = this.us();
            double[] dimensions = this.uu();
            bool retry;
            bool extracted = false;
            do {
                retry = false;
                // maxCount excludes extracted components, so the result has no more components
                // than before. depth is capped at 4 to bound the recursive search.
                int maxCount = this.components.Length - weighted.Length;
                int depth = Math.Min(maxCount, 4);
                bool[] allowedClasses = new bool[uH.bi.Length];
                ZY[] weightClasses = this.GetWeightClasses();
                // A lone class 0 allows the classes listed in uH.bi[0]; otherwise the lists of
                // every non-zero class are combined. With no classes at all nothing is allowed,
                // and FindDecomposition can only return raw per-dimension components.
                if (weightClasses.Length==1 && weightClasses[0] == 0) {
                    for (int index=0; index < uH.bi[0].Length; index++) {
                        allowedClasses[(int) uH.bi[0][index]]=true;
                    }
                } else {
                    for (int classIndex=0; classIndex < weightClasses.Length; classIndex++) {
                        if (weightClasses[classIndex] != 0) {
                            for (int index=0; index < uH.bi[(int) weightClasses[classIndex]].Length; index++) {
                                ZY related = uH.bi[(int) weightClasses[classIndex]][index];
                                allowedClasses[(int) related] = true;
                            }
                        }
                    }
                }
                uH.rwx[] decomposition = CompositeUnit.FindDecomposition(0, dimensions, depth, maxCount, allowedClasses);
                if (decomposition != null) {
                    uH.rwx[] unused = (uH.rwx[]) components.Clone();
                    uH.rwx[] replaced = new uH.rwx[decomposition.Length];
                    double product = 1d;
                    // Each wanted component is matched to an unused existing one, trying powers 1
                    // then 2, by L.iu with the absolute ratio of that power to the wanted power. A
                    // match keeps the existing unit and prefix, takes the sign of the wanted
                    // power, and multiplies its us() (with any prefix adjustment), raised to that
                    // power, into product. An unmatched wanted component is used as it is.
                    for (int target=0; target < decomposition.Length; target++) {
                        uH.rwx wanted = decomposition[target];
                        bool matched = false;
                        for (int index=0; index < this.components.Length && !matched; index++) {
                            for (int power=1; power < 3 && !matched; power++) {
                                uH.rwx existing = unused[index];
                                if (existing != null && existing.L.iu(wanted.L, Math.Abs(power / wanted.F))) {
                                    unused[index] = null;
                                    int signedPower = wanted.F < 0d ? -power : power;
                                    replaced[target] = new uH.rwx(existing.L, signedPower, existing.x);
                                    double multiplier = existing.L.us();
                                    if (existing.x != Prefix.UNDEFINED) {
                                        // The prefix adjustment is 1 divided by Prefix.Yn of the
                                        // gap between the chosen prefix x and the unit's own e.
                                        Prefix difference = existing.x - existing.L.e;
                                        multiplier = multiplier * (1d / Prefix.Yn(difference));
                                    }
                                    if (multiplier != 1d && signedPower != 1) {
                                        multiplier = Math.Pow(multiplier, signedPower);
                                    }
                                    product = product * multiplier;
                                    matched = true;
                                }
                            }
                        }
                        if (!matched) {
                            replaced[target] = wanted;
                        }
                    }
                    // exact means product already reproduces factor to within 1e-15. Otherwise
                    // each replaced component in turn is offered the prefix Prefix.h suggests, and
                    // the first whose inverted Prefix.y result matches ratio within 1e-10 takes
                    // it.
                    double ratio=factor / product;
                    bool exact = Math.Abs(ratio - 1d) < 1e-15;
                    if (!exact) {
                        for (int index=0; index < replaced.Length; index++) {
                            uH.rwx candidate = replaced[index];
                            Prefix current = candidate.x != Prefix.UNDEFINED ? candidate.x : candidate.L.e;
                            Prefix adjusted = Prefix.h(ratio, candidate.F, current, candidate.L.oS());
                            double scaled = Prefix.y(adjusted, candidate.F, current);
                            scaled = 1d / scaled;
                            if (Math.Abs(scaled - ratio) < 1e-10) {
                                replaced[index] = new uH.rwx(candidate.L, candidate.F, adjusted);
                                exact = true;
                                break;
                            }
                        }
                    }
                    // The extraction runs at most once, which also limits the loop to two passes.
                    if (!exact && !extracted) {
                        retry = true;
                        extracted = true;
                        weighted = ExtractWeightedComponents(out factor, out dimensions);
                    }
                    // Extracted components come first, then the replacements, before
                    // SortPositiveFirst reorders them by sign. When the factor is not reproduced,
                    // the array stays as MergeSameUnits left it.
                    if (exact) {
                        this.components = new uH.rwx[weighted.Length + replaced.Length];
                        for (int index=0; index < weighted.Length; index++) {
                            this.components[index] = weighted[index];
                        }
                        for (int index=0; index < replaced.Length; index++) {
                            this.components[index + weighted.Length] = replaced[index];
                        }
                        SortPositiveFirst();
                    }
                }
            } while (retry);
            plainText = null;
            latexText = null;
        }

        /// <summary>
        /// A CompositeUnit source gives a new array sharing its component objects; any other uH
        /// becomes a single component built from it.
        /// </summary>
        private void CopyComponentsFrom(uH unit) {
            if (unit is CompositeUnit) {
                CompositeUnit other;
                other = (CompositeUnit)unit;
                this.components = new uH.rwx[other.components.Length];
                for (int index = 0; index < this.components.Length; index++) {
                    this.components[index] = other.components[index];
                }
                return ;
            }

            this.components = new uH.rwx[] {new uH.rwx(unit)};
        }

        /// <summary>
        /// Stable partition: positive powers first, then negative ones, each group in its original
        /// order. Zero powers are left out, and when any were left out, sorted and count go to
        /// Hv.Ad. Example: a^1, b^-1, c^0, d^2 becomes a^1, d^2, b^-1. Both caches are cleared.
        /// </summary>
        private void SortPositiveFirst() {
            uH.rwx[] sorted = new uH.rwx[this.components.Length];
            int count = 0;
            for (int index = 0; index < this.components.Length; index++) {
                if (this.components[index].F > 0d) {
                    sorted[count++] = this.components[index];
                }
            }
            for (int index = 0; index < this.components.Length; index++) {
                if (this.components[index].F < 0d) {
                    sorted[count++] = this.components[index];
                }
            }
            if (count < sorted.Length) {
                sorted = (uH.rwx[]) Hv.Ad(sorted, count);
            }
            this.components = sorted;
            plainText = null;
            latexText = null;
        }

        /// <summary>
        /// Sums the powers of components that share the same unit object and the same prefix,
        /// keeping the first occurrence's position, and removes sums of zero. Example: m^2, s^-1,
        /// m^-2 leaves only s^-1. The outer loop never checks the last entry for a zero power, but
        /// SortPositiveFirst drops such an entry.
        /// </summary>
        private void MergeSameUnits() {
            ArrayList list = new ArrayList();
            list.AddRange(this.components);
            for (int first=0; first < list.Count - 1; first++) {
                uH.rwx merged = (uH.rwx) list[first];
                for (int other=first + 1; other < list.Count; other++) {
                    uH.rwx candidate = (uH.rwx) list[other];
                    if (object.ReferenceEquals(merged.L, candidate.L) && merged.x == candidate.x) {
                        merged = new uH.rwx(merged.L, merged.F + candidate.F, merged.x);
                        list[first] = merged;
                        list.RemoveAt(other);
                        other--;
                    }
                }
                if (merged.F == 0d) {
                    list.RemoveAt(first);
                    first--;
                }
            }
            this.components = (uH.rwx[]) list.ToArray(typeof(uH.rwx));
            SortPositiveFirst();
        }

        /// <summary>
        /// Does nothing when the inherited x is true. Otherwise ZD.R simplifies, ZD.a copies from a
        /// match, ZD.W merges and ZD.v sorts; any other mode leaves the unit unchanged.
        /// </summary>
        public override void oR(ZD mode) {
            if (x) {
                return ;
            }
            switch (mode) {

                case ZD.R: {
                        this.Simplify();
                        return ;
                    }

                // uH.bh is searched before uH.bg, and the first unit whose lx accepts this one
                // supplies the components. With no match nothing changes.
                case ZD.a: {
                        uH match = null;
                        for (int index=0; match == null && index < uH.bh.Length; index++) {
                            uH candidate = uH.bh[index];
                            if (candidate.lx(this)) {
                                match = candidate;
                            }
                        }
                        for (int index=0; match == null && index < uH.bg.Length; index++) {
                            uH candidate = uH.bg[index];
                            if (candidate.lx(this)) {
                                match = candidate;
                            }
                        }
                        if (match != null) {
                            CopyComponentsFrom(match);
                            plainText = null;
                            latexText = null;
                            return ;
                        }
                        break;
                    }

                case ZD.W: {
                        MergeSameUnits();
                        return ;
                    }

                case ZD.v: {
                        SortPositiveFirst();
                        break;
                    }
            }
        }

        /// <summary>
        /// Returns the live array, not a copy, so writing into it changes this unit without
        /// clearing the text caches.
        /// </summary>
        internal uH.rwx[] GetComponents() {
            return components;
        }
    }
}
