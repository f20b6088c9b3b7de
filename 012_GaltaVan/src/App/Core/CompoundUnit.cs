using GaltaVan.Diagnostics;
using GaltaVan.Util;
					   
namespace App.Core {
	/// <summary>
	/// An internal class used to construct derived units.
	/// </summary>
	internal sealed class CompoundUnit : Unit {
		/// <summary>
		/// Marks units built without a kind; -1 lies outside the kinds the other constructors
		/// receive.
		/// </summary>
		private const UnitKind NoKind = (UnitKind)(-1);
		private string m_name;
		private GaltaVan.Util.Prefix[] validPrefixes;

        /// <summary>
        /// The unit's value is the components' combined factor times conversionFactor, e.g. a
        /// component factor of 1000 and conversionFactor 0.5 give 500.
        /// </summary>
        internal CompoundUnit(string name, string pluralName, string symbolName, UnitKind id, Unit.UnitFactor[] comps, double conversionFactor, GaltaVan.Util.Prefix[] validPrefixesIfMetric) : base(Unit.km(comps) * conversionFactor, Unit.kA(comps), true, false, symbolName, id) {
			m_name = name;
            // A null list means the thousand prefixes apply, the same set base units offer.
            if (validPrefixesIfMetric == null) {
                validPrefixes = GaltaVan.Util.Prefix.THOUSAND_PREFIXES;
            } else {
                validPrefixes = validPrefixesIfMetric;
            }
		}
		
		/// <summary>
		/// Constructs a derived unit, using the thousand prefixes as valid
		/// prefixes.
		/// </summary>
		internal CompoundUnit(string name, string pluralName, string symbolName, Unit.UnitFactor[] comps, 
			double conversionFactor) : this(name, pluralName, symbolName, NoKind, comps, conversionFactor, null) {
		}
		
		/// <summary>
		/// Constructs a derived unit, using the thousand prefixes as valid
		/// prefixes and 1.0 for the conversion factor.
		/// </summary>
		internal CompoundUnit(string name, string pluralName, string symbolName, UnitKind id, Unit.UnitFactor[] comps) : 
			this(name, pluralName, symbolName, id, comps, 1.0, null) {
		}

		/// <summary>
		/// Constructs a derived unit without a unit kind.
		/// </summary>
		internal CompoundUnit(string name, string pluralName, string symbolName, Unit.UnitFactor[] comps, 
			double conversionFactor, GaltaVan.Util.Prefix[] validPrefixesIfMetric) : 
			this(name, pluralName, symbolName, NoKind, comps, conversionFactor, validPrefixesIfMetric) {
		}
		
		/// <summary>
		/// Constructs a derived unit, using 1.0 for the conversion
		/// factor.
		/// </summary>
		internal CompoundUnit(string name, string pluralName, string symbolName, 
			Unit.UnitFactor[] comps, GaltaVan.Util.Prefix[] validPrefixesIfMetric) :
			this(name, pluralName, symbolName, NoKind, comps, 1.0, validPrefixesIfMetric) {
		}

		/// <summary>
		/// Returns the name.
		/// </summary>
		public override string FormatSymbol(bool usePrefixes, UnitFormatOptions uf) {
			// Prefixes are never applied here, since Prefix always reports NONE for derived units.
			return m_name;
		}
		
		/// <summary>
        /// Returns the name.
		/// </summary>
		public override string FormatAlias(bool usePrefixes, UnitFormatOptions uf) {
            return this.m_name;
        }

		/// <summary>
		/// The multiplier is always 1.0; the conversion factor is already
		/// part of the unit's value.
		/// </summary>
        public override double Multiplier()
        {
			// The factor lives in the value passed to the base constructor, so returning it here
			// as well would count it twice.
			return 1.0;
		}
		
		/// <summary>
		/// Derived units do not have a prefix.
		/// </summary>
        public override GaltaVan.Util.Prefix Prefix()
        {
			return GaltaVan.Util.Prefix.NONE;
		}
		
		public override GaltaVan.Util.Prefix[] PrefixOptions() {
			return validPrefixes;
		}
	}
}
