using System;
using System.Collections.Immutable;
using GaltaVan.Collections;

namespace GaltaVan.Util {
    /// <summary>
    /// A unit that corresponds to a single basic SI unit, possibly with a prefix.
    /// </summary>
    sealed class SingleUnit : Unit {
        /// <summary>
        /// </summary>
        /// <param name="symbol">The unit symbol.</param>
        /// <param name="rtfSymbol">Symbol to be used when generating RTF output (NOT USED)</param>
        /// <param name="quantity">The phyisical quantity the unit measures.</param>
        /// <param name="type">The SI unit type</param>
        /// <param name="powerIndex">Index into allow unit powers array.</param>
        /// <param name="allowedPrefixes">The prefixes allowed for this unit.</param>
        internal SingleUnit(String symbol, String rtfSymbol, String quantity, SI_TYPE type, int powerIndex,
                    ImmutableArray<Prefix> allowedPrefixes)
            : base(1, MakePowers(powerIndex), true, false, quantity, type) {
            this.rtfSymbol = rtfSymbol;
            this.symbol = symbol;
            // Prefix.None rather than Undefined, so the symbol is shown without a prefix.
            this.prefix = Prefix.None;
            this.allowedPrefixes = allowedPrefixes;
        }

        /// <summary>
        /// Uses the 1000-step prefix list by default; the chained constructor already sets these
        /// fields, so setting them again here has no effect.
        /// </summary>
        internal SingleUnit(String symbol, String rtfSymbol, String quantity, SI_TYPE type, int powerIndex)
            : this(symbol, rtfSymbol, quantity, type, powerIndex, Prefix.THOUSAND_PREFIXES.AsImmutableArray()) {
            this.rtfSymbol = rtfSymbol;
            this.symbol = symbol;
            this.prefix = Prefix.None;
        }

        /// <summary>
        /// This overload leaves allowedPrefixes as default(ImmutableArray), not empty.
        /// </summary>
        internal SingleUnit(String symbol, String rtfSymbol, String quantity, SI_TYPE type, Prefix prefix,
                    int powerIndex)
            : base(1, MakePowers(powerIndex), true, false, quantity, type) {
            this.rtfSymbol = rtfSymbol;
            this.symbol = symbol;
            this.prefix = prefix;

            // Checked after assignment, so an invalid prefix throws before the object can be used.
            if (!prefix.Valid)
                throw new ArgumentException("Prefix must be valid");
        }

        /// <summary>
        /// One base dimension with power 1; powerIndex must be below UNITS_COUNT.
        /// </summary>
        private static double[] MakePowers(int powerIndex) {
            double[] powers = new double[Unit.UNITS_COUNT];
            powers[powerIndex] = 1;
            return powers;
        }

        /// <summary>
        /// Gets the a symbol of this unit as RTF document symbol.
        /// </summary>
        /// <param name="includePrefix">Indicates if the unit might use its prefix, if any.</param>
        /// <returns></returns>
        public override string GetRtfSymbolString(bool includePrefix, UnitFactors unitFactors) {
            if (includePrefix && prefix != Prefix.None) {
                return Prefix.GetStr(prefix) + symbol;
            }
            else {
                return symbol;
            }
        }

        /// <summary>
        /// Gets a symbol of this unit as a string.
        /// </summary>
        /// <param name="includePrefix">Indicates if the unit might use its prefix, if any.</param>
        /// <returns></returns>
        public override string GetSymbolString(bool includePrefix, UnitFactors unitFactors) {
            if (includePrefix && prefix != Prefix.None) {
                return Prefix.GetStr(prefix) + symbol;
            }
            else {
                return symbol;
            }
        }

        public override Unit SetPrefix(Prefix prefix) {
            // Returns the same instance when nothing changes, which keeps reference equality.
            if (prefix == this.UnitPrefix) {
                return this;
            }

            // we don't actually set the prefix, but return a MutipleUnit with a single unit and a prefix.

            return new MultipleUnit(this.PhysicalQuantity, new MultipleUnitFactor[] { new MultipleUnitFactor(this, 1, prefix) });
        }

        public override double PrefixPower {
            get {
                // a SingleUnit can hold a prefix, so for each step of the unit prefix, we need to change one step in the prefix power.

                return 1;
            }
        }

        public override Prefix UnitPrefix {
            get {
                return this.prefix;
            }
        }

        public override ImmutableArray<Prefix> GetAllowedPrefixes() {
            return this.allowedPrefixes;
        }

        String symbol;

        private Prefix prefix;

        readonly ImmutableArray<Prefix> allowedPrefixes;

        readonly String rtfSymbol;
    }
}
