using System;
using System.Collections.Generic;
using GaltaVan;
using System.Collections.Immutable;
using GaltaVan.Collections;

namespace GaltaVan.Util
{
    /// <summary>
    /// A unit with its own symbol, defined by a list of unit factors.
    /// </summary>
    sealed class DerivedUnit : Unit
    {
        /// <summary>
        /// </summary>
        /// <param name="symbol">The unit symbol.</param>
        /// <param name="rtfSymbol">Symbol to be used when generating RTF output (NOT USED).</param>
        /// <param name="physicalQuantity">The phyisical quantity the unit measures.</param>
        /// <param name="type">The SI unit type.</param>
        /// <param name="factors">Unit factors specifying unit.</param>
        /// <param name="otherFactor">Additional multiplier factor.</param>
        /// <param name="allowedPrefixes">The prefixes allowed for this unit.</param>
        internal DerivedUnit(String symbol, String rtfSymbol, String physicalQuantity, SI_TYPE type,
            MultipleUnitFactor[] factors, double otherFactor, IReadOnlyList<Prefix> allowedPrefixes)
            : base(Unit.CalculateFactorMultiplier(factors) * otherFactor,
                 Unit.CalculateUnitFactorPowers(factors), 
                 true, false, physicalQuantity,
                 type)
        {
            this.symbol = symbol;
            // AsImmutableArray turns the caller's list into the immutable type the property
            // returns.
            this.allowedPrefixes = allowedPrefixes.AsImmutableArray();
        }

        internal DerivedUnit(String symbol, String rtfSymbol, String physicalQuantity, SI_TYPE type,
            MultipleUnitFactor[] factors, double otherFactor)
            : base(Unit.CalculateFactorMultiplier(factors) * otherFactor,
                 Unit.CalculateUnitFactorPowers(factors),
                 true, false, physicalQuantity,
                 type)
        {
            this.symbol = symbol;
            // With no prefix list given, this defaults to the 1000-step prefixes.
            this.allowedPrefixes = Prefix.THOUSAND_PREFIXES.AsImmutableArray();
        }

        internal DerivedUnit(String symbol, String rtfSymbol, String physicalQuantity,
            MultipleUnitFactor[] factors, double otherFactor)
            : this(symbol, rtfSymbol, physicalQuantity, SI_TYPE.Unspecified, factors, otherFactor)
        {
        }

        internal DerivedUnit(String symbol, String rtfSymbol, String physicalQuantity, SI_TYPE type,
            MultipleUnitFactor[] factors)
            : this(symbol, rtfSymbol, physicalQuantity, type, factors, 1)
        {
        }

        internal DerivedUnit(String symbol, String rtfSymbol, String physicalQuantity,
            MultipleUnitFactor[] factors, double otherFactor, ImmutableArray<Prefix> allowedPrefixes)
            : this(symbol, rtfSymbol, physicalQuantity, SI_TYPE.Unspecified, factors, otherFactor, allowedPrefixes)
        {
        }

        internal DerivedUnit(String symbol, String rtfSymbol, String physicalQuantity,
            MultipleUnitFactor[] factors, ImmutableArray<Prefix> allowedPrefixes)
            : this(symbol, rtfSymbol, physicalQuantity, SI_TYPE.Unspecified, factors, 1, allowedPrefixes)
        {
        }

        /// <summary>
        /// Gets the a symbol of this unit as RTF document symbol.
        /// </summary>
        /// <param name="includePrefix">Indicates if the unit might use its prefix, if any.</param>
        /// <returns></returns>
        public override string GetRtfSymbolString(bool includePrefix, UnitFactors unitFactors)
        {
            // Derived units always print their fixed symbol; includePrefix and unitFactors are
            // ignored.
            return this.symbol;
        }

        /// <summary>
        /// Gets a symbol of this unit as a string.
        /// </summary>
        /// <param name="includePrefix">Indicates if the unit might use its prefix, if any.</param>
        /// <returns></returns>
        public override string GetSymbolString(bool includePrefix, UnitFactors unitFactors)
        {
            return symbol;
        }

        public override Unit SetPrefix(Prefix prefix)
        {
            if(prefix == this.UnitPrefix)
            {
                return this;
            }
            
            // Prefixing is done by wrapping this unit in a single factor, because UnitPrefix is
            // always None here.
            return new MultipleUnit(this.PhysicalQuantity, new MultipleUnitFactor[] { new MultipleUnitFactor(this, 1, prefix) });
        }

        public override double PrefixPower
        {
            get {
                return 1;
            }
        }

        public override Prefix UnitPrefix
        {
            get
            {
                // The multiplier in the constructor already covers any scale, so the derived unit
                // itself carries no prefix.
                return Prefix.None;
            }
        }

        public override ImmutableArray<Prefix> GetAllowedPrefixes()
        {
            return this.allowedPrefixes;
        }

        String symbol;

        ImmutableArray<Prefix> allowedPrefixes;
    }
}
