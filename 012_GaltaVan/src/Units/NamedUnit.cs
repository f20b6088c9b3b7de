namespace Units {
using GaltaVan.Util;

/// <summary>A unit known by a single name and defined by a list of factors.</summary>
sealed class NamedUnit : Unit {
  private string m_name;
  private Prefix[] m_AllowablePrefixes;

  /// <summary>Constructor for a "NamedUnit" that builds the unit from its factors.</summary>
  internal NamedUnit(string baseSymbol, string displayName, string catId_, UnitKind kind_,
    UnitFactor[] fromUnitPower_, double preFactor_, Prefix[] allowablePrefixes)
      : base(ComputeFactor(fromUnitPower_) * preFactor_,
      ComputePower(fromUnitPower_), true, false, catId_, kind_) {
    m_name = baseSymbol;
    // Only null falls back to thousand prefixes. An explicit empty array is kept, and then the
    // unit allows no prefixes.
    if(allowablePrefixes == null)
      m_AllowablePrefixes = Prefix.THOUSAND_PREFIXES;
    else
      m_AllowablePrefixes = allowablePrefixes;
  }

  /// <summary>Constructor for a "NamedUnit" of undefined kind with a multiplicative factor.</summary>
  internal NamedUnit(string baseSymbol, string displayName, string catId_,
    UnitFactor[] fromUnitPower_, double pFactor)
      : this(baseSymbol, displayName, catId_, UnitKind.Undefined,
      fromUnitPower_, pFactor, null) {}

  /// <summary>Constructor for a "NamedUnit" of the given kind.</summary>
  internal NamedUnit(string baseSymbol, string displayName, string catId_, UnitKind kind_,
    UnitFactor[] fromUnitPower_)
      : this(baseSymbol, displayName, catId_, kind_,
      fromUnitPower_, 1.0, null) {}

  /// <summary>Constructor for a "NamedUnit" of undefined kind with a multiplicative factor
  /// and with specified allowablePrefixes.</summary>
  internal NamedUnit(string baseSymbol, string displayName, string catId_,
    UnitFactor[] fromUnitPower_, double pFactor, Prefix[] allowablePrefixes)
      : this(baseSymbol, displayName, catId_, UnitKind.Undefined,
      fromUnitPower_, pFactor, allowablePrefixes) {}

  /// <summary>Constructor for a "NamedUnit" of undefined kind with specified allowablePrefixes.</summary>
  internal NamedUnit(string baseSymbol, string displayName, string catId_,
    UnitFactor[] fromUnitPower_, Prefix[] allowablePrefixes)
      : this(baseSymbol, displayName, catId_, UnitKind.Undefined,
      fromUnitPower_, 1.0, allowablePrefixes) {}

  /// <summary>Return the name of this unit.</summary>
  public override string GetName(bool addPrefix, UnitStyle units) {
    // Name and symbol both return the base symbol, and displayName is never stored.
    return m_name;
  }

  /// <summary>Return the symbol of this unit.</summary>
  public override string GetSymbol(bool addPrefix, UnitStyle units) {
    return m_name;
  }

  /// <summary>Return this unit if it already has the given prefix, otherwise
  /// a ProductUnit made of this unit with the given prefix.</summary>
  public override Unit WithPrefix(Prefix newPrefix_) {
    // DefaultPrefix is always NONE, so only Prefix.NONE returns this instance; any other prefix
    // builds a new product.
    if(newPrefix_ == DefaultPrefix)
      return this;

    string catId = CategoryId;
    // The one-factor product is normalized, because this constructor passes true.
    return new ProductUnit(catId,
      new UnitFactor[] { new UnitFactor(this, 1.0, newPrefix_) });
  }

  /// <summary>Return the unit coefficient</summary>
  public override double BaseValue {
    get { return 1.0; }
  }

  /// <summary>Return the unit prefix</summary>
  public override Prefix DefaultPrefix {
    get { return Prefix.NONE; }
  }

  override public Prefix[] SupportedPrefixes() {
   return m_AllowablePrefixes;
  }
}
}
