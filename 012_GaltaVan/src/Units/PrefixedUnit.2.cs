namespace Units {
using System;

using GaltaVan.Util;

/// <summary>A Unit representing a single fundamental unit</summary>
sealed class PrefixedUnit : Unit {
  private string m_name;
  private Prefix m_Prefix;

  /// <summary>Constructor for a "PrefixedUnit" object</summary>
  /// <param name="name_">Name of the unit.</param> 
  /// <param name="symbol_">Symbol used to represent the unit.</param> 
  /// <param name="catId_">Value used to identify the measurement category (e.g.
  /// force) that the unit belongs to.</param>
  /// <param name="kind_">Kind of the unit.</param>
  /// <param name="iF">Index of the fundamental</param>
  internal PrefixedUnit(string name_, string symbol_,
    string catId_, UnitKind kind_,
    int iF) 
      : base(1.0, FundList(iF), true, false, catId_, kind_){
    m_name = name_;
    m_Prefix = Prefix.NONE;
  }

  /// <summary>Constructor for a "PrefixedUnit" object</summary>
  /// <param name="name_">Name of the unit.</param>
  /// <param name="symbol_">Symbol used to represent the unit.</param>
  /// <param name="catId_">Value used to identify the measurement category (e.g.
  /// force) that the unit belongs to.</param>
  /// <param name="kind_">Kind of the unit.</param>
  /// <param name="Prefix_">Prefix of the fundamental unit (prepended to the name)</param>
  /// <param name="iF">Index of the fundamental</param>
  internal PrefixedUnit(string name_, string symbol_,
    string catId_, UnitKind kind_,
    Prefix Prefix_, int iF) 
      : base(1.0, FundList(iF), true, false, catId_, kind_){

    m_name = name_;
    m_Prefix = Prefix_;
    // The check runs after the fields are set, but the exception still aborts construction, so no
    // instance with an invalid prefix is returned.
    if(!Prefix_.Valid) throw new System.ArgumentException("Prefix must be valid");
  }

  /// <summary>Create a new power array with this fundamental at power one.</summary>
  private static double[] FundList(int iF) {
    double[] fundList = new double[9];
    fundList[iF] = 1;
    return fundList;
  }

  /// <summary>Return name of this unit, maybe prepended with its prefix</summary>
  /// <param name="addPrefix">True, if returned string should include any unit prefix</param>
  public override string GetName(bool addPrefix, UnitStyle units) {
    if(addPrefix && m_Prefix != Prefix.NONE)
      return Prefix.UnicodeSymbol(m_Prefix) + m_name;
    else
      return m_name;
  }

  /// <summary>Return symbol of this unit, maybe prepended with its prefix</summary>
  /// <param name="addPrefix">True if returned string should include any unit prefix</param>
  public override string GetSymbol(bool addPrefix, UnitStyle units) {
    if(addPrefix && m_Prefix != Prefix.NONE)
      return Prefix.UnicodeSymbol(m_Prefix) + m_name;
    else
      return m_name;
  }

  /// <summary>Return this unit if it already has the given prefix, otherwise
  /// a NamedUnit made of this unit with the given prefix.</summary>
  /// <param name="newPrefix_">Prefix for the new unit</param>
  public override Unit WithPrefix(Prefix newPrefix_) {
    // The same prefix returns this very instance, so callers can detect "no change" by reference.
    if(newPrefix_ == m_Prefix)
      return this;

    string name = m_name;
    string displayName = "";
    string catId = CategoryId;

    // The factor's prefix already carries the prefix change into the new unit's scale, so the
    // pre-factor is 1.
    return new NamedUnit(name, displayName, catId,
      new UnitFactor[] { new UnitFactor(this, 1.0, newPrefix_) }, 
      1.0);
  }

  /// <summary>Return the fundamental unit coefficient</summary>
  public override double BaseValue { 
    // This is always 1 whatever the prefix, because the prefix is reported separately through
    // DefaultPrefix.
    get { return 1.0; } 
  }

  /// <summary>Return the fundamental unit prefix</summary>
  public override Prefix DefaultPrefix {
    get { return m_Prefix; }
  }

  /// <summary>
  /// Every instance returns the same shared array, so callers must not write into it.
  /// </summary>
  override public Prefix[] SupportedPrefixes() {
   return Prefix.THOUSAND_PREFIXES;
  }
}
}
