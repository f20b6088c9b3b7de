/*
 * Stores a product of UnitTerm entries in j, writes it as plain or LaTeX text, and rewrites the
 * terms on request. ApplyOperation picks the rewrite: Simplify merges duplicate terms, SortTerms
 * puts positive-F terms before negative-F ones, and FullSimplify runs Simplify and then
 * FindReduction, which searches BaseUnits.ah for a shorter product with the same X() vector. Built
 * strings are cached in h and G, and the style used for each is kept in ao and an. Every method
 * that replaces j sets h and G to null, so the next ToLatex or ToPlainString rebuilds the text.
 */
using System;
using System.Text;
using GaltaVan.Util;

namespace Units
{
  internal sealed class CompositeUnit : Unit
  {
    #region Unit-definition-related
    /// <summary>
    /// All three constructors derive the base arguments from the terms through Unit.D and Unit.e.
    /// They store the given array in j by reference, not as a copy. The two-argument form passes
    /// true, and the one-argument form passes false with an empty name.
    /// </summary>
    internal CompositeUnit(string my, UnitTerm[] vals, bool a) : base(Unit.D(vals), Unit.e(vals), a, RequiresSpecialHandling(vals), my, BaseUnitId.N) { j = vals; }
    internal CompositeUnit(string my, UnitTerm[] vals) : base(Unit.D(vals), Unit.e(vals), true, RequiresSpecialHandling(vals), my, BaseUnitId.N) { j = vals; }
    internal CompositeUnit(UnitTerm[] vals) : base(Unit.D(vals), Unit.e(vals), false, RequiresSpecialHandling(vals), "", BaseUnitId.N) { j = vals; }

    /// <summary>
    /// Returns false for every input without looking at the terms.
    /// </summary>
    private static bool RequiresSpecialHandling(UnitTerm[] vals) {
      bool flag = false;
      return flag;
    }
    #endregion
    #region Unit properties
    internal bool IsEmpty()
    {
      return j.Length == 0;
    }
    #endregion
    #region Unit-related methods
    /// <summary>
    /// Returns this when newp already equals l. Otherwise it builds a new composite in which only
    /// the first term changes, taking newp while keeping its g and F. The other terms are shared by
    /// reference with this unit. With no terms, the result is an empty composite.
    /// </summary>
    public override Unit ApplyPrefix(Prefix newp)
    {
      if (newp == l)
        return this;

      UnitTerm[] arr = new UnitTerm[j.Length];
      for (int i = 0; i < arr.Length; i++)
      {
        UnitTerm tmp = j[i];
        // The prefix goes on the first term because UnitPrefix reads it from j[0].
        if (i == 0)
        {
          arr[0] = new UnitTerm(tmp.g, tmp.F, newp);
        }
        else
          arr[i] = tmp;
      }
      CompositeUnit tmp2 = new CompositeUnit(M, arr, false);
      return tmp2;
    }
    #endregion

    #region Private helpers
    /// <summary>
    /// Writes the terms in order, each as its prefix text, then its name, then an exponent when the
    /// exponent isn't 1. Terms are joined by '*' in plain text or '\bullet ' in LaTeX. A negative-F
    /// term may instead be written as a division with its sign flipped. needClose tracks an open
    /// '/(' group, and prevDiv and nextDiv describe the current run of negative terms.
    /// </summary>
    private string BuildString(bool latex, OutputStyle df)
    {
      Prefix lastdiv = Prefix.NONE;
      StringBuilder sb = new StringBuilder();
      bool needClose = false;
      bool prevDiv = false;
      bool nextDiv = false;

      for (int i = 0; i < j.Length; i++)
      {
        UnitTerm tmp = j[i];
        double usep;
        bool sep = false;

        // nextDiv is decided once per run of consecutive negative-F terms, at the run's first
        // term. It is true when the run has two or more terms.
        if (tmp.F < 0)
        {
          if (!prevDiv)
          {
            nextDiv = i < j.Length - 1 && j[i + 1].F < 0;
            prevDiv = true;
          }
          // fL writes every negative term as a division. L does so only for a run of one, and
          // other styles keep negative exponents in product form. Ignoring prefix text, a, b^-1,
          // c^-2 gives 'a/(b*c^2)' under fL and 'a*b^-1*c^-2' under L, while a, b^-1 gives 'a/b'
          // under both.
          if (df == OutputStyle.fL)
            sep = true;
          else if (df == OutputStyle.L && !nextDiv)
            sep = true;
        }
        else
        {
          prevDiv = false;
          nextDiv = false;
        }

        if (!sep)
        {
          // A term written as a product closes any open '/(' group first.
          if (needClose)
          {
            sb.Append(")");
            needClose = false;
          }

          if (i > 0)
          {
            if (latex)
              sb.Append("\\bullet ");
            else
              sb.Append("*");
          }
          usep = tmp.F;
        }
        else
        {
          // Inside an open '/(' group, further divided terms are joined as products.
          if (needClose)
          {
            if (latex)
              sb.Append("\\bullet ");
            else
              sb.Append("*");
          }
          else
          {
            // A division with nothing on its left gets a leading '1', so a lone b^-1 gives '1/b'.
            if (sb.Length == 0)
              sb.Append('1');
            if (nextDiv)
            {
              sb.Append("/(");
              needClose = true;
            }
            else
              sb.Append("/");
          }
          usep = -tmp.F;
        }

        // The first term's prefix text is written only when that term is divided. A positive first
        // term leaves its prefix to ToLatex and ToPlainString, which put it in front when fancy is
        // set.
        if (i > 0 || tmp.F < 0)
        {
          lastdiv = Prefix.NONE;
          if (tmp.q != Prefix.Undefined)
          {
            lastdiv = tmp.q;
          }
          else
            lastdiv = tmp.g.l;
          sb.Append(Prefix.C(lastdiv));
        }

        if (latex)
          sb.Append(tmp.g.F(false));
        else sb.Append(tmp.g.n(false));
        // An exponent of 1 is omitted. Others are printed with G3, so 2 prints as '2' and one
        // third as '0.333'.
        if (usep != 1)
        {
          if (latex)
          {
            sb.Append("{\\super ");
            sb.Append(usep.ToString("G3"));
            sb.Append('}');
          }
          else
          {
            sb.Append('^');
            sb.Append(usep.ToString("G3"));
          }
        }
      }
      if (needClose)
        sb.Append(')');

      return sb.ToString();
    }
    #endregion

    /// <summary>
    /// The text is rebuilt only when h was cleared or df differs from the cached style in ao. The
    /// first term's prefix goes in front only when fancy is set, Magnitude is positive and l isn't
    /// NONE.
    /// </summary>
    public override string ToLatex(bool fancy, OutputStyle df)
    {
      if (h == null || ao != df)
      {
        h = BuildString(true, df);
        ao = df;
      }
      if (fancy && Magnitude() > 0 && l != Prefix.NONE)
        return Prefix.C(l) + h;
      else return h;
    }

    /// <summary>
    /// Same caching as ToLatex, using G and an. The prefix test here compares l with Undefined
    /// rather than NONE.
    /// </summary>
    public override string ToPlainString(bool fancy, OutputStyle df)
    {
      if (G == null || an != df)
      {
        G = BuildString(false, df);
        an = df;
      }
      if (fancy && Magnitude() > 0 && l != Prefix.Undefined)
        return Prefix.C(l) + G;
      else return G;
    }

    #region methods - non unique ones
    /// <summary>
    /// Returns the first term's F when it is positive, and 0 when there are no terms or the first
    /// term is divided. A 0 keeps ToLatex and ToPlainString from adding the prefix.
    /// </summary>
    public override double Magnitude()
    {
      if (j.Length == 0)
        return 0;
      else if (j[0].F > 0)
        return j[0].F;
      else
        return 0;
    }

    /// <summary>
    /// Uses the same choice as BuildString: the first term's q unless it is Undefined, otherwise
    /// its g.l.
    /// </summary>
    public override Prefix UnitPrefix()
    {
      if (j.Length == 0)
        return Prefix.NONE;
      else if (j[0].q != Prefix.Undefined)
        return j[0].q;
      else
        return j[0].g.l;
    }

    /// <summary>
    /// Only a composite whose first term has positive F offers that unit's prefixes; otherwise it
    /// returns an empty array.
    /// </summary>
    public override Prefix[] SupportedPrefixes()
    {
      if (j.Length > 0 && j[0].F > 0)
        return j[0].g.SupportedPrefixes();
      else return new Prefix[0];
    }

    /// <summary>
    /// Appends to fnd, from index used onward, each distinct e() of the terms' units other than H,
    /// and returns the new count. The linear scan keeps entries unique in first-seen order. The
    /// caller sizes fnd to Unit.s.Length.
    /// </summary>
    private int CollectQuantities(BaseUnitId[] fnd, int used)
    {
      for (int i = 0; i < j.Length; i++)
      {
        BaseUnitId tmp = j[i].g.e();
        if (tmp != BaseUnitId.H)
        {
          int n;
          for (n = 0; n < used && fnd[n] != tmp; n++) ;
          if (n >= used)
            fnd[used++] = tmp;
        }
      }
      return used;
    }

    private BaseUnitId[] GetQuantities()
    {
      BaseUnitId[] fnd = new BaseUnitId[Unit.s.Length];
      int used = 0;

      // This unit's own e() goes first, then those of its terms, and the array is trimmed to the
      // count used.
      if (e() != BaseUnitId.H)
        fnd[used++] = e();
      used = CollectQuantities(fnd, used);
      BaseUnitId[] fnd2 = new BaseUnitId[used];
      for (int i = 0; i < used; i++)
        fnd2[i] = fnd[i];
      return fnd2;
    }

    /// <summary>
    /// Starts from this unit's t() and its 9-entry X() vector. For each term whose unit has t()
    /// other than 1, it divides factor by t()^F and subtracts F times that unit's X(). Factor and
    /// baseElement then describe what remains without those terms: a factor of 1000 with one such
    /// term of t() 1000 and F 1 leaves 1. The pulled terms are returned, with duplicates merged.
    /// </summary>
    private UnitTerm[] ExtractNonFundamental(out double factor, out double[] baseElement)
    {
      factor = t();
      baseElement = new double[9];
      for (int i = 0; i < 9; i++)
        baseElement[i] = X()[i];
      System.Collections.ArrayList al = new System.Collections.ArrayList();

      for (int i = 0; i < j.Length; i++)
        if (j[i].g.t() != 1)
        {
          // New UnitTerm objects are added here, so the merge below can change F in place without
          // touching the terms in j.
          al.Add(new UnitTerm(j[i].g, j[i].F, j[i].q));
          factor = factor / Math.Pow(j[i].g.t(), j[i].F);
          for (int k = 0; k < 9; k++)
            baseElement[k] = baseElement[k] - j[i].g.X()[k] * j[i].F;
        }

      for (int i = 0; i < al.Count - 1; i++)
      {
        UnitTerm ta = (UnitTerm)al[i];
        for (int n = i + 1; n < al.Count; n++)
        {
          UnitTerm tb = (UnitTerm)al[n];
          // Terms with the same unit are summed into the earlier one. A sum of 0 removes that
          // entry.
          if (ta.g == tb.g)
          {
            ta.F = ta.F + tb.F;
            al.RemoveAt(n);
            n--;
          }
        }
        if (ta.F == 0)
        {
          al.RemoveAt(i);
          i--;
        }
      }

      UnitTerm[] ret = new UnitTerm[al.Count];
      al.CopyTo(ret);
      return ret;
    }
    #endregion

    #region Helper methods
    // Convert base element array to term array.
    internal static int CountNonZero(double[] p)
    {
      int ct = 0;
      for (int i = 0; i < p.Length; i++)
        if (p[i] != 0)
          ct++;
      return ct;
    }
    /// <summary>
    /// Makes one term per non-zero entry, pairing index i with BaseUnits.L[i]. For example, {1, 0,
    /// -2} gives L[0]^1 and L[2]^-2.
    /// </summary>
    internal static UnitTerm[] ToTerms(double[] p)
    {
      int nonzeroel = CountNonZero(p);
      UnitTerm[] vals = new UnitTerm[nonzeroel];
      int n = 0;
      for (int i = 0; i < p.Length; i++)
        if (p[i] != 0)
          vals[n++] = new UnitTerm(BaseUnits.L[i], p[i]);
      return vals;
    }
    /// <summary>
    /// Writes p1 - k*p2 into outp, from the last index down, and returns how many results are
    /// non-zero. A 0 means p2 scaled by k equals p1. For example, p1 {2, -1}, p2 {1, 0} and k 2
    /// give {0, -1} and return 1.
    /// </summary>
    internal static int SubtractScaled(double[] p1, double[] p2, double[] outp, double k)
    {
      int ret = 0;
      for (int anext = p1.Length; (--anext) >= 0;)
      {
        double ebal = p1[anext] - p2[anext] * k;
        if (ebal != 0)
          ret++;
        outp[anext] = ebal;
      }
      return ret;
    }

    /// <summary>
    /// Twice the exponent's size, plus 1 when it is negative. So 2 costs 4 and -2 costs 5, and a
    /// positive exponent beats a negative one of equal size.
    /// </summary>
    private static double ExponentCost(double a)
    {
      if (a < 0)
        return -a * 2 + 1;
      else
        return a * 2;
    }
    /// <summary>
    /// GoalCost sums ExponentCost over a vector's entries, and TermsCost sums it over the terms' F
    /// values.
    /// </summary>
    private static double GoalCost(double[] things)
    {
      double total = 0;
      for (int i = 0; i < things.Length; i++)
        total = total + ExponentCost(things[i]);
      return total;
    }
    private static double TermsCost(UnitTerm[] things)
    {
      double total = 0;
      for (int i = 0; i < things.Length; i++)
        total = total + ExponentCost(things[i].F);
      return total;
    }
    private static bool IsCandidate(LiteralUnit b, bool[] allowQuantity)
    {
      BaseUnitId q = b.e();
      return b.t() == 1 && q != BaseUnitId.H && allowQuantity[(int)q];
    }

    // pos = number of units start from, required : 0 == no
    // length : number of units we have to include
    private static UnitTerm[] FindReduction(int pos, double[] goal, int required, int length, bool[] helper)
    {
      // A depth-first search. Each candidate from index pos is raised to 1, -1, 2, -2, 3 or -3 and
      // subtracted from goal. If nothing is left, that is a one-term answer; otherwise the rest
      // goes to a recursive call starting after the candidate with one term fewer allowed. The
      // fallback is goal itself as ToTerms writes it, when its non-zero count fits in length.
      // Fewer terms win, then lower cost. It returns null when length is used up or nothing fits.
      if (length <= 0)
      {
        return null;
      }
      else
      {
        int best = length - 1;
        int bestp = -1;
        double adjp = 0;
        bool foundBetter = false;

        double bestAdj = GoalCost(goal);
        int gone = CountNonZero(goal);

        // The goal written as-is already fits, so it becomes the current best with gone terms,
        // stored as gone-1.
        if (gone <= length)
        {
          foundBetter = true;
          best = gone - 1;
        }

        UnitTerm[] bestFind = null;
        if (required > 0)
        {
          double[] during = new double[BaseUnits.L.Count];

          for (int i = pos; i < BaseUnits.ah.Count; i++)
            if (IsCandidate(BaseUnits.ah[i], helper))
            {
              for (int s = 1; s <= 3; s++)
              {
                for (int sign = 1; sign >= -1; sign = sign - 2)
                {
                  int x = SubtractScaled(goal, BaseUnits.ah[i].X(), during, s * sign);
                  // The scaled candidate alone matches goal. It replaces the fallback or any
                  // longer answer, and among one-term answers the lower exponent cost wins.
                  // required and length drop to 1, so later candidates search no deeper.
                  if (x == 0)
                  {
                    required = 1;
                    length = 1;
                    double adj = ExponentCost(s * sign);
                    if (!foundBetter || (best > 0) || (bestAdj > adj))
                    {
                      foundBetter = true;
                      bestp = i;
                      adjp = s * sign;
                      bestAdj = adj;
                      best = 0;
                    }
                  }
                  else
                  {
                    // A rest with x non-zero entries is already expressible in x more terms, so
                    // later candidates and deeper calls are limited to x+1 terms.
                    required = Math.Min(required, x + 1);
                    length = Math.Min(length, x + 1);
                    UnitTerm[] futureFind = FindReduction(i + 1, during, required - 1, length - 1, helper);
                    if (futureFind != null)
                    {
                      // A shorter recursive answer wins outright. One of equal length wins only
                      // with a lower total of its terms' cost plus this exponent's cost.
                      if (!foundBetter || futureFind.Length < best)
                      {
                        best = futureFind.Length;
                        bestAdj = TermsCost(futureFind) + ExponentCost(s * sign);
                        bestFind = futureFind;
                        bestp = i;
                        foundBetter = true;
                        adjp = s * sign;
                      }
                      else if (futureFind.Length == best)
                      {
                        double adj = TermsCost(futureFind) + ExponentCost(s * sign);
                        if (adj < bestAdj)
                        {
                          best = futureFind.Length;
                          bestAdj = adj;
                          bestFind = futureFind;
                          bestp = i;
                          foundBetter = true;
                          adjp = s * sign;
                        }
                      }
                    }
                  }
                }
              }
            }
        }

        // The chosen candidate with exponent adjp comes first, followed by the best terms found
        // for the rest. For a one-term answer best is 0, so bestFind isn't read.
        if (foundBetter && bestp >= 0)
        {
          UnitTerm[] retr = new UnitTerm[best + 1];

          retr[0] = new UnitTerm(BaseUnits.ah[bestp], adjp);
          for (int i = 1; i <= best; i++)
            retr[i] = bestFind[i - 1];

          return retr;
        }
        else if (foundBetter || CountNonZero(goal) <= length)
          return ToTerms(goal);
        else
        {
          return null;
        }
      }
    }

    #region Methods - unique ones
    /// <summary>
    /// Simplifies the terms and then asks FindReduction for a product of at most the current term
    /// count matching the X() vector. The answer is accepted only if its factors reproduce t(),
    /// directly or after one term takes a new prefix. On the first failure, terms whose unit has
    /// t() other than 1 are set aside and a second pass runs on the remainder. The loop runs at
    /// most twice.
    /// </summary>
    private void FullSimplify()
    {
      // Normal simplification
      Simplify();

      // Save non-fundamental units for restore.
      UnitTerm[] al = new UnitTerm[0];
      double factor = t();
      double[] baseElement = X();


      bool runlb;
      bool reduced = false;
      do
      {
        runlb = false;

        int remaining = j.Length - al.Length;
        // remaining excludes the terms set aside. Capping required at 4 limits how deep
        // FindReduction recurses.
        int required = Math.Min(remaining, 4);
        bool[] helper = new bool[Unit.s.Length];
        BaseUnitId[] fE = GetQuantities();

        // helper marks which quantities may supply candidates. When N is the only quantity found,
        // the entries listed in Unit.s for N are used; otherwise the entries for each found
        // quantity other than N.
        if (fE.Length == 1 && fE[0] == BaseUnitId.N)
        {
          for (int i = 0; i < Unit.s[(int)BaseUnitId.N].Length; i++)
            helper[(int)Unit.s[(int)BaseUnitId.N][i]] = true;
        }
        else for (int i = 0; i < fE.Length; i++)
            if (fE[i] != BaseUnitId.N)
              for (int k = 0; k < Unit.s[(int)fE[i]].Length; k++)
              {
                BaseUnitId s = Unit.s[(int)fE[i]][k];
                helper[(int)s] = true;
              }

        // Normal simplification - verify
        UnitTerm[] reduce = FindReduction(0, baseElement, required, remaining, helper);

        if (reduce != null)
        {
          // The copy lets each original term be consumed once by nulling its slot, leaving j
          // untouched until the result is accepted.
          UnitTerm[] myNewVals = (UnitTerm[])j.Clone();
          UnitTerm[] reduced2 = new UnitTerm[reduce.Length];
          double invre = 1;

          for (int i = 0; i < reduce.Length; i++)
          {
            var tmp2 = reduce[i];
            bool matched = false;
            for (int k = 0; !matched && k < j.Length; k++)
            {
              // Each found term is matched, through Y, against an unused original at power 1 or 2.
              // A match keeps the original unit and prefix with the found sign. Its factor,
              // corrected by the prefix gap through Prefix.P and raised to that power, is
              // multiplied into invre.
              for (int n = 1; !matched && n < 3; n++)
                if (n != 0)
                {
                  var tmp = myNewVals[k];
                  if (tmp != null && tmp.g.Y(tmp2.g, Math.Abs(n / tmp2.F)))
                  {
                    myNewVals[k] = null;
                    int val = tmp2.F < 0 ? -n : n;
                    reduced2[i] = new UnitTerm(tmp.g, val, tmp.q);
                    double add = tmp.g.t();

                    if (tmp.q != Prefix.Undefined)
                    {
                      Prefix str = tmp.q - tmp.g.l;
                      add *= 1 / Prefix.P(str);
                    }

                    if (add != 1 && val != 1)
                    {
                      add = Math.Pow(add, val);
                    }
                    invre *= add;
                    matched = true;
                  }
                }
            }
            // A found term with no original match is kept as FindReduction returned it.
            if (!matched)
              reduced2[i] = tmp2;
          }

          // fac2 is the scale still missing compared with this unit's factor. A value within 1e-15
          // of 1 counts as exact; for example, a factor of 1000 with invre 1 leaves 1000.
          double fac2 = factor / invre;
          bool reordered = (Math.Abs(fac2 - 1) < 1e-15);
          // Otherwise the first term whose prefix, chosen by Prefix.x from its unit's supported
          // prefixes, accounts for fac2 within 1e-10 takes that prefix.
          if (!reordered)
          {
            for (int i = 0; i < reduced2.Length; i++)
            {
              var tmp = reduced2[i];
              Prefix tmpn = tmp.q != Prefix.Undefined ? tmp.q : tmp.g.l;
              Prefix res = Prefix.x(fac2, tmp.F, tmpn, tmp.g.SupportedPrefixes());
              double res2 = Prefix.K(res, tmp.F, tmpn);
              res2 = 1 / res2;
              if (Math.Abs(res2 - fac2) < 1e-10)
              {
                reduced2[i] = new UnitTerm(tmp.g, tmp.F, res);
                reordered = true;
                break;
              }
            }
          }
          // On the first failure only, the non-1-factor terms are set aside and factor and
          // baseElement are replaced by what remains. The loop then runs once more.
          if (!reordered && !reduced)
          {
            runlb = true;
            reduced = true;
            al = ExtractNonFundamental(out factor, out baseElement);
          }
          // Once accepted, the set-aside terms come first and the rebuilt terms follow, after
          // which SortTerms reorders them by sign.
          if (reordered)
          {
            j = new UnitTerm[al.Length + reduced2.Length];
            for (int i = 0; i < al.Length; i++)
              j[i] = al[i];
            for (int i = 0; i < reduced2.Length; i++)
              j[i + al.Length] = reduced2[i];

            SortTerms();
          }
        }

        // Restore non-fundamental
      } while (runlb);


      // Clears both text caches so the next ToLatex or ToPlainString rebuilds from the current
      // terms.
      G = null;
      h = null;
    }

    /// <summary>
    /// For a composite, it copies the array element by element, so the terms themselves are shared.
    /// Any other unit becomes a single UnitTerm.
    /// </summary>
    private void AssignFrom(Unit b)
    {
      if (b is CompositeUnit)
      {
        CompositeUnit nu = (CompositeUnit)b;
        j = new UnitTerm[nu.j.Length];
        for (int i = 0; i < j.Length; i++)
          j[i] = nu.j[i];
      }
      else
        j = new UnitTerm[] { new UnitTerm(b) };
    }

    /// <summary>
    /// Positive-F terms keep their order and come first, followed by negative-F terms. Terms with F
    /// equal to 0 are dropped by the resize, so [a^-1, b^2, c^0] becomes [b^2, a^-1].
    /// </summary>
    private void SortTerms()
    {
      UnitTerm[] vls = new UnitTerm[j.Length];

      int l = 0;
      for (int k = 0; k < j.Length; k++)
        if (j[k].F > 0)
          vls[l++] = j[k];

      for (int k = 0; k < j.Length; k++)
        if (j[k].F < 0)
          vls[l++] = j[k];
      if (l < vls.Length)
        Array.Resize<UnitTerm>(ref vls, l);

      j = vls;
      G = null;
      h = null;
    }

    /// <summary>
    /// Terms with the same unit and the same q are merged into a new UnitTerm with summed F, so the
    /// originals are not modified. For example, a^2, b, a^-1 becomes a, b. Any zero-F term left
    /// over is removed by SortTerms.
    /// </summary>
    private void Simplify()
    {
      System.Collections.ArrayList al = new System.Collections.ArrayList();
      al.AddRange(j);

      for (int i = 0; i < al.Count - 1; i++)
      {
        UnitTerm ta = (UnitTerm)al[i];
        for (int n = i + 1; n < al.Count; n++)
        {
          UnitTerm tb = (UnitTerm)al[n];
          if (ta.g == tb.g && ta.q == tb.q)
          {
            // This unit already exists
            ta = new UnitTerm(ta.g, ta.F + tb.F, ta.q);
            al[i] = ta;
            al.RemoveAt(n);
            n--;
          }
        }
        if (ta.F == 0)
        {
          al.RemoveAt(i);
          i--;
        }
      }
      j = (UnitTerm[])al.ToArray(typeof(UnitTerm));
      SortTerms();
    }
    #endregion
    #endregion

    /// <summary>
    /// Does nothing when c_ is set. t runs FullSimplify, X runs Simplify and H runs SortTerms. d
    /// takes the terms of the first unit in BaseUnits.i, then BaseUnits.ai, for which O(this)
    /// returns true; unmatched values change nothing.
    /// </summary>
    public override void ApplyOperation(UnitOperation wh)
    {
      if (c_)
        return;

      switch (wh)
      {
        default:
          break;
        case UnitOperation.t:
          // Full
          FullSimplify();
          break;
        case UnitOperation.d:
          // Preferred
          Unit boa = null;
          for (int i = 0; boa == null && i < BaseUnits.i.Count; i++)
          {
            Unit pre = BaseUnits.i[i];
            if (pre.O(this))
              boa = pre;
          }

          for (int i = 0; boa == null && i < BaseUnits.ai.Count; i++)
          {
            Unit pre = BaseUnits.ai[i];
            if (pre.O(this))
              boa = pre;
          }

          if (boa != null)
          {
            AssignFrom(boa);
            G = null;
            h = null;
          }
          break;
        case UnitOperation.X:
          // Simple
          Simplify();
          break;
        case UnitOperation.H:
          SortTerms();
          break;
      }
    }

    /// <summary>
    /// Returns the live array, not a copy. Writing into it changes this unit without clearing the
    /// cached strings.
    /// </summary>
    internal UnitTerm[] GetTerms() { return j; }
  }
}
