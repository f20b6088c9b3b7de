/*
 * Defines a named unit whose text is always its stored symbol P, built from Unit.D(vals) times
 * factor and Unit.e(vals). Applying a different prefix wraps the unit in a one-term CompositeUnit
 * that carries the prefix, and that composite then writes the prefixed text. Magnitude is always 1
 * and UnitPrefix is NONE.
 */
using GaltaVan.Util;
namespace Units
{
  internal sealed class LiteralUnit : Unit
  {
    internal LiteralUnit(string symbol, string desc, string name, BaseUnitId quan, UnitTerm[] vals, double factor, Prefix[] _validPrefixes) : base(Unit.D(vals) * factor, Unit.e(vals), true, false, name, quan)
    {
      P = symbol;
      // A null prefix list falls back to Prefix.THOUSAND_PREFIXES.
      if (_validPrefixes == null)
        am = Prefix.THOUSAND_PREFIXES;
      else
        am = _validPrefixes;
    }

    /// <summary>
    /// The shorter constructors fill in H for quan, 1 for factor and null for the prefix list where
    /// these are left out.
    /// </summary>
    internal LiteralUnit(string symbol, string desc, string name, UnitTerm[] vals, double factor) : this(symbol, desc, name, BaseUnitId.H, vals, factor, null) { }
    internal LiteralUnit(string symbol, string desc, string name, BaseUnitId quan, UnitTerm[] vals) : this(symbol, desc, name, quan, vals, 1, null) { }
    internal LiteralUnit(string symbol, string desc, string name, UnitTerm[] vals, double factor, Prefix[] _validPrefixes) : this(symbol, desc, name, BaseUnitId.H, vals, factor, _validPrefixes) { }
    internal LiteralUnit(string symbol, string desc, string name, UnitTerm[] vals, Prefix[] _validPrefixes) : this(symbol, desc, name, BaseUnitId.H, vals, 1, _validPrefixes) { }

    public override string ToLatex(bool fancy, OutputStyle ma)
    {
      return P;
    }
    public override string ToPlainString(bool fancy, OutputStyle ma)
    {
      return P;
    }

    /// <summary>
    /// Returns this when pre already equals l. Otherwise the prefix lives on the composite's only
    /// term, with exponent 1.
    /// </summary>
    public override Unit ApplyPrefix(Prefix pre)
    {
      if (pre == l)
        return this;

      UnitTerm term = new UnitTerm(this, 1, pre);
      CompositeUnit u = new CompositeUnit(M, new UnitTerm[] { term });
      return u;
    }

    public override double Magnitude()
    {
      return 1;
    }
    public override Prefix UnitPrefix()
    {
      return Prefix.NONE;
    }

    public override Prefix[] SupportedPrefixes()
    {
      return am;
    }
  }
}
