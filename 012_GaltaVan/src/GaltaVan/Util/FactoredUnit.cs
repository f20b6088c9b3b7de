/*
 * Models a unit as an ordered list of factors, each a unit raised to a power with an optional
 * prefix, and renders, simplifies and rearranges that list. The constructors pass the factors to
 * the base class, which computes the multiplier and SI powers from them. The first factor alone
 * supplies UnitPrefix, PrefixPower and the allowed prefixes. CreateSymbolString builds the symbol
 * strings and they are cached per UnitFactors mode, so any step that replaces factors must null
 * both caches. Transform dispatches to Shorten (cancel, then a recursive search over derived units
 * in matchFactors), to predefined matching, to CancelFactors or to Reorder.
 */
using System;
using System.Collections;
using System.Collections.Immutable;
using System.Text;
using System.Collections.Generic;

namespace GaltaVan.Util
{
  internal sealed class MultipleUnit : Unit
  {
    /// <summary>
    /// Order matters: index 0 carries the unit's prefix, and after Reorder all positive powers come
    /// before negative ones.
    /// </summary>
    MultipleUnitFactor[] factors;

    // the symbol strings are cached here for efficiency reasons...
    string symbol;
    /// <summary>
    /// Records the UnitFactors mode that produced symbol; a different mode rebuilds the string, and
    /// a null symbol forces a rebuild after factors change.
    /// </summary>
    UnitFactors lastSymbolFactors;

    /// <summary>
    /// HTML-style variant of the symbol cache, using &amp;bull; separators and sup tags, with its
    /// own mode record so both caches can hold different modes.
    /// </summary>
    string rtfSymbol;
    UnitFactors lastRtfSymbolFactors;

    /// <summary>
    /// The caller decides whether the unit counts as predefined; Transform leaves predefined units
    /// untouched.
    /// </summary>
    internal MultipleUnit(string physicalQuantity, MultipleUnitFactor[] factors, bool isPredefined)
      : base(CalculateFactorMultiplier(factors), CalculateUnitFactorPowers(factors), isPredefined, HasUnknownFactor(factors), physicalQuantity, SI_TYPE.Unknown)
    {
      this.factors = factors;
    }

    /// <summary>
    /// Always marks the unit as predefined.
    /// </summary>
    internal MultipleUnit(string physicalQuantity, MultipleUnitFactor[] factors)
      : base(CalculateFactorMultiplier(factors), CalculateUnitFactorPowers(factors), true, HasUnknownFactor(factors), physicalQuantity, SI_TYPE.Unknown)
    {
      this.factors = factors;
    }

    /// <summary>
    /// An unnamed, non-predefined unit with an empty physical quantity, as produced by
    /// SetPrefix-style derivations.
    /// </summary>
    internal MultipleUnit(MultipleUnitFactor[] factors)
      : base(CalculateFactorMultiplier(factors), CalculateUnitFactorPowers(factors), false, HasUnknownFactor(factors), String.Empty, SI_TYPE.Unknown)
    {
      this.factors = factors;
    }

    /// <summary>
    /// A null array yields false; otherwise true as soon as any factor's unit reports IsUnknown.
    /// </summary>
    static bool HasUnknownFactor(MultipleUnitFactor[] factors)
    {
      if( factors != null )
        for( int i = 0; i < factors.Length; i++ )
          if( factors[i].unit.IsUnknown )
            return true;

      return false;
    }

    /// <summary>
    /// True when no factors remain, e.g. CancelFactors turns [m^1, m^-1] into an empty list.
    /// </summary>
    internal bool IsEmpty
    {
      get
      {
        return factors.Length == 0;
      }
    }

    /// <summary>
    /// Copies the factors and replaces only the first one's prefix, e.g. [m^1, s^-1] with a kilo
    /// prefix becomes [km, s^-1]; with no factors the copy is empty and the prefix is lost.
    /// </summary>
    public override Unit SetPrefix(Prefix prefix)
    {
      if( prefix == this.UnitPrefix )
        return this;

      var newFactors = new MultipleUnitFactor[factors.Length];
      for( int i = 0; i < newFactors.Length; i++ )
      {
        MultipleUnitFactor factor = factors[i];
        if( i == 0 )
          newFactors[0] = new MultipleUnitFactor(factor.unit, factor.power, prefix);
        else
          newFactors[i] = factor;
      }

      return new MultipleUnit(this.PhysicalQuantity, newFactors, false);
    }

    /// <summary>
    /// For each factor, picks a separator, writes the prefix if needed, then the unit symbol, then
    /// the exponent. With AllExponents, [N^1, m^-1, s^-1] gives "N/(m*s)" and a lone [s^-1] gives
    /// "1/s". With NegativeExponents only a single trailing negative becomes a division, so [N,
    /// m^-1, s^-1] stays "N*m^-1*s^-1" while [N, s^-1] becomes "N/s". Any other mode joins
    /// everything with "*" and writes negative exponents.
    /// </summary>
    string CreateSymbolString(bool rtf, UnitFactors unitFactors)
    {
      Prefix lastPrefix = Prefix.None;

      StringBuilder str = new StringBuilder();

      bool inParenthesis = false;

      bool negativeExponent = false;
      bool negativeSequence = false;
      for( int i = 0; i < factors.Length; i++ )
      {
        MultipleUnitFactor e = factors[i];
        double power;

        bool negExp = false;
        if( e.power < 0.0 )
        {
          // negativeSequence is fixed at the start of a run of negative powers: true when the next
          // factor is also negative.
          if( !negativeExponent )
          {
            negativeSequence = i < factors.Length - 1 && factors[i + 1].power < 0.0;
            negativeExponent = true;
          }
          if (unitFactors == UnitFactors.AllExponents)
            negExp = true;
          else if (unitFactors == UnitFactors.NegativeExponents && !(negativeSequence))
            negExp = true;
        }
        else
        {
          // A positive factor ends the run, so a later negative starts a new one.
          negativeExponent = false;
          negativeSequence = false;
        }

        if( negExp )
        {
          if( inParenthesis )
          {
            if( rtf )
              str.Append("&bull;");
            else
              str.Append("*");
          }
          else
          {
            // A leading "1" supplies a numerator when the first factor is already a divisor.
            if( str.Length == 0 )
              str.Append("1");
            if( negativeSequence )
            {
              str.Append("/(");
              inParenthesis = true;
            }
            else
              str.Append("/");
          }

          // The exponent is printed as a positive number, because the "/" already expresses the
          // sign.
          power = -e.power;
        }
        else
        {
          // A positive factor after a bracketed divisor group closes the bracket first.
          if( inParenthesis )
          {
            str.Append(')');
            inParenthesis = false;
          }

          if( i > 0 )
          {
            if( rtf )
              str.Append("&bull;");
            else
              str.Append("*");
          }
          power = e.power;
        }

        // A first factor with positive power leaves its prefix out here; callers add it through
        // includePrefix.
        if( (i > 0) || (e.power < 0.0) )
        {
          // An explicit prefix on the factor overrides the prefix its unit carries.
          lastPrefix = Prefix.None;
          if( e.prefix != Prefix.Undefined )
            lastPrefix = e.prefix;
          else
            lastPrefix = e.unit.UnitPrefix;

          str.Append(Prefix.GetStr(lastPrefix));
        }

        if( rtf )
          str.Append(e.unit.GetRtfSymbolString(false));
        else
          str.Append(e.unit.GetSymbolString(false));

        // An exponent of 1 is omitted; others use G3, so 0.5 prints as "^0.5".
        if( power != 1.0 )
        {
          if( rtf )
          {
            str.Append("<sup>");
            str.Append(power.ToString("G3"));
            str.Append("</sup>");
          }
          else
          {
            str.Append("^");
            str.Append(power.ToString("G3"));
          }
        }
      }

      // Closes a divisor group that runs to the last factor.
      if( inParenthesis )
        str.Append(')');

      return str.ToString();
    }

    /// <summary>
    /// The cached string omits the first positive factor's prefix, and it is added in front here
    /// only when PrefixPower is positive and the prefix is not None.
    /// </summary>
    public override string GetRtfSymbolString(bool includePrefix, UnitFactors unitFactors)
    {
      if( rtfSymbol == null || lastRtfSymbolFactors != unitFactors )
      {
        rtfSymbol = CreateSymbolString(true, unitFactors);
        lastRtfSymbolFactors = unitFactors;
      }

      if( includePrefix && PrefixPower > 0.0 && (UnitPrefix != Prefix.None) )
        return Prefix.GetStr(UnitPrefix) + rtfSymbol;

      return rtfSymbol;
    }

    /// <summary>
    /// Same caching as the RTF variant; here the prefix is added unless it is Undefined, rather
    /// than unless it is None.
    /// </summary>
    public override string GetSymbolString(bool includePrefix, UnitFactors unitFactors)
    {
      if( symbol == null || lastSymbolFactors != unitFactors )
      {
        symbol = CreateSymbolString(false, unitFactors);
        lastSymbolFactors = unitFactors;
      }

      if( includePrefix && PrefixPower > 0.0 && UnitPrefix != Prefix.Undefined )
        return Prefix.GetStr(UnitPrefix) + symbol;

      return symbol;
    }

    /// <summary>
    /// The first factor's power when positive, else 0: [m^2, s^-1] gives 2 and [s^-1, m^1] gives 0.
    /// </summary>
    public override double PrefixPower
    {
      get
      {
        if( factors.Length == 0 )
          return 0.0;

        if( factors[0].power <= 0.0 )
          return 0.0;

        return factors[0].power;
      }
    }

    /// <summary>
    /// Unlike PrefixPower, this does not check the sign of the first factor's power.
    /// </summary>
    public override Prefix UnitPrefix
    {
      get
      {
        if( factors.Length == 0 )
          return Prefix.None;

        if( factors[0].prefix != Prefix.Undefined )
          return factors[0].prefix;

        return factors[0].unit.UnitPrefix;
      }
    }

    /// <summary>
    /// A unit whose first factor has a non-positive power offers no prefixes; otherwise that
    /// factor's unit decides.
    /// </summary>
    public override ImmutableArray<Prefix> GetAllowedPrefixes()
    {
      if( factors.Length == 0 )
        return ImmutableArray<Prefix>.Empty;

      if( factors[0].power <= 0.0 )
        return ImmutableArray<Prefix>.Empty;

      return factors[0].unit.GetAllowedPrefixes();
    }

    /// <summary>
    /// Appends each distinct SiType of the factors' units after the first nGroups entries, skipping
    /// Unspecified, and returns the new count; the caller's array has Unit.units.Length slots.
    /// </summary>
    int ExtractUnitGroups(SI_TYPE[] groups, int nGroups)
    {
      for( int i = 0; i < factors.Length; i++ )
      {
        SI_TYPE ug = factors[i].unit.SiType;

        if( ug != SI_TYPE.Unspecified )
        {
          int j = 0;

          for( ; j < nGroups; j++ )
            if( groups[j] == ug )
              break;

          if( j >= nGroups )
            groups[nGroups++] = ug;
        }
      }

      return nGroups;
    }

    /// <summary>
    /// Puts this unit's own SiType first, when specified, then the factors' distinct types, and
    /// trims the result to the count found.
    /// </summary>
    SI_TYPE[] ExtractUnitGroups()
    {
      SI_TYPE[] ug = new SI_TYPE[Unit.units.Length];
      int nGroups = 0;
      if( this.SiType != SI_TYPE.Unspecified )
        ug[nGroups++] = this.SiType;

      nGroups = ExtractUnitGroups(ug, nGroups);

      SI_TYPE[] res = new SI_TYPE[nGroups];
      for( int i = 0; i < nGroups; i++ )
        res[i] = ug[i];
      return res;
    }

    /// <summary>
    /// Starts from the whole unit's multiplier and first nine powers and removes every factor whose
    /// unit has a multiplier other than 1. E.g. with a unit U of multiplier 60, [U^-1, m^1] has
    /// total multiplier 1/60; removing U^-1 leaves (1/60)/60^-1 = 1 and only m's powers. The
    /// removed factors are returned, merged per unit, for Shorten to keep unchanged.
    /// </summary>
    MultipleUnitFactor[] ExtractNonSiFactors(out double siMultiplier, out double[] siPowers)
    {
      siMultiplier = this.GetSiMultiplier();
      siPowers = new double[9];
      for( int i = 0; i < 9; i++ )
        siPowers[i] = this.GetUnitFactors()[i];

      ArrayList nonSiFactors = new ArrayList();
      for( int i = 0; i < factors.Length; i++ )
      {
        if( factors[i].unit.GetSiMultiplier() != 1.0 )
        {
          // A fresh factor object, so adding powers into it below leaves this unit's own factors
          // unchanged.
          nonSiFactors.Add(new MultipleUnitFactor(factors[i].unit, factors[i].power, factors[i].prefix));
          siMultiplier = siMultiplier / Math.Pow(factors[i].unit.GetSiMultiplier(), factors[i].power);
          for( int j = 0; j < 9; j++ )
            siPowers[j] -= factors[i].unit.GetUnitFactors()[j] * factors[i].power;
        }
      }

      for( int i = 0; i < nonSiFactors.Count - 1; i++ )
      {
        MultipleUnitFactor f = (MultipleUnitFactor)nonSiFactors[i];
        for( int j = i + 1; j < nonSiFactors.Count; j++ )
        {
          MultipleUnitFactor g = (MultipleUnitFactor)nonSiFactors[j];
          // Merging compares units only; prefixes are not considered.
          if( f.unit == g.unit )
          {
            f.power += g.power;
            nonSiFactors.RemoveAt(j);
            j--;
          }
        }

        if( f.power == 0.0 )
        {
          nonSiFactors.RemoveAt(i);
          i--;
        }
      }

      MultipleUnitFactor[] newFactors = new MultipleUnitFactor[nonSiFactors.Count];
      nonSiFactors.CopyTo(newFactors);

      return newFactors;
    }

    /// <summary>
    /// Counts nonzero entries, i.e. how many base-unit factors the powers would need.
    /// </summary>
    internal static int getSIFactorsLength(double[] powers)
    {
      int numSiUnits = 0;
      for( int i = 0; i < powers.Length; i++ )
        if( powers[i] != 0.0 )
          numSiUnits++;
      return numSiUnits;
    }

    /// <summary>
    /// Position i in powers maps to Units.AllUnits[i], e.g. [1, 0, -2] gives [AllUnits[0]^1,
    /// AllUnits[2]^-2].
    /// </summary>
    internal static MultipleUnitFactor[] CalcMultipleFactors(double[] powers)
    {
      int numSiUnits = getSIFactorsLength(powers);

      MultipleUnitFactor[] siFactors = new MultipleUnitFactor[numSiUnits];

      int j = 0;
      for( int i = 0; i < powers.Length; i++ )
      {
        if( powers[i] != 0.0 )
        {
          siFactors[j++] = new MultipleUnitFactor(Units.AllUnits[i], powers[i]);
        }
      }

      return siFactors;
    }

    /// <summary>
    /// Writes numerator minus denominator times denomPower into quotient and returns how many
    /// entries are nonzero. A result of 0 means the denominator raised to denomPower matches the
    /// numerator exactly.
    /// </summary>
    internal static int CalcUnitFactorPowerUsingDifference(double[] numerator, double[] denominator, double[] quotient, double denomPower)
    {
      int i = numerator.Length;
      int nQuotient = 0;
      while( --i >= 0 )
      {
        double q = numerator[i] - denominator[i] * denomPower;
        if( q != 0 )
          nQuotient++;
        quotient[i] = q;
      }

      return nQuotient;
    }

    /// <summary>
    /// Cost of one exponent: 1 becomes 2, -1 becomes 3 and 2 becomes 4, so positive and smaller
    /// powers are preferred.
    /// </summary>
    static double calcPowerWeight(double power)
    {
      if( power < 0 )
        return (-power * 2) + 1;

      return (power * 2);
    }

    static double calcPowerWeight(double[] powers)
    {
      double weight = 0.0;
      for( int i = 0; i < powers.Length; i++ )
      {
        weight += calcPowerWeight(powers[i]);
      }

      return weight;
    }

    static double calcPowerWeight(MultipleUnitFactor[] factors)
    {
      double weight = 0.0;
      for( int i = 0; i < factors.Length; i++ )
      {
        weight += calcPowerWeight(factors[i].power);
      }

      return weight;
    }

    /// <summary>
    /// Only derived units with a multiplier of exactly 1, a specified SiType and an allowed group
    /// can take part in matching.
    /// </summary>
    static bool canUseUnit(DerivedUnit unit, bool[] allowedGroups)
    {
      SI_TYPE group = unit.SiType;
      return unit.GetSiMultiplier() == 1.0 && group != SI_TYPE.Unspecified && allowedGroups[(int)group];
    }

    /// <summary>
    /// Searches for the shortest way to write the power vector as derived units from unitIndex
    /// onward, each at ±1..±3, followed by leftover base-unit factors. Ties in length go to the
    /// lower calcPowerWeight. It returns null when nothing fits within maxFactors. E.g. if a
    /// derived unit D plus one base unit B gives the target, D^1 leaves one nonzero power, the
    /// recursion returns [B^1] and the result is [D^1, B^1].
    /// </summary>
    static MultipleUnitFactor[] matchFactors(int unitIndex, double[] factors, int maxDerivedFactors, int maxFactors, bool[] allowedGroups)
    {
      if( maxFactors <= 0 )
        return null;

      // minLength counts factors after the chosen derived one, so the total length is minLength +
      // 1.
      int minLength = maxFactors - 1;
      int minLengthUnitIndex = -1;
      double minLengthPower = 0.0;
      bool foundSolution = false;

      double factorsWeight = calcPowerWeight(factors);

      int siFactorsLength = getSIFactorsLength(factors);
      // Plain base-unit factors that already fit form the baseline that derived matches must beat.
      if( siFactorsLength <= maxFactors )
      {
        foundSolution = true;
        minLength = siFactorsLength - 1;
      }

      MultipleUnitFactor[] minLengthMatches = null;

      if( maxDerivedFactors > 0 )
      {
        double[] dividedFactors = new double[Units.AllUnits.Count];
        for( int i = unitIndex; i < Units.DerivedUnits.Count; i++ )
        {
          if( canUseUnit(Units.DerivedUnits[i], allowedGroups) )
          {
            for( int power = 1; power <= 3; power++ )
            {
              for( int positivePower = 1; positivePower >= -1; positivePower -= 2 )
              {
                int nQuotient = CalcUnitFactorPowerUsingDifference(factors, Units.DerivedUnits[i].GetUnitFactors(), dividedFactors, power * positivePower);
                if( nQuotient == 0 )
                {
                  // An exact single-unit match caps both limits at 1, so later partial matches
                  // recurse with a limit of 0 and return null.
                  maxDerivedFactors = 1;
                  maxFactors = 1; // zero SI Unit factors, one derived factor max

                  double powerWeight = calcPowerWeight(power * positivePower);

                  // Replaces the best answer when there is none yet, when it has more than one
                  // factor, or when this power weighs less.
                  if( !foundSolution || minLength > 0 || factorsWeight > powerWeight )
                  {
                    foundSolution = true;
                    minLengthUnitIndex = i;
                    minLengthPower = power * positivePower;
                    factorsWeight = powerWeight;
                    minLength = 0;
                  }
                }
                else if( nQuotient > 0 )
                {
                  maxDerivedFactors = Math.Min(maxDerivedFactors, nQuotient + 1); // At most we are using one more derived than what can be used
                  maxFactors = Math.Min(maxFactors, nQuotient + 1); // At most we are using one more factor than what can be used

                  // Recursing from i + 1 keeps each derived unit to one use per chain and the
                  // chain in ascending index order.
                  MultipleUnitFactor[] factorMatches = matchFactors(i + 1, dividedFactors, maxDerivedFactors - 1, maxFactors - 1, allowedGroups);
                  if( factorMatches != null )
                  {
                    if( !foundSolution || factorMatches.Length < minLength )
                    {
                      minLength = factorMatches.Length;
                      factorsWeight = calcPowerWeight(factorMatches) + calcPowerWeight(power * positivePower);
                      minLengthMatches = factorMatches;
                      minLengthUnitIndex = i;
                      foundSolution = true;
                      minLengthPower = power * positivePower;
                    }
                    else if( factorMatches.Length == minLength )
                    {
                      double newFactorsWeight = calcPowerWeight(factorMatches) + calcPowerWeight(power * positivePower);
                      if( newFactorsWeight < factorsWeight )
                      {
                        minLength = factorMatches.Length;
                        factorsWeight = newFactorsWeight;
                        minLengthMatches = factorMatches;
                        minLengthUnitIndex = i;
                        foundSolution = true;
                        minLengthPower = power * positivePower;
                      }
                    }
                  }
                }
              }
            }
          }
        }
      }

      // With no derived unit chosen, the answer is the plain base factors if they fit the current
      // limit, otherwise null.
      if( !foundSolution || minLengthUnitIndex < 0 )
      {
        if( foundSolution || (getSIFactorsLength(factors) <= maxFactors) )
          return CalcMultipleFactors(factors);

        return null;
      }
      else
      {
        // The chosen derived unit comes first, followed by the leftover factors; after an exact
        // match minLength is 0 and nothing is copied.
        MultipleUnitFactor[] minFactors = new MultipleUnitFactor[minLength + 1];
        minFactors[0] = new MultipleUnitFactor(Units.DerivedUnits[minLengthUnitIndex], minLengthPower);
        for( int i = 1; i <= minLength; i++ )
          minFactors[i] = minLengthMatches[i - 1];

        return minFactors;
      }
    }

    /// <summary>
    /// Tries to rewrite the factors with no more entries than now, on a pass that may run twice. It
    /// first cancels duplicates, then matches the whole SI power vector. Each new factor is mapped
    /// back to an original factor it derives from, so prefixed originals survive. The multiplier
    /// must then balance, or be balanced by re-prefixing one factor. If that fails on the first
    /// pass, non-SI factors are set aside and the remainder is matched once more. If the second
    /// pass also fails or no match is found, factors stay as cancelled.
    /// </summary>
    void Shorten()
    {
      CancelFactors();

      bool foundNewSiFactors;
      MultipleUnitFactor[] preSiFactors = new MultipleUnitFactor[0];

      double siMultiplier = this.GetSiMultiplier();
      double[] siPowers = this.GetUnitFactors();

      bool extractedNonSiFactors = false;

      do
      {
        foundNewSiFactors = false;

        // Factors set aside as non-SI count against the limit, so the result never grows, e.g. 3
        // factors with none set aside allow at most 3.
        int maxTotalFactors = factors.Length - preSiFactors.Length;
        int maxSiFactors = Math.Min(maxTotalFactors, 4); // Max of three derived factors and one SI factor

        bool[] allowedGroups = new bool[units.Length];
        var unitGroups = ExtractUnitGroups();
        // When the only group is Unknown, the allowed groups come from units[0]; otherwise from
        // the union of units[g] for each known group g.
        if( unitGroups.Length == 1 && unitGroups[0] == SI_TYPE.Unknown )
        {
          for( int i = 0; i < units[0].Length; i++ )
          {
            allowedGroups[(int)units[0][i]] = true;
          }
        }
        else
        {
          for( int i = 0; i < unitGroups.Length; i++ )
          {
            if( unitGroups[i] != SI_TYPE.Unknown )
            {
              for( int j = 0; j < units[(int)unitGroups[i]].Length; j++ )
              {
                SI_TYPE unitGroup = units[(int)unitGroups[i]][j];
                allowedGroups[(int)unitGroup] = true;
              }
            }
          }
        }

        var newFactors = matchFactors(0, siPowers, maxSiFactors, maxTotalFactors, allowedGroups);

        if( newFactors != null )
        {
          // The clone lets each original factor be consumed at most once by setting its slot to
          // null.
          MultipleUnitFactor[] usedOldFactors = (MultipleUnitFactor[])factors.Clone();
          MultipleUnitFactor[] newFinalFactors = new MultipleUnitFactor[newFactors.Length];

          // Try to find original factors (with prefixes) which could be used instead of the new factors

          double calculatedSiMultiplier = 1.0;
          double siMultiplierLeft = siMultiplier;

          for( int j = 0; j < newFactors.Length; j++ )
          {
            MultipleUnitFactor nf = newFactors[j];
            bool found = false;
            for( int i = 0; !found && i < factors.Length; i++ )
            {
              for( int powerSign = 1; !found && powerSign < 3; powerSign++ )
              {
                if( powerSign != 0 ) // Never zero
                {
                  MultipleUnitFactor f = usedOldFactors[i];
                  // The ratio is |powerSign / nf.power|, so a new factor of power -2 is tried at
                  // 0.5 and then at 1. The reused factor gets power -1 or -2, keeping the new
                  // factor's sign.
                  if( f != null && f.unit.DerivedFrom(nf.unit, Math.Abs(powerSign / nf.power)) )
                  {
                    usedOldFactors[i] = null;
                    int newPower = nf.power < 0 ? -powerSign : powerSign;
                    newFinalFactors[j] = new MultipleUnitFactor(f.unit, newPower, f.prefix);
                    double newMultiplier = f.unit.GetSiMultiplier();

                    // A prefix different from the unit's own scales the multiplier by the prefix
                    // difference.
                    if( f.prefix != Prefix.Undefined )
                    {
                      Prefix changedPrefix = f.prefix - f.unit.UnitPrefix;
                      newMultiplier = newMultiplier * (1.0 / Prefix.GetMultiplier(changedPrefix));
                    }

                    if( newMultiplier != 1.0 && newPower != 1 )
                      newMultiplier = Math.Pow(newMultiplier, newPower);

                    calculatedSiMultiplier = calculatedSiMultiplier * newMultiplier;

                    found = true;
                  }
                }
              }
            }

            // A new factor with no matching original is used as returned, without a prefix.
            if( !found )
              newFinalFactors[j] = nf;
          }

          // What remains after the reused factors' multipliers are accounted for; 1 means the
          // rewrite keeps the unit's value.
          double finalSiMultiplier = siMultiplier / calculatedSiMultiplier;

          bool foundAll = Math.Abs(finalSiMultiplier - 1.0) < 1e-15;
          // Tries to absorb the leftover multiplier into one factor's prefix. The first factor
          // whose CalcPrefix result reproduces it within 1e-10 takes the new prefix and stops the
          // search.
          if( !foundAll )
          {
            for( int i = 0; i < newFinalFactors.Length; i++ )
            {
              MultipleUnitFactor newFactor = newFinalFactors[i];
              Prefix currentPrefix = (newFactor.prefix != Prefix.Undefined) ? newFactor.prefix : newFactor.unit.UnitPrefix;

              Prefix newPrefix = Prefix.CalcPrefix(finalSiMultiplier, newFactor.power, currentPrefix, newFactor.unit.GetAllowedPrefixes());
              double testMultiplier = Prefix.GetMultiplier(newPrefix, newFactor.power, currentPrefix);
              testMultiplier = 1.0 / testMultiplier;
              if( Math.Abs(testMultiplier - finalSiMultiplier) < 1e-10 )
              {
                newFinalFactors[i] = new MultipleUnitFactor(newFactor.unit, newFactor.power, newPrefix);
                foundAll = true;
                break;
              }
            }
          }

          // Only one retry: extractedNonSiFactors ends the loop, and ExtractNonSiFactors resets
          // siMultiplier and siPowers to the remainder.
          if( !foundAll && !extractedNonSiFactors )
          {
            foundNewSiFactors = true;
            extractedNonSiFactors = true;
            preSiFactors = ExtractNonSiFactors(out siMultiplier, out siPowers);
          }

          if( foundAll )
          {
            // Factors that were set aside come first, then the new ones; Reorder then moves
            // positive powers ahead.
            factors = new MultipleUnitFactor[preSiFactors.Length + newFinalFactors.Length];
            for( int i = 0; i < preSiFactors.Length; i++ )
              factors[i] = preSiFactors[i];

            for( int i = 0; i < newFinalFactors.Length; i++ )
              factors[i + preSiFactors.Length] = newFinalFactors[i];

            Reorder();
          }
        }
      } while( foundNewSiFactors );

      // Reorder also clears these, but it does not run on passes that change nothing.
      symbol = null;
      rtfSymbol = null;
    }

    /// <summary>
    /// A MultipleUnit's factors are copied into a new array that shares the factor objects. Any
    /// other unit becomes a single factor. Only factors changes, so the caller must clear the
    /// symbol caches.
    /// </summary>
    void Assign(Unit other)
    {
      if( other is MultipleUnit )
      {
        var otherF = (MultipleUnit)other;
        factors = new MultipleUnitFactor[otherF.factors.Length];
        for( int i = 0; i < factors.Length; i++ )
          factors[i] = otherF.factors[i];
      }
      else
      {
        factors = new MultipleUnitFactor[] { new MultipleUnitFactor(other) };
      }
    }

    /// <summary>
    /// Stable partition: positive powers in their existing order, then negative ones. Zero powers
    /// fit neither test and are dropped, e.g. [s^-1, m^1, A^0] becomes [m^1, s^-1].
    /// </summary>
    void Reorder()
    {
      MultipleUnitFactor[] newFactors = new MultipleUnitFactor[factors.Length];
      int k = 0;
      for( int i = 0; i < factors.Length; i++ )
      {
        if( factors[i].power > 0 )
          newFactors[k++] = factors[i];
      }

      for( int i = 0; i < factors.Length; i++ )
      {
        if( factors[i].power < 0 )
          newFactors[k++] = factors[i];
      }

      if( k < newFactors.Length )
        Array.Resize(ref newFactors, k);

      factors = newFactors;

      // these are defenetly not up-to-date anymore
      symbol = null;
      rtfSymbol = null;
    }

    /// <summary>
    /// Merges factors with the same unit and the same prefix by summing powers into new factor
    /// objects, then removes sums of zero. E.g. [m^1, s^-1, m^-1] becomes [s^-1], while km and m
    /// stay separate. The final Reorder also drops any zero-power entry the loop leaves at the end.
    /// </summary>
    void CancelFactors()
    {
      ArrayList factorList = new ArrayList();

      factorList.AddRange(factors);

      for( int j = 0; j < factorList.Count - 1; j++ )
      {
        MultipleUnitFactor f = (MultipleUnitFactor)factorList[j];
        for( int k = j + 1; k < factorList.Count; k++ )
        {
          MultipleUnitFactor g = (MultipleUnitFactor)factorList[k];
          if( f.unit == g.unit && f.prefix == g.prefix )
          {
            f = new MultipleUnitFactor(f.unit, f.power + g.power, f.prefix);
            factorList[j] = f;
            factorList.RemoveAt(k);
            k--;
          }
        }

        if( f.power == 0.0 )
        {
          factorList.RemoveAt(j);
          j--;
        }
      }

      factors = (MultipleUnitFactor[])factorList.ToArray(typeof(MultipleUnitFactor));
      Reorder();
    }

    public override void Transform(UnitTransform transform)
    {
      // Predefined units are never reshaped by any transform.
      if( IsPredefined )
        return;

      switch( transform )
      {
        case UnitTransform.Shortest:
          Shorten();
          return;

        case UnitTransform.MatchPredefined:
        {
          // The first Same unit wins, searching UnitInstances before DerivedByUnits; with no match
          // the factors stay unchanged.
          Unit e = null;
          for( int i = 0; e == null && i < Units.UnitInstances.Count; i++ )
          {
            Unit u = Units.UnitInstances[i];
            if( u.Same(this) )
              e = u;
          }

          for( int i = 0; e == null && i < Units.DerivedByUnits.Count; i++ )
          {
            Unit u = Units.DerivedByUnits[i];
            if( u.Same(this) )
              e = u;
          }

          if( e != null )
          {
            Assign(e);

            this.symbol = null;
            this.rtfSymbol = null;
            return;
          }
        }
        break;

        case UnitTransform.CancelFactors:
          CancelFactors();
          return;

        case UnitTransform.Reorder:
          Reorder();
          break;
      }
    }

    /// <summary>
    /// Returns the internal array itself, not a copy; writing into it changes this unit directly
    /// and does not clear the cached symbols.
    /// </summary>
    internal MultipleUnitFactor[] GetFactors()
    {
      return factors;
    }
  }
}
