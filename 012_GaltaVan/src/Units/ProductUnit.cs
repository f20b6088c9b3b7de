/*
 * A ProductUnit holds a unit as an ordered array of factors, each a unit with a power and an
 * optional prefix, and builds its display strings and reductions from that array. The base
 * constructor gets a scale factor and power vector computed from the same array, while the first
 * factor decides the unit's prefix, base value and supported prefixes. Text output goes through
 * getNameCommon and is cached per style until an operation rewrites the factors. ApplyOperation
 * drives the rewrites: Combine merges duplicates, Sort puts positive powers first, Substitute
 * copies the factors of a registered unit that IsSameAs this one, and Simplify searches the
 * registry's named units through FindFactorization for a shorter equivalent list.
 */
namespace Units {
using System;
using System.Text;
using System.Collections;

using GaltaVan.Util;

/// <summary>
/// A unit made as a product of unit factors, each raised to a power.
/// </summary>
sealed class ProductUnit : Unit {

  /// <summary>
  /// Order matters: the first factor carries the prefix shown in front of the whole name, and the
  /// name, prefix and base-value code all treat index 0 specially.
  /// </summary>
  private UnitFactor[] fPwr;
  /// <summary>
  /// Cached typeset name and the style it was built for; a null string means it must be rebuilt,
  /// and every method here that replaces or reorders fPwr resets it.
  /// </summary>
  private string m_CachedString;
  private UnitStyle m_eUnits;
  /// <summary>
  /// Cached plain symbol and its style, kept apart from the typeset name because the two use
  /// different separators and exponent markup.
  /// </summary>
  private string m_CachedSymbol;
  private UnitStyle m_eSymbolUnits;

  /// <summary>Constructor for a "ProductUnit" with the given category.</summary>
  internal ProductUnit(string catId_, UnitFactor[] fromUnitPower_, bool normalize_)
      : base(ComputeFactor(fromUnitPower_), ComputePower(fromUnitPower_),
      normalize_, ShouldReduce(fromUnitPower_), catId_, UnitKind.General) {
    // The array reference is stored as given; the rewriting methods replace fPwr with new arrays
    // rather than editing the caller's array.
    fPwr = fromUnitPower_;
  }

  /// <summary>Constructor for a normalized "ProductUnit" with the given category.</summary>
  internal ProductUnit(string catId_, UnitFactor[] fromUnitPower_)
      : base(ComputeFactor(fromUnitPower_), ComputePower(fromUnitPower_),
      true, ShouldReduce(fromUnitPower_), catId_, UnitKind.General) {
    fPwr = fromUnitPower_;
  }

  /// <summary>Constructor for a "ProductUnit" without category.</summary>
  internal ProductUnit(UnitFactor[] fromUnitPower_)
      : base(ComputeFactor(fromUnitPower_), ComputePower(fromUnitPower_),
      false, ShouldReduce(fromUnitPower_), "", UnitKind.General) {
    fPwr = fromUnitPower_;
  }

  private static bool ShouldReduce(UnitFactor[] fromUnitPower_) {
    return false;
  }

  /// <summary>Tests whether it's a dimensionless unit, i.e. the array has no items.</summary>
  internal bool IsEmpty { get { return fPwr.Length == 0; } }

  /// <summary>Return new ProductUnit with specified prefix on the first factor.</summary>
  public override Unit WithPrefix(Prefix newPrefix_) {
    // DefaultPrefix falls back to the leading unit's own default, so asking for the prefix already
    // shown returns this same instance.
    if (newPrefix_ == DefaultPrefix) { 
        return this;
    }

    // Only the first factor is rebuilt and the rest are shared, with normalize_ passed as false.
    // With no factors DefaultPrefix is NONE, so any other prefix yields an empty product.
    UnitFactor[] newP = new UnitFactor[fPwr.Length];
    for (int i = 0; i < newP.Length; i++) {
        UnitFactor f_ = fPwr[i];
        if (i == 0) {
            // take the first factor and set its prefix
            newP[0] = new UnitFactor(f_.U, f_.Power, newPrefix_);
        } else {
            newP[i] = f_;
        }
    }

    return new ProductUnit(CategoryId, newP, false);
  }

  /// <summary>
  /// Builds the text for both GetName and GetSymbol: uselatex picks unit names, "\\bullet "
  /// separators and {\\super n} exponents, otherwise symbols, "*" and "^n". Negative powers become
  /// divisors in Fraction style, or in SimpleFraction when their run holds one factor. Ignoring
  /// prefix symbols, factors a, b^-1, c^-2 give a/(b*c^2) in Fraction but a*b^-1*c^-2 in
  /// SimpleFraction, while a, b^-1 gives a/b in both.
  /// </summary>
  private string getNameCommon(bool uselatex, UnitStyle units) {
   StringBuilder sbuff = new StringBuilder( );

   bool parenOpen = false;    // have we opened parentheses?
   bool inDenom = false;      // are we in a run of negative powers?
   bool multiDenom = false;   // does the current run hold more than one factor?

   for (int i = 0; i < fPwr.Length; i++) {
      UnitFactor f_ = fPwr[i];
      double pow;
      bool asDivisor = false;

      if(f_.Power < 0) {
         if(!inDenom) {
            // multiDenom is set once when a run of negative powers starts, by looking only at the
            // next factor, so a run of two or more is grouped in parentheses.
            multiDenom = i < fPwr.Length - 1 && fPwr[i + 1].Power < 0;
            inDenom = true;
         }
         if(units == UnitStyle.Fraction) {
            asDivisor = true;
         }
         else if(units == UnitStyle.SimpleFraction && !multiDenom) {
            asDivisor = true;
         }
      }
      else {
         inDenom = false;
         multiDenom = false;
      }

      if(!asDivisor) {
         if(parenOpen) {
            sbuff.Append(")");
            parenOpen = false;
         }
         if(i > 0) {
            sbuff.Append(uselatex ? "\\bullet " : "*");
         }
         pow = f_.Power;
      }
      else {
         if(parenOpen) {
            sbuff.Append(uselatex ? "\\bullet " : "*");
         }
         else {
            // A product whose first written factor is a divisor gets a leading "1", so b^-1 alone
            // prints as 1/b.
            if(sbuff.Length == 0) {
               sbuff.Append("1");
            }
            if(multiDenom) {
               sbuff.Append("/(");
               parenOpen = true;
            }
            else {
               sbuff.Append("/");
            }
         }
         // Divisors print with the sign flipped, so b^-2 after "/" shows as b^2.
         pow = -f_.Power;
      }

      // the prefix of a leading factor with positive power is added by the caller
      if(i > 0 || f_.Power < 0) {
         Prefix pref;
         // An Undefined factor prefix means the unit's default prefix is used; DefaultPrefix
         // applies the same fallback.
         if(f_.Prefix != Prefix.Undefined) {
            pref = f_.Prefix;
         }
         else {
            pref = f_.U.DefaultPrefix;
         }
         sbuff.Append(Prefix.UnicodeSymbol(pref));
      }

      if (uselatex) {
         sbuff.Append(f_.U.GetName(false));
      } else {
         sbuff.Append(f_.U.GetSymbol(false));
      }

      // Don't add in "^1"
      if (pow != 1) {
         if (uselatex) {
            sbuff.Append("{\\super ");
            // G3 keeps at most three significant digits, so a power of 0.5 prints as 0.5 and
            // 1.2345 as 1.23.
            sbuff.Append(pow.ToString("G3"));
            sbuff.Append("}");
         } else {
            sbuff.Append("^");
            sbuff.Append(pow.ToString("G3"));
         }
      }
   }

   // A parenthesis still open after the last factor belongs to a trailing denominator run and is
   // closed here.
   if(parenOpen)
     sbuff.Append(')');

   return sbuff.ToString();
  }

  /// <summary>Return a typeset string representing this product.</summary>
  /// <param name="addPrefix">Tests whether the unit prefix should be included.</param>
  public override string GetName(bool addPrefix, UnitStyle units) { 
    // Only one typeset string is cached, so calling with another style rebuilds it and drops the
    // earlier one.
    if(m_CachedString == null || m_eUnits != units) {
        m_CachedString = getNameCommon(true, units);
        m_eUnits = units;
    }
    // The leading prefix is prepended only when the first factor's power is positive (BaseValue >
    // 0), the exact case in which getNameCommon leaves that prefix out; a negative leading factor
    // already has its prefix inside the string.
    if(addPrefix && BaseValue > 0 && DefaultPrefix != Prefix.NONE) 
      return Prefix.UnicodeSymbol(DefaultPrefix) + m_CachedString;
    else 
      return m_CachedString;
  }

  /// <summary>Return a plain string representing this product.</summary>
  /// <param name="addPrefix">Tests whether the unit prefix should be included.</param>
  public override string GetSymbol(bool addPrefix, UnitStyle units) {
    if(m_CachedSymbol == null || m_eSymbolUnits != units) {
        m_CachedSymbol = getNameCommon(false, units);
        m_eSymbolUnits = units;
    }
    // As in GetName, the prefix is added only when the leading factor has a positive power.
    if(addPrefix && BaseValue > 0 && DefaultPrefix != Prefix.Undefined) {
      return Prefix.UnicodeSymbol(DefaultPrefix) + m_CachedSymbol;
   }
    else {
      return m_CachedSymbol;
   }
  }
    
  /// <summary>Return the power of the leading factor if it is positive, otherwise zero.</summary>
  public override double BaseValue {
    get {
      // This is the leading factor's power, not a scale: a first factor b^2 gives 2, and an empty
      // product or a negative leading power gives 0; in this file the name methods use it only to
      // test for a positive leading power.
      if(fPwr.Length > 0) {
        UnitFactor f_ = fPwr[0];
        if(f_.Power > 0)
          return f_.Power;
      }
      return 0;
    } 
  }

  /// <summary>Return the prefix of the leading factor.</summary>
  public override Prefix DefaultPrefix {
    get {
      if(fPwr.Length > 0) {
        UnitFactor f_ = fPwr[0];
        if(f_.Prefix != Prefix.Undefined)
          return f_.Prefix;
        else
          return f_.U.DefaultPrefix;
      }
      // An empty product reports no prefix.
      return Prefix.NONE; 
    }
  }
  
  override public Prefix[] SupportedPrefixes() {
   // Prefix choices follow the leading unit only when its power is positive; otherwise the empty
   // array offers no prefix.
   if(fPwr.Length > 0) {
      UnitFactor f_ = fPwr[0];
      if(f_.Power > 0)
         return f_.U.SupportedPrefixes();
   }

   return new Prefix[0];
  }

  /// <summary>Add the kinds of all factors that are not yet in the list.</summary>
  private int CollectFactorKinds(UnitKind[] kinds, int count) {
    // Appends each distinct, defined factor kind after the first count entries and returns the new
    // count; the caller's array, sized CompatibleKinds.Length, must have room for every distinct
    // kind found.
    for(int i = 0; i < fPwr.Length; i++) {
      UnitKind kind = fPwr[i].U.GetKind();
      if(kind != UnitKind.Undefined) {
        int k = 0;
        while(k < count && kinds[k] != kind)
          k++;
        if(k >= count)
          kinds[count++] = kind;
      }
    }
    return count;
  }

  /// <summary>Return the distinct kinds of this unit and its factors.</summary>
  private UnitKind[] GetKinds() {
    // This unit's own kind goes first, then new factor kinds, and the filled part is copied into
    // an exact-size array.
    UnitKind[] kinds = new UnitKind[CompatibleKinds.Length];
    int count = 0;
    if(GetKind() != UnitKind.Undefined)
      kinds[count++] = GetKind();
    count = CollectFactorKinds(kinds, count);
    UnitKind[] result = new UnitKind[count];
    for(int i = 0; i < count; i++)
      result[i] = kinds[i];
    return result;
  }

  /// <summary>Split off the factors whose units carry a scale, returning the remaining
  /// factor and powers.</summary>
  private UnitFactor[] SplitScaledFactors(out double factor, out double[] powers) {
    // Starts from this unit's whole scale and powers and removes each factor whose unit scale is
    // not 1: a unit of scale 2 at power 3 divides the factor by 8 and subtracts three times that
    // unit's powers. What is left is what FindFactorization must still cover.
    factor = GetFactor();
    powers = new double[9];
    // The powers go into a new array, so the subtraction below writes only to this copy.
    for(int i = 0; i < 9; i++)
      powers[i] = GetPowers()[i];

    ArrayList scaled = new ArrayList();
    for(int n = 0; n < fPwr.Length; n++) {
      if(fPwr[n].U.GetFactor() != 1) {
        scaled.Add(fPwr[n]);
        factor = factor / Math.Pow(fPwr[n].U.GetFactor(), fPwr[n].Power);
        for(int r = 0; r < 9; r++)
          powers[r] -= fPwr[n].U.GetPowers()[r] * fPwr[n].Power;
      }
    }

    // Scaled factors of the same unit object merge by adding powers, keeping the first prefix, and
    // a merge that sums to zero is removed; indices step back after each RemoveAt so no entry is
    // skipped.
    for(int v = 0; v < scaled.Count - 1; v++) {
      UnitFactor first = (UnitFactor)scaled[v];
      for(int k = v + 1; k < scaled.Count; k++) {
        UnitFactor other = (UnitFactor)scaled[k];
        if(object.ReferenceEquals(first.U, other.U)) {
          first = new UnitFactor(first.U, first.Power + other.Power, first.Prefix);
          scaled[v] = first;
          scaled.RemoveAt(k);
          k--;
        }
      }
      if(first.Power == 0) {
        scaled.RemoveAt(v);
        v--;
      }
    }

    UnitFactor[] result = new UnitFactor[scaled.Count];
    scaled.CopyTo(result);
    return result;
  }

  internal static int CountNonZero(double[] powers) {
    int count = 0;
    for(int i = 0; i < powers.Length; i++) {
      if(powers[i] != 0)
        count++;
    }
    return count;
  }

  /// <summary>
  /// Fundamental-unit fallback: one factor per nonzero power in index order, so nonzero powers at
  /// indices 0 and 2 give two factors.
  /// </summary>
  internal static UnitFactor[] ToFactors(double[] powers) {
    int count = CountNonZero(powers);
    UnitFactor[] factors = new UnitFactor[count];
    int k = 0;
    for(int i = 0; i < powers.Length; i++) {
      if(powers[i] != 0)
        factors[k++] = new UnitFactor(UnitRegistry.Fundamentals[i], powers[i]);
    }
    return factors;
  }

  /// <summary>
  /// Writes from[i] - sub[i]*scale for each index, walking from the end, and returns how many are
  /// nonzero; from {1,1,-2}, sub {1,0,-1}, scale 1 gives {0,1,-1} and returns 2.
  /// </summary>
  internal static int SubtractScaled(double[] from, double[] sub, double[] result, double scale) {
    int nonZero = 0;
    int i = from.Length;
    while(--i >= 0) {
      double value = from[i] - sub[i] * scale;
      if(value != 0)
        nonZero++;
      result[i] = value;
    }
    return nonZero;
  }

  /// <summary>
  /// Positive powers cost 2 per unit and negative ones 1 more, so 1 costs 2, -1 costs 3, 2 costs 4
  /// and -2 costs 5; equal factor counts are thus settled toward small, positive exponents.
  /// </summary>
  private static double PowerCost(double power) {
    if(power < 0)
      return -power * 2 + 1;
    return power * 2;
  }

  private static double PowersCost(double[] powers) {
    double cost = 0;
    for(int i = 0; i < powers.Length; i++)
      cost += PowerCost(powers[i]);
    return cost;
  }

  private static double FactorsCost(UnitFactor[] factors) {
    double cost = 0;
    for(int i = 0; i < factors.Length; i++)
      cost += PowerCost(factors[i].Power);
    return cost;
  }

  /// <summary>
  /// Only named units with scale 1, a defined kind and an allowed kind may appear in a
  /// factorization.
  /// </summary>
  private static bool IsCandidate(NamedUnit unit, bool[] allowedKinds) {
    UnitKind kind = unit.GetKind();
    return unit.GetFactor() == 1 && kind != UnitKind.Undefined && allowedKinds[(int)kind];
  }

  /// <summary>Search the named units for the shortest and simplest set of factors
  /// that gives the powers.</summary>
  private static UnitFactor[] FindFactorization(int start, double[] powers, int depth,
    int maxFactors, bool[] allowedKinds) {
    // Recursive search that returns at most maxFactors factors; null means no list fits.
    if(maxFactors <= 0)
      return null;

    // The fundamental form is accepted up front when its nonzero count fits, with bestCount
    // counting factors after the first, so a named-unit answer must beat it on count or, at equal
    // count, on cost.
    int bestCount = maxFactors - 1;
    int bestUnit = -1;
    double bestPower = 0;
    bool found = false;
    double bestCost = PowersCost(powers);
    int nonZero = CountNonZero(powers);
    if(nonZero <= maxFactors) {
      found = true;
      bestCount = nonZero - 1;
    }

    UnitFactor[] bestRest = null;
    if(depth > 0) {
      double[] remainder = new double[UnitRegistry.Fundamentals.Count];
      for(int u = start; u < UnitRegistry.NamedUnits.Count; u++) {
        if(IsCandidate(UnitRegistry.NamedUnits[u], allowedKinds)) {
          // Each candidate is tried at powers 1, -1, 2, -2, 3 and -3, subtracting its power vector
          // from what is left.
          for(int mag = 1; mag <= 3; mag++) {
            for(int sign = 1; sign >= -1; sign -= 2) {
              int left = SubtractScaled(powers, UnitRegistry.NamedUnits[u].GetPowers(), remainder, mag * sign);
              // One unit covers everything: depth and maxFactors drop to 1, so later candidates
              // compete only as single exact matches, lower PowerCost winning, and this also
              // replaces any multi-factor choice found earlier.
              if(left == 0) {
                depth = 1;
                maxFactors = 1;
                double cost = PowerCost(mag * sign);
                if(!found || bestCount > 0 || bestCost > cost) {
                  found = true;
                  bestUnit = u;
                  bestPower = mag * sign;
                  bestCost = cost;
                  bestCount = 0;
                }
              }
              else {
                // Otherwise the bounds shrink to the remaining nonzero count plus one and the
                // remainder is searched among later units only (u + 1), so each combination is
                // tried in one order; the shrunk bounds also limit later siblings.
                depth = Math.Min(depth, left + 1);
                maxFactors = Math.Min(maxFactors, left + 1);
                UnitFactor[] rest = FindFactorization(u + 1, remainder, depth - 1, maxFactors - 1, allowedKinds);
                if(rest != null) {
                  // A shorter rest wins outright; an equal-length rest wins only at lower total
                  // cost. With two nonzero powers the fallback has bestCount 1, so a unit leaving
                  // a one-factor rest wins only if it costs less.
                  if(!found || rest.Length < bestCount) {
                    bestCount = rest.Length;
                    bestCost = FactorsCost(rest) + PowerCost(mag * sign);
                    bestRest = rest;
                    bestUnit = u;
                    found = true;
                    bestPower = mag * sign;
                  }
                  else if(rest.Length == bestCount) {
                    double cost = FactorsCost(rest) + PowerCost(mag * sign);
                    if(cost < bestCost) {
                      bestCount = rest.Length;
                      bestCost = cost;
                      bestRest = rest;
                      bestUnit = u;
                      found = true;
                      bestPower = mag * sign;
                    }
                  }
                }
              }
            }
          }
        }
      }
    }

    // With no named unit chosen, the fundamental form is returned if it fits, else null; otherwise
    // the chosen unit and power come first, then the rest found for its remainder.
    if(!found || bestUnit < 0) {
      if(found || CountNonZero(powers) <= maxFactors)
        return ToFactors(powers);
    }
    else {
      UnitFactor[] result = new UnitFactor[bestCount + 1];
      result[0] = new UnitFactor(UnitRegistry.NamedUnits[bestUnit], bestPower);
      for(int k = 1; k <= bestCount; k++)
        result[k] = bestRest[k - 1];
      return result;
    }
    return null;
  }

  /// <summary>Replace the factors by an equivalent, simpler set of named units.</summary>
  private void Simplify() {
    // Merging first keeps fPwr.Length an honest bound: the result may use no more factors than
    // now, minus any kept scaled factors, and depth is capped at 4.
    CombineFactors();
    UnitFactor[] kept = new UnitFactor[0];
    double factor = GetFactor();
    double[] powers = GetPowers();
    bool retry;
    bool splitDone = false;
    do {
      retry = false;
      int maxFactors = fPwr.Length - kept.Length;
      int depth = Math.Min(maxFactors, 4);
      bool[] allowedKinds = new bool[CompatibleKinds.Length];
      UnitKind[] kinds = GetKinds();
      // A purely General unit may use the kinds compatible with General; otherwise allowed kinds
      // are the union of those compatible with each non-General kind present.
      if(kinds.Length == 1 && kinds[0] == UnitKind.General) {
        for(int k = 0; k < CompatibleKinds[(int)UnitKind.General].Length; k++)
          allowedKinds[(int)CompatibleKinds[(int)UnitKind.General][k]] = true;
      }
      else {
        for(int k = 0; k < kinds.Length; k++) {
          if(kinds[k] != UnitKind.General) {
            for(int c = 0; c < CompatibleKinds[(int)kinds[k]].Length; c++) {
              UnitKind compatible = CompatibleKinds[(int)kinds[k]][c];
              allowedKinds[(int)compatible] = true;
            }
          }
        }
      }

      UnitFactor[] found = FindFactorization(0, powers, depth, maxFactors, allowedKinds);
      if(found != null) {
        // Found units are matched against current factors so existing units and prefixes are
        // reused: a factor is taken when its unit IsPowerOf the found unit at |p / power| for p of
        // 1 or 2, then written with power ±p; nulling it in the clone uses each factor at most
        // once.
        UnitFactor[] remaining = (UnitFactor[])fPwr.Clone();
        UnitFactor[] chosen = new UnitFactor[found.Length];
        double chosenFactor = 1;
        for(int i = 0; i < found.Length; i++) {
          UnitFactor candidate = found[i];
          bool matched = false;
          for(int k = 0; k < fPwr.Length && !matched; k++) {
            for(int p = 1; p < 3 && !matched; p++) {
              UnitFactor existing = remaining[k];
              if(existing != null && existing.U.IsPowerOf(candidate.U, Math.Abs(p / candidate.Power))) {
                remaining[k] = null;
                int power = candidate.Power < 0 ? -p : p;
                chosen[i] = new UnitFactor(existing.U, power, existing.Prefix);
                // chosenFactor collects the scale reused factors bring: the unit's own factor,
                // adjusted by how far its prefix sits from the unit default, raised to the written
                // power.
                double scale = existing.U.GetFactor();
                if(existing.Prefix != Prefix.Undefined) {
                  Prefix shift = existing.Prefix - existing.U.DefaultPrefix;
                  scale *= 1 / Prefix.Multiplier(shift);
                }
                if(scale != 1 && power != 1)
                  scale = Math.Pow(scale, power);
                chosenFactor *= scale;
                matched = true;
              }
            }
          }
          if(!matched)
            chosen[i] = candidate;
        }

        // ratio compares the scale this unit must keep with that of the chosen factors; within
        // 1e-15 of 1 they already match. Otherwise each factor in turn gets the prefix BestPrefix
        // picks, and the first whose inverted conversion is within 1e-10 of ratio is kept, so a
        // ratio of 1000 needs a prefix accounting for that 1000.
        double ratio = factor / chosenFactor;
        bool exact = Math.Abs(ratio - 1) < 1e-15;
        if(!exact) {
          for(int i = 0; i < chosen.Length; i++) {
            UnitFactor f_ = chosen[i];
            Prefix current = f_.Prefix != Prefix.Undefined ? f_.Prefix : f_.U.DefaultPrefix;
            Prefix best = Prefix.BestPrefix(ratio, f_.Power, current, f_.U.SupportedPrefixes());
            double conv = Prefix.GetConvPrefix(best, f_.Power, current);
            conv = 1 / conv;
            if(Math.Abs(conv - ratio) < 1e-10) {
              chosen[i] = new UnitFactor(f_.U, f_.Power, best);
              exact = true;
              break;
            }
          }
        }

        // Without an exact match the scaled factors are split off once into kept, factor and
        // powers shrink to what is left, and the loop runs again; a second failure leaves fPwr as
        // it was.
        if(!exact && !splitDone) {
          retry = true;
          splitDone = true;
          kept = SplitScaledFactors(out factor, out powers);
        }

        // The new list is the kept scaled factors followed by the chosen ones, then sorted by
        // sign.
        if(exact) {
          fPwr = new UnitFactor[kept.Length + chosen.Length];
          for(int i = 0; i < kept.Length; i++)
            fPwr[i] = kept[i];
          for(int i = 0; i < chosen.Length; i++)
            fPwr[i + kept.Length] = chosen[i];
          SortFactors();
        }
      }
    } while(retry);

    // The caches are cleared even when no factors changed.
    m_CachedSymbol = null;
    m_CachedString = null;
  }

  /// <summary>Take the factors of the given unit.</summary>
  private void CopyFrom(Unit unit) {
    // A ProductUnit source gives a new array holding its factor objects; any other unit becomes
    // one factor built from that unit.
    if(unit is ProductUnit) {
      ProductUnit product = (ProductUnit)unit;
      fPwr = new UnitFactor[product.fPwr.Length];
      for(int i = 0; i < fPwr.Length; i++)
        fPwr[i] = product.fPwr[i];
      return;
    }
    fPwr = new UnitFactor[] { new UnitFactor(unit) };
  }

  /// <summary>Put the factors with positive powers before those with negative powers.</summary>
  private void SortFactors() {
    // Stable partition: positive powers keep their order ahead of negative ones, and zero powers
    // match neither loop, so they are dropped and the array trimmed; a^-1, b, c^0, d^2 becomes b,
    // d^2, a^-1.
    UnitFactor[] sorted = new UnitFactor[fPwr.Length];
    int count = 0;
    for(int i = 0; i < fPwr.Length; i++) {
      if(fPwr[i].Power > 0)
        sorted[count++] = fPwr[i];
    }
    for(int i = 0; i < fPwr.Length; i++) {
      if(fPwr[i].Power < 0)
        sorted[count++] = fPwr[i];
    }
    if(count < sorted.Length)
      Array.Resize<UnitFactor>(ref sorted, count);
    fPwr = sorted;
    m_CachedSymbol = null;
    m_CachedString = null;
  }

  /// <summary>Merge factors of the same unit and prefix and drop those with power zero.</summary>
  private void CombineFactors() {
    // Factors merge only with the same unit object and the same prefix; powers add in the first
    // position, so a^1 and a^-1 sum to 0, and SortFactors afterwards drops any zero-power factor
    // still left.
    ArrayList list = new ArrayList();
    list.AddRange(fPwr);
    for(int i = 0; i < list.Count - 1; i++) {
      UnitFactor first = (UnitFactor)list[i];
      for(int k = i + 1; k < list.Count; k++) {
        UnitFactor other = (UnitFactor)list[k];
        if(object.ReferenceEquals(first.U, other.U) && first.Prefix == other.Prefix) {
          first = new UnitFactor(first.U, first.Power + other.Power, first.Prefix);
          list[i] = first;
          list.RemoveAt(k);
          k--;
        }
      }
      if(first.Power == 0) {
        list.RemoveAt(i);
        i--;
      }
    }
    fPwr = (UnitFactor[])list.ToArray(typeof(UnitFactor));
    SortFactors();
  }

  /// <summary>Apply the given operation to the factors of this unit.</summary>
  public override void ApplyOperation(UnitOperation operation) {
    // A fixed unit ignores every operation.
    if(IsFixed)
      return;

    switch(operation) {
    case UnitOperation.Simplify:
      Simplify();
      return;
    case UnitOperation.Substitute:
      Unit match = null;
      // Preferred units are searched before derived ones, and the first that IsSameAs this unit
      // supplies the factors; with no match the unit stays unchanged.
      for(int i = 0; match == null && i < UnitRegistry.PreferredUnits.Count; i++) {
        Unit candidate = UnitRegistry.PreferredUnits[i];
        if(candidate.IsSameAs(this))
          match = candidate;
      }
      for(int i = 0; match == null && i < UnitRegistry.DerivedUnits.Count; i++) {
        Unit candidate = UnitRegistry.DerivedUnits[i];
        if(candidate.IsSameAs(this))
          match = candidate;
      }
      if(match != null) {
        CopyFrom(match);
        m_CachedSymbol = null;
        m_CachedString = null;
        return;
      }
      break;
    case UnitOperation.Combine:
      CombineFactors();
      return;
    case UnitOperation.Sort:
      SortFactors();
      break;
    default:
      return;
    }
  }

  /// <summary>Return the factors of this unit.</summary>
  internal UnitFactor[] GetFactors() {
    // Returns the live array, not a copy, so changing its elements changes this unit.
    return fPwr;
  }
}
}
