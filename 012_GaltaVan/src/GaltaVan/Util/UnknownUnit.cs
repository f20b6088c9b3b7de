using System;
using GaltaVan;
using System.Collections.Immutable;

namespace GaltaVan.Util
{
    /// <summary>
    /// A unit whose symbol could not be resolved to a known unit.
    /// </summary>
    sealed class UnknownUnit : Unit
    {
        internal UnknownUnit(string symbol)
            : base(1, new double[Unit.UNITS_COUNT], false, true, "", SI_TYPE.Unknown)
        {
            this.symbol = symbol;
        }

        readonly static ImmutableArray<Prefix> emptyPrefixes = ImmutableArray<Prefix>.Empty;

        public override double PrefixPower
        {
            get
            {
                // Zero prefix power makes CalcPrefix keep the unit's current prefix.
                return 0;
            }
        }

        public override Prefix UnitPrefix
        {
            get
            {
                return Prefix.None;
            }
        }

        public override ImmutableArray<Prefix> GetAllowedPrefixes()
        {
            // One shared empty list, because this unit never takes a prefix.
            return emptyPrefixes;
        }

        /// <summary>
        /// Gets the a symbol of this unit as RTF document symbol.
        /// </summary>
        /// <param name="includePrefix">Indicates if the unit might use its prefix, if any.</param>
        /// <returns></returns>
        public override string GetRtfSymbolString(bool includePrefix, UnitFactors unitFactors)
        {
            return symbol;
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
            // Unknown units cannot take a prefix; callers must check IsUnknown first.
            throw new NotSupportedException();
        }

        readonly String symbol;
    }
}
