/*
 * A composite unit built from an ordered list of MH components, each pairing a unit (S) with a
 * power (P) and an optional prefix override (L). Plain and markup symbol strings are built from
 * this list when asked for and cached per UnitFactors setting until the list is rewritten.
 * Transform rewrites the list in place. CancelComponents merges repeats, ReorderComponents puts
 * positive powers first, and Shorten cancels, runs a recursive search over Units.Q for fewer units
 * with the same exponent vector, then fits prefixes to keep the scale. The first component carries
 * the whole unit's prefix for PrefixPower, UnitPrefix, GetAllowedPrefixes and SetPrefix, so the
 * order of the list matters.
 */
using System;
using System.Collections;
using System.Collections.Immutable;
using GaltaVan.Util;

namespace A
{
    /// <summary>
    /// Sealed Unit subclass whose state beyond the base values is the component list and two cached
    /// symbol strings.
    /// </summary>
    internal sealed class UH : GaltaVan.Util.Unit
    {
        /// <summary>
        /// Ordered factors of the unit; after any reorder, positive powers come before negative
        /// ones, and index 0 supplies the unit-wide prefix.
        /// </summary>
        private MH[] components;
        /// <summary>
        /// Cache of the plain symbol text, valid only for the UnitFactors value stored beside it;
        /// set to null whenever components change.
        /// </summary>
        private String symbolString;
        private UnitFactors symbolFactors;
        /// <summary>
        /// Same cache pair for the markup form, kept separately so switching between plain and
        /// markup output does not rebuild either one.
        /// </summary>
        private String rtfSymbolString;
        private UnitFactors rtfSymbolFactors;
        
        /// <summary>
        /// Base values are computed from the units argument before components is assigned. The
        /// predefined flag is passed through unchanged.
        /// </summary>
        internal UH(String physicalQuantity, MH[] units, bool predefined) :
            base(KE(units), RE(units), predefined, HasUnknownUnit(units), physicalQuantity, YH.P)
        {
            components = units;
        }
        
        /// <summary>
        /// Same as the three-argument form with predefined fixed to true, so Transform will leave
        /// the result alone.
        /// </summary>
        internal UH(String physicalQuantity, MH[] units) :
            base(KE(units), RE(units), true, HasUnknownUnit(units), physicalQuantity, YH.P)
        {
            components = units;
        }
        
        /// <summary>
        /// Builds a non-predefined unit with no physical quantity name, which Transform may later
        /// shorten or replace.
        /// </summary>
        internal UH(MH[] units) :
            base(KE(units), RE(units), false, HasUnknownUnit(units), "", YH.P)
        {
            components = units;
        }

        /// <summary>
        /// Reports whether any component's unit is marked unknown. A null array counts as having
        /// none.
        /// </summary>
        private static bool HasUnknownUnit(MH[] units)
        {
            if (units != null)
            {
                for (int i = 0; i < units.Length; i++)
                {
                    if (units[i].S.IsUnknown)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True when the unit has no components, which is also the case where PrefixPower returns 0
        /// and UnitPrefix returns None.
        /// </summary>
        internal bool AE
        {
            get
            {
                return components.Length == 0;
            }
            
        }

        /// <summary>
        /// Returns a new non-predefined unit instead of changing this one. Only the first component
        /// gets the new prefix, since that component carries the prefix for the whole unit. An
        /// unchanged prefix returns this same instance.
        /// </summary>
        public override GaltaVan.Util.Unit SetPrefix(GaltaVan.Util.Prefix prefix)
        {
            if (prefix == UnitPrefix)
                return this;

            MH[] list = new MH[components.Length];

            for (int i = 0; i < list.Length; i++)
            {
                MH unit = components[i];
                if (i == 0)
                    list[0] = new MH(unit.S, unit.P, prefix);
                else
                    list[i] = unit;
            }
            // The other components are shared by reference with this unit, not copied.
            return new UH(PhysicalQuantity, list, false);
        }

        /// <summary>
        /// Walks components in order, dividing negative powers according to unitFactors. For
        /// example, components m^1 and s^-2 under Default give m/s^2, and A^1, m^-1, s^-2 give
        /// A/(m*s^2), apart from any prefix text. Markup output uses a bullet entity and
        /// superscript tags in place of the asterisk and caret.
        /// </summary>
        private String BuildSymbolString(bool rtf, UnitFactors unitFactors)
        {
            Prefix prefix = Prefix.None;
            var sb = new System.Text.StringBuilder();
            bool groupOpen = false;
            bool inNegative = false;
            bool groupNegatives = false;
            for (int index = 0; index < components.Length; index++)
            {
                MH component = components[index];
                double power;
                bool divide = false;
                // A run of consecutive negative powers is detected at its first member;
                // groupNegatives stays set until a positive power ends the run.
                if (component.P < 0.0)
                {
                    if (!inNegative)
                    {
                        // Grouping is chosen only when the next component is also negative, so a
                        // lone negative power becomes a plain slash with no parentheses.
                        groupNegatives = index < components.Length - 1 && components[index + 1].P < 0.0;
                        inNegative = true;
                    }
                    // Default divides every negative power. NegativeExponents divides only a lone
                    // negative and leaves a run as factors with negative exponents. Any other
                    // setting never divides.
                    if (unitFactors == UnitFactors.Default)
                        divide = true;
                    else
                    {
                        if (unitFactors == UnitFactors.NegativeExponents && !groupNegatives)
                            divide = true;
                    }
                }
                else
                {
                    inNegative = false;
                    groupNegatives = false;
                }
                if (!divide)
                {
                    // Closing an open group here ends the parenthesised denominator before a
                    // factor that is not divided.
                    if (groupOpen)
                    {
                        sb.Append(")");
                        groupOpen = false;
                    }
                    if (index > 0)
                    {
                        if (rtf)
                            sb.Append("&bull;");
                        else
                            sb.Append("*");
                    }
                    power = component.P;
                }
                else
                {
                    if (groupOpen)
                    {
                        if (rtf)
                            sb.Append("&bull;");
                        else
                            sb.Append("*");
                    }
                    else
                    {
                        // With nothing before the first divided factor, a leading 1 keeps the text
                        // well formed, for example 1/s.
                        if (sb.Length == 0)
                            sb.Append("1");
                        if (groupNegatives)
                        {
                            sb.Append("/(");
                            groupOpen = true;
                        }
                        else
                        {
                            sb.Append("/");
                        }
                    }
                    // The divided factor is printed with a positive exponent because the slash
                    // already carries the sign, so s^-2 prints as /s^2.
                    power = -(component.P);
                }
                // The first factor with a positive power has its prefix left off here; the public
                // getters add it through includePrefix. Every other factor shows its own override
                // prefix, or else its unit's prefix.
                if (index > 0 || component.P < 0.0)
                {
                    prefix = Prefix.None;
                    if (component.L != Prefix.Undefined)
                        prefix = component.L;
                    else
                        prefix = component.S.UnitPrefix;
                    sb.Append(Prefix.GetStr(prefix));
                }
                if (rtf)
                    sb.Append(component.S.GetRtfSymbolString(false));
                else
                    sb.Append(component.S.GetSymbolString(false));
        
                // G3 formatting keeps at most three significant digits, so a power of 0.3333
                // prints as 0.333.
                if (power != 1.0)
                {
                    if (rtf)
                    {
                        sb.Append("<sup>");
                        sb.Append(power.ToString("G3"));
                        sb.Append("</sup>");
                    }
                    else
                    {
                        sb.Append("^");
                        sb.Append(power.ToString("G3"));
                    }
                }
            }
            // A group still open at the end means the last factors were all grouped negatives, so
            // the closing parenthesis is added after the loop.
            if (groupOpen)
                sb.Append(')');
            return sb.ToString();
        }

        public override String GetRtfSymbolString(bool includePrefix, UnitFactors unitFactors)
        {
            // Rebuilds only on first use or when a different UnitFactors is asked for; otherwise
            // returns the cached text.
            if (rtfSymbolString == null || rtfSymbolFactors != unitFactors)
            {
                rtfSymbolString = BuildSymbolString(true, unitFactors);
                rtfSymbolFactors = unitFactors;
            }
            
            // The prefix goes in front only when the first component has a positive power and the
            // prefix is not None. This matches BuildSymbolString, which left that prefix off.
            if (includePrefix && PrefixPower > 0 && UnitPrefix != Prefix.None)
                return Prefix.GetStr(UnitPrefix) + rtfSymbolString;
            else
                return rtfSymbolString;
        }

        public override String GetSymbolString(bool includePrefix, UnitFactors unitFactors)
        {
            if (symbolString == null || symbolFactors != unitFactors)
            {
                symbolString = BuildSymbolString(false, unitFactors);
                symbolFactors = unitFactors;
            }
            
            // The plain form tests the prefix against Undefined, whereas the markup form tests it
            // against None.
            if (includePrefix && PrefixPower > 0 && UnitPrefix != Prefix.Undefined)
                return Prefix.GetStr(UnitPrefix) + symbolString;
            else
                return symbolString;
        }

        /// <summary>
        /// Power of the first component when it is positive, otherwise 0. For example, km^2/s gives
        /// 2, while a list starting with s^-1 gives 0.
        /// </summary>
        public override double PrefixPower
        {
            get
            {
                if (components.Length == 0)
                    return 0;
                else if (components[0].P > 0)
                    return components[0].P;
                else
                    return 0;
            }
        }

        /// <summary>
        /// A prefix override on the first component wins over the prefix built into that
        /// component's unit.
        /// </summary>
        public override Prefix UnitPrefix
        {
            get
            {
                if (components.Length == 0)
                    return Prefix.None;
                if (components[0].L != Prefix.Undefined)
                    return components[0].L;
                return components[0].S.UnitPrefix;
            }
        }
        
        /// <summary>
        /// Prefixes are offered only when the first component has a positive power, which is the
        /// same condition the getters use to show the prefix.
        /// </summary>
        public override ImmutableArray<Prefix> GetAllowedPrefixes()
        {
            if (components.Length != 0 && components[0].P > 0.0)
                return components[0].S.GetAllowedPrefixes();
            else
                return ImmutableArray<Prefix>.Empty;
        }

        /// <summary>
        /// Appends each component's dimension that is not YH.S and not already present in the first
        /// count entries of dimensions, then returns the new count. The buffer must be large enough
        /// for every distinct dimension.
        /// </summary>
        private int CollectDimensions(YH[] dimensions, int count)
        {
            for (int i = 0; i < components.Length; i++)
            {
                YH dimension = components[i].S.TE;
                if (dimension != YH.S)
                {
                    int j = 0;
                    for (; j < count && dimensions[j] != dimension; j++);
                    if (j >= count)
                        dimensions[count++] = dimension;
                }
            }
        
            return count;
        }

        private YH[] GetDimensions()
        {
            // The buffer is sized to Unit.T.Length, one slot per dimension row; the filled part is
            // then copied into an exact-length result.
            YH[] buffer = new YH[Unit.T.Length];
            int count = 0;
            if (TE != YH.S)
                buffer[count++] = TE;
            count = CollectDimensions(buffer, count);
            YH[] result = new YH[count];
            for (int i = 0; i < count; i++)
                result[i] = buffer[i];
            return result;
        }

        /// <summary>
        /// Splits off the components whose unit has an SI multiplier other than 1. It returns them,
        /// merged by unit, and passes back the multiplier and exponent vector of what remains. For
        /// example, a component with multiplier 1000 at power 2 divides siMultiplier by 1e6 and
        /// subtracts twice its exponents from factors.
        /// </summary>
        private MH[] ExtractScaledUnits(out double siMultiplier, out double[] factors)
        {
            siMultiplier = GetSiMultiplier();
            factors = new double[9];
            for (int i = 0; i < 9; i++)
                factors[i] = LE()[i];
            ArrayList list = new ArrayList();
            for (int i = 0; i < components.Length; i++)
            {
                if (components[i].S.GetSiMultiplier() != 1.0)
                {
                    // New MH objects are made here so that the power merge below, which mutates P,
                    // does not alter the objects held in components.
                    list.Add(new MH(components[i].S, components[i].P, components[i].L));
                    siMultiplier = siMultiplier / Math.Pow(components[i].S.GetSiMultiplier(), components[i].P);
                    for (int j = 0; j < 9; j++)
                        factors[j] -= components[i].S.LE()[j] * components[i].P;
                }
            }
            // Remove redundant components of list (units that appear twice)
            for (int i = 0; i < list.Count - 1; i++)
            {
                // Duplicates are found by the unit S alone, so the same unit with different
                // prefixes is merged under the first entry's prefix.
                MH first = (MH)list[i];
                for (int j = i + 1; j < list.Count; j++)
                {
                    MH second = (MH)list[j];
                    if (first.S == second.S)
                    {
                        first.P += second.P;
                        list.RemoveAt(j);
                        j--;
                    }
                }
                // A unit whose powers cancel to zero is dropped, and i steps back so the entry
                // that moves into its slot is checked.
                if (first.P == 0)
                {
                    list.RemoveAt(i);
                    i--;
                }
            }
            MH[] returnUnit = new MH[list.Count];
            list.CopyTo(returnUnit);
            return returnUnit;
        }

        /// <summary>
        /// Counts the nonzero exponents. This is how many raw base units DE would need for the
        /// vector.
        /// </summary>
        internal static int ME(double[] factors)
        {
            int count = 0;
            for (int i = 0; i < factors.Length; i++)
            {
                if (factors[i] != 0.0)
                    count++;
            }
            return count;
        }

        /// <summary>
        /// Turns an exponent vector into one MH per nonzero entry, using the Units.Z unit at the
        /// same index with that power.
        /// </summary>
        internal static MH[] DE(double[] factors)
        {
            int count = ME(factors);
            MH[] units = new MH[count];
            int index = 0;
            for (int i = 0; i < factors.Length; i++)
            {
                if (factors[i] != 0.0)
                {
                    units[index++] = new MH(Units.Z[i], factors[i]);
                }
            }
            return units;
        }

        /* Note: This function assumes that the dim1 and result arrays are the
         *       same lengths.
         */

        internal static int JE(double[] dim1, double[] dim2, double[] result, double multiplier)
        {
            // Writes dim1 minus multiplier times dim2 into result and counts the nonzero entries.
            // For example, dim1 {1,-2}, dim2 {1,-1} and multiplier 2 give {-1,0} with count 1.
            int count = 0;
            int i = dim1.Length;
            while ((i = i - 1) >= 0)
            {
                double value = dim1[i] - dim2[i] * multiplier;
                if (value != 0.0)
                    count++;
                result[i] = value;
            }
            return count;
        }

        /// <summary>
        /// Cost of a power: 2p for positive and 2|p|+1 for negative, so 1 costs 2, -1 costs 3, 2
        /// costs 4 and -2 costs 5. At equal size, positive powers are preferred.
        /// </summary>
        private static double ErrorWeight(double power)
        {
            if (power < 0)
                return -power * 2 + 1;
            return power * 2;
        }

        private static double ErrorWeight(double[] powers)
        {
            double sum = 0;
            for (int i = 0; i < powers.Length; i++)
                sum = sum + UH.ErrorWeight(powers[i]);
            return sum;
        }

        private static double ErrorWeight(MH[] units)
        {
            double sum = 0;
            for (int i = 0; i < units.Length; i++)
                sum = sum + UH.ErrorWeight(units[i].P);
            return sum;
        }

        /// <summary>
        /// A unit qualifies for the search only if it is unscaled (multiplier exactly 1), has a
        /// dimension other than YH.S, and that dimension is flagged allowed.
        /// </summary>
        private static bool IsCandidateUnit(JH unit, bool[] allowedDimensions)
        {
            YH dimension = unit.TE;
            return (unit.GetSiMultiplier() == 1.0) && (dimension != YH.S) &&
                allowedDimensions[(int)dimension];
        }

        /* Returns the optimal number of atomic units needed to represent the
         * specified composite unit. This function uses a systematic method to
         * try to find the composite with the least number of atomic units, as well
         * as the least accumulated error. Because of the stack method used, we
         * limit the search tree depth to 4 units deep.
         */

        private static MH[] FindOptimalUnits(int start, double[] factors, int searchDepth, int maxUnits, bool[] allowedDimensions)
        {
            // No units to spend means no representation can be returned, so the caller treats null
            // as no result within its limit.
            if (maxUnits <= 0)
                return null;

            // Start by assuming we cannot find a match and return
            // the original uunit
            int bestN = maxUnits - 1;
            // bestJ stays -1 until some unit from Units.Q is chosen; the final check uses it to
            // tell a chosen unit from the raw-vector fallback.
            int bestJ = -1;
            double bestM = 0;
            bool bestmatch = false;
            // The starting error is the cost of writing factors as raw base units, so a candidate
            // must beat that representation.
            double bestE = ErrorWeight(factors);

            // Check to see if we have an exact match to the unit using the
            // atomic units as sitting in the original unit. If we do then
            // we have found the best match we can, so dont bother going
            // any further.
            int count = ME(factors);
            // When the raw form already fits in maxUnits it counts as a match of count units;
            // bestN stores units beyond the first, hence count - 1.
            if (count <= maxUnits)
            {
                bestmatch = true;
                bestN = count - 1;
            }
        
            MH[] bestRemainder = null;

            // If we dont have an exact match accompodate for the
            // cases where we have N to subtract from the unit, and
            // call ourselves recursively with each unit.
            if (searchDepth > 0)
            {
                double[] dim = new double[Units.Z.Count];
                // Starting at start, and recursing from j + 1, means each combination of units is
                // tried in only one order.
                for (int j = start; j < Units.Q.Count; j++)
                {
                    if (IsCandidateUnit(Units.Q[j], allowedDimensions))
                    {
                        // Each candidate is tried at powers 1, -1, 2, -2, 3 and -3, in that order.
                        for (int k = 1; k <= 3; k++)
                        {
                            for (int l = 1; l >= -1; l -= 2)
                            {
                                // Find result of removing one other atomic unit
                                int remaining = JE(factors, Units.Q[j].LE(), dim, k * l);
                                // A zero remainder means this one unit at power k*l equals the
                                // whole vector.
                                if (remaining == 0)
                                {
                                    // We have an exact match!
                                    searchDepth = 1;
                                    // After an exact single-unit match, both limits drop to 1 for
                                    // the rest of the loop. Later non-exact candidates then
                                    // recurse with maxUnits 0, which returns null at once, so only
                                    // other exact matches with lower error can replace this one.
                                    maxUnits = 1;
                                    double error = ErrorWeight(k*l);
                            
                                    // If the exact match has a better error than
                                    // any other match, then set the match here
                                    if (!bestmatch || bestN > 0 || bestE > error)
                                    {
                                        bestmatch = true;
                                        bestJ = j;
                                        bestM = k * l;
                                        bestE = error;
                                        bestN = 0;
                                    }
                                }
                                else
                                {
                                    /*
                                     * We dont have an exact match yet, so try
                                     * to add what is left over to the list of
                                     * atomic units that make up the original unit
                                     */
                                    searchDepth = Math.Min(searchDepth, remaining+1);
                                    // Both limits shrink to one more than the nonzero entries
                                    // left, and they stay shrunk for later candidates. The
                                    // recursive call gets one less of each for the unit just
                                    // spent.
                                    maxUnits = Math.Min(maxUnits, remaining+1);
                                    MH[] remainder = UH.FindOptimalUnits(j + 1, dim, searchDepth-1, maxUnits-1, allowedDimensions);
                                    if (remainder != null)
                                    {
                                        // Fewer units always wins. At equal length, the summed
                                        // error weight of the remainder plus this unit's power
                                        // decides.
                                        if (!bestmatch || remainder.Length < bestN)
                                        {
                                            bestmatch = true;
                                            bestN = remainder.Length;
                                            bestE = ErrorWeight(remainder) + ErrorWeight(k * l);
                                            bestRemainder = remainder;
                                            bestJ = j;
                                            bestM = k * l;
                                        }
                                        else if (remainder.Length == bestN)
                                        {
                                            double error = ErrorWeight(remainder) + ErrorWeight(k * l);
                                            if (error < bestE)
                                            {
                                                bestmatch = true;
                                                bestN = remainder.Length;
                                                bestE = error;
                                                bestRemainder = remainder;
                                                bestJ = j;
                                                bestM = k * l;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // No unit was chosen. If even the raw vector does not fit, null is returned; otherwise
            // the raw vector is returned through DE.
            if (!bestmatch || bestJ < 0)
            {
                /*
                 * We couldnt find a match either because there were no
                 * useful units to work with, or because we hit search
                 * depth limits. Return the original unit list now.
                 */
                if (!bestmatch && ME(factors) > maxUnits)
                    return null;
                else
                    return UH.DE(factors);
            }

            // Build the final unit list
            MH[] result = new MH[bestN + 1];
            // The chosen unit leads the result, followed by the remainder from the recursive call.
            // An exact match has bestN 0 and no remainder.
            result[0] = new MH(Units.Q[bestJ], bestM);
            for (int x = 1; x <= bestN; x++)
                result[x] = bestRemainder[x-1];
            return result;
        }
        
        /// <summary>
        /// Cancels repeats, then tries to replace the components with the search result while
        /// keeping the overall scale. If the scale cannot be matched, it makes one more attempt
        /// with the scaled components set aside. If that also fails, components stay as they were
        /// after cancelling.
        /// </summary>
        private void Shorten()
        {
            // Cancelling first makes the component count, used as the search limit, reflect the
            // real number of distinct factors.
            CancelComponents();
            MH[] UnitsToAdd = new MH[0];
            double siMultiplier = GetSiMultiplier();
            double[] factors = LE();

            bool cancel;
            bool precancel = false;
            do
            {
                cancel = false;
                // The search may not return more units than are currently being replaced; units
                // set aside in UnitsToAdd are not counted. The search depth is further capped at
                // 4.
                int depthLimit = components.Length - UnitsToAdd.Length;
                int resultLimit = Math.Min(depthLimit, 4);

                // Find list of allowed dimension types at this time
                bool[] dims = new bool[Unit.T.Length];
                // A single dimension with id 0 allows every dimension listed in Unit.T[0].
                // Otherwise the allowed set is the union of the Unit.T rows of each nonzero
                // dimension present.
                YH[] dimensions = GetDimensions();
                if (dimensions.Length == 1 && (int)dimensions[0] == 0)
                {
                    for (int i = 0; i < Unit.T[0].Length; i++)
                        dims[(int)Unit.T[0][i]] = true;
                }
                else
                {
                    for (int i = 0; i < dimensions.Length; i++)
                    {
                        if ((int)dimensions[i] != 0)
                        {
                            for (int j = 0; j < Unit.T[(int)dimensions[i]].Length; j++)
                            {
                                YH elementClassId = Unit.T[(int)dimensions[i]][j];
                                dims[(int)elementClassId] = true;
                            }
                        }
                    }
                }

                // Get a good list of unit units to consolidate
                MH[] remainingUnits = FindOptimalUnits(0, factors, resultLimit, depthLimit, dims);
                // A null result means no shorter form was found within the limits; cancel stays
                // false and the loop ends with components unchanged.
                if (remainingUnits != null)
                {
                    // Make a copy of this unit
                    MH[] matchedUnits = (MH[])components.Clone();
                    MH[] consolidatedUnits = new MH[remainingUnits.Length];

                    // Now walk through the list of remaining units and remove
                    // any matched units that are identical or prefix versions
                    // of the remainder units. We also accumulate the residual
                    // multiplier for what we drop, which we use to scale the
                    // remaining units at the end.
                    double resMulti = 1.0;
                    double totalMulti = siMultiplier;
                    for (int i = 0; i < remainingUnits.Length; i++)
                    {
                        // For each remaining unit unit, try to match it
                        // to one of the original pieces of the unit unit
                        MH target = remainingUnits[i];
                        // Each target tries the unused original components at powers 1 and 2 with
                        // the target's sign. On a match, the original unit and its prefix are kept
                        // instead of the search result.
                        bool matched = false;
                        for (int j = 0; !matched && j < components.Length; j++)
                        {
                            for (int k = 1; !matched && k < 3; k++)
                            {
                                if (k != 0)
                                {
                                    MH candidate = matchedUnits[j];
                                    if (candidate != null && candidate.S.CE(target.S, Math.Abs(k / target.P)))
                                    {
                                        matchedUnits[j] = null;
                                        int newPower = (target.P < 0.0) ? -k : k;
                                        consolidatedUnits[i] =
                                            new MH(candidate.S, newPower, candidate.L);

                                        // Record the residual SI multiplier
                                        // so we can scale back the SI multiplier
                                        // below to get the correct scale factor.
                                        double cmulti = candidate.S.GetSiMultiplier();
                                        // An explicit prefix that differs from the unit's built-in
                                        // prefix changes the component's scale, so the multiplier
                                        // is divided by the multiplier of that prefix difference.
                                        if (candidate.L != Prefix.Undefined)
                                        {
                                            Prefix pre = candidate.L - candidate.S.UnitPrefix;
                                            cmulti *= 1.0 / Prefix.GetMultiplier(pre);
                                        }
                                        if (cmulti != 1.0 && newPower != 1)
                                            cmulti = Math.Pow(cmulti, newPower);
                                        resMulti *= cmulti;
                                        matched = true;
                                    }
                                }
                            }
                        }
                        // If we got here, we couldnt find a matching unit unit, so
                        // we have to keep the composite unit after all, so we will
                        // have to use raw units to represent this.
                        if (!matched)
                            consolidatedUnits[i] = target;
                    }

                    // If we still have a residual multiplier to carry around, scale the first
                    // unit unit by this amount to get to the original unit scale we started
                    // with, so that the unit values we are converting produce the correct
                    // results. Furthermore, we try to adjust the prefix of the scaled unit
                    // to make it more suitable for the purpose.
                    double residualMulti = totalMulti / resMulti;
                    // residualMulti is the scale still missing after the kept original units. A
                    // value within 1e-15 of 1 needs no correction.
                    bool multiMatch = Math.Abs(residualMulti - 1.0) < 1.0E-15;
                    if (!multiMatch)
                    {
                        for (int i = 0; i < consolidatedUnits.Length; i++)
                        {
                            MH unit = consolidatedUnits[i];
                            Prefix planPrefix = (unit.L != Prefix.Undefined) ? unit.L : unit.S.UnitPrefix;
                            // Tries each consolidated unit in order. The first one whose allowed
                            // prefix reproduces the residual within 1e-10 gets that prefix, and
                            // the rest are left unchanged.
                            Prefix setPrefix = Prefix.CalcPrefix(residualMulti, unit.P,
                                planPrefix, unit.S.GetAllowedPrefixes());
                            double pmulti = Prefix.GetMultiplier(setPrefix, unit.P, planPrefix);
                            pmulti = 1.0 / pmulti;
                            if (Math.Abs(pmulti - residualMulti) < 1.0E-10)
                            {
                                consolidatedUnits[i] = new MH(unit.S, unit.P, setPrefix);
                                multiMatch = true;
                                break;
                            }
                        }
                    }

                    // See if we cannot match the multiplier so far, try recalculating the
                    // multiplier to take into accound the units we decided could not be
                    // consolidated, and then try again. In principle this could be done
                    // recursively, but that could take much too much computer time,
                    // hence we just try one additional consolidation step.
                    if (!multiMatch && !precancel)
                    {
                        // The retry happens only once. The scaled components are set aside and the
                        // multiplier and exponent vector are recomputed without them, so the next
                        // pass searches only the unscaled part.
                        cancel = true;
                        precancel = true;
                        UnitsToAdd = ExtractScaledUnits(out double newSiMultiplier, out double[] newFactors);
                        siMultiplier = newSiMultiplier;
                        factors = newFactors;
                    }

                    // The set-aside scaled units come first, then the consolidated ones, and
                    // ReorderComponents then moves positive powers to the front.
                    if (multiMatch)
                    {
                        // Add the remainder units to the accumulated list
                        components = new MH[UnitsToAdd.Length + consolidatedUnits.Length];

                        for (int i = 0; i < UnitsToAdd.Length; i++)
                            components[i] = UnitsToAdd[i];
                        for (int i = 0; i < consolidatedUnits.Length; i++)
                            components[i + UnitsToAdd.Length] = consolidatedUnits[i];
                        ReorderComponents();
                    }
                }
            }
            while (cancel);
            // Clears both caches so the next symbol request reflects any change made by this call.
            symbolString = null;
            rtfSymbolString = null;
        }

        /// <summary>
        /// Copies another unit's component array into a new array that holds the same MH objects; a
        /// unit that is not a UH becomes a single component. Only the component list changes here.
        /// </summary>
        private void CopyFrom(GaltaVan.Util.Unit unit)
        {
            if (unit is UH)
            {
                UH other = (UH)unit;
                components = new MH[other.components.Length];
                for (int i = 0; i < components.Length; i++)
                    components[i] = other.components[i];
            }
            else
            {
                components = new MH[1];
                components[0] = new MH(unit);
            }
        }

        /// <summary>
        /// Stable partition: positive powers keep their relative order ahead of negative ones, and
        /// zero powers are dropped. For example, s^-1, m^1, x^0 becomes m, s^-1. The first
        /// component is then positive whenever one exists, which the prefix logic depends on.
        /// </summary>
        private void ReorderComponents()
        {
            var sorted = new MH[components.Length];
            int count = 0;
            for (int i = 0; i < components.Length; i++)
            {
                if (components[i].P > 0.0)
                    sorted[count++] = components[i];
            }

            for (int i = 0; i < components.Length; i++)
            {
                if (components[i].P < 0.0)
                    sorted[count++] = components[i];
            }

            if (count < sorted.Length)
                Array.Resize(ref sorted, count);
            components = sorted;
            symbolString = null;
            rtfSymbolString = null;
        }

        /// <summary>
        /// Merges entries with the same unit and the same prefix by adding their powers. For
        /// example, m^1, s^-1, m^2 becomes m^3, s^-1. New MH objects are created instead of
        /// mutating the shared ones, and zero sums are dropped.
        /// </summary>
        private void CancelComponents()
        {
            var list = new ArrayList();
            list.AddRange(components);
            for (int i = 0; i < list.Count-1; i++)
            {
                MH first = (MH)list[i];
                for (int j = i + 1; j < list.Count; j++)
                {
                    MH second = (MH)list[j];
                    if (first.S == second.S && first.L == second.L)
                    {
                        first = new MH(first.S, first.P + second.P, first.L);
                        list[i] = first;
                        list.RemoveAt(j);
                        j--;
                    }
                }
                if (first.P == 0)
                {
                    list.RemoveAt(i);
                    i--;
                }
            }
            components = (MH[])list.ToArray(typeof(MH));
            ReorderComponents();
        }

        /// <summary>
        /// Predefined units are never changed. Any transform value not listed below leaves the unit
        /// as it is.
        /// </summary>
        public override void Transform(UnitTransform transform)
        {
            if (IsPredefined)
                return;
            switch (transform)
            {
                case UnitTransform.Shortest:
                    Shorten();
                    break;
                case UnitTransform.MatchPredefined:
                    // Units.D is searched before Units.M, and the first unit whose SE check
                    // accepts this one wins.
                    GaltaVan.Util.Unit bestProspect = null;
                    for (int i = 0; bestProspect == null &&
                        i < Units.D.Count; i++)
                    {
                        GaltaVan.Util.Unit unit = Units.D[i];

                        if (unit.SE(this))
                            bestProspect = unit;
                    }
                    for (int i = 0; bestProspect == null &&
                        i < Units.M.Count; i++)
                    {
                        GaltaVan.Util.Unit unit = Units.M[i];

                        if (unit.SE(this))
                            bestProspect = unit;
                    }
                    // Without a match the components are left as they are. With one, the
                    // components are copied from the match and both caches are cleared.
                    if (bestProspect != null)
                    {
                        CopyFrom(bestProspect);
                        symbolString = null;
                        rtfSymbolString = null;
                    }

                    break;
                case UnitTransform.CancelFactors:
                    CancelComponents();
                    break;
                case UnitTransform.Reorder:
                    ReorderComponents();
                    break;
            }
        }

        /// <summary>
        /// Returns the live component array, not a copy. A caller that changes it also changes this
        /// unit, and the cached strings are not cleared.
        /// </summary>
        internal MH[] BS()
        {
            return components;
        }
    }
}
