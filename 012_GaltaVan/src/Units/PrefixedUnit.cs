using GaltaVan.Util;
namespace Units
{
  /// <summary>
  /// A unit equal to one base unit: magnitude 1 and a vector with a single 1 at the index passed to
  /// the constructor.
  /// </summary>
  internal sealed class PrefixedUnit : Unit
  {
    internal PrefixedUnit(string symbol, string desc, string name, BaseUnitId quan, int num) : base(1, UnitVector(num), true, false, name, quan)
    {
      e = symbol;
      L = Prefix.NONE;
    }

    /// <summary>
    /// The vector has nine slots, one per base dimension; num must be 0 to 8 or the assignment
    /// throws.
    /// </summary>
    private static double[] UnitVector(int num)
    {
      double[] arr = new double[9];
      arr[num] = 1;
      return arr;
    }

    public override string ToLatex(bool fancy, OutputStyle style)
    {
      if (fancy && L != Prefix.NONE)
        return Prefix.C(L) + e;

      return e;
    }

    public override string ToPlainString(bool fancy, OutputStyle style)
    {
      if (fancy && L != Prefix.NONE)
        return Prefix.C(L) + e;

      return e;
    }

    /// <summary>
    /// Returns this when the prefix already matches; otherwise wraps this unit in a literal unit
    /// whose one term carries the new prefix, so its factor is 1.
    /// </summary>
    public override Unit ApplyPrefix(Prefix A)
    {
      if (A == l)
        return this;

      LiteralUnit jlV = new LiteralUnit(e, "", this.M, new UnitTerm[]{new UnitTerm(this, 1, A)}, 1);
      return jlV;
    }

    public override double Magnitude()
    {
      return 1;
    }

    public override Prefix UnitPrefix()
    {
      return L;
    }

    public override Prefix[] SupportedPrefixes()
    {
      return Prefix.THOUSAND_PREFIXES;
    }
  }
}
