using System;
using System.Collections;
using System.ComponentModel;
using GaltaVan.Collections;
using GaltaVan;
using GaltaVan.Diagnostics;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Immutable;

namespace GaltaVan.Util {
    /// <summary>
    /// The Unit class represents a unit suitable for measurement. The Unit class is abstract.
    /// Instances are typically acccessed through the constans and singleton instances
    /// defined in the <see cref="Units"/> class. Logically, a Unit consists of a list
    /// of unit factors, with their <see cref="Prefix"/> and their associated exponents. This list is typically
    /// derived from a unit expression, such as "m.kg^2/s".
    ///
    /// Instances of this class are immutable and MT safe.
    /// </summary>
    [TypeConverter(typeof(UnitConverter))]
    public abstract class Unit
    {
        /// <summary>
        /// Used by the overloads without a unit factors argument; changing it changes ToString,
        /// Equals and GetHashCode for every unit.
        /// </summary>
        public const UnitFactors DefaultUnitFactors = UnitFactors.NegativeExponents;

        #region SI unit definitions

        /// <summary>
        /// These indices into the powers arrays must stay below UNITS_COUNT.
        /// </summary>
        internal const int Ampere = 3, Kelvin = 4;

        /// <summary>
        /// Length of every powers array; Same and DerivedFrom(Unit, double) read this many entries
        /// from both units.
        /// </summary>
        internal const int UNITS_COUNT = 9;
        // When changing this list, also update Units.allUnits

        internal static readonly SI_TYPE[][] units = new SI_TYPE[][] {
            new SI_TYPE[] {SI_TYPE.Second, SI_TYPE.Meter, SI_TYPE.Kilogram, SI_TYPE.Ampere, SI_TYPE.Kelvin},
            new SI_TYPE[] {SI_TYPE.Second, SI_TYPE.Meter},
            new SI_TYPE[] {SI_TYPE.Meter},
            new SI_TYPE[] {SI_TYPE.Second},
            new SI_TYPE[] {SI_TYPE.Meter, SI_TYPE.Ampere},
            new SI_TYPE[] {SI_TYPE.Kilogram},
            new SI_TYPE[] {},
            new SI_TYPE[] {},
            new SI_TYPE[] {},
            new SI_TYPE[] {},
            new SI_TYPE[] {}
        };

        #endregion

        #region abstract members

        /// <summary>
        /// Gets a symbol of this unit as a string.
        /// </summary>
        /// <param name="includePrefix">Indicates if the unit might use its prefix, if any.</param>
        /// <param name="unitFactors">How the unit factors should be presented.</param>
        public abstract string GetSymbolString(bool includePrefix, UnitFactors unitFactors);

        /// <summary>
        /// Gets the a symbol of this unit as RTF document symbol.
        /// </summary>
        /// <param name="includePrefix">Indicates if the unit might use its prefix, if any.</param>
        /// <param name="unitFactors">How the unit factors should be presented.</param>
        public abstract string GetRtfSymbolString(bool includePrefix, UnitFactors unitFactors);

        /// <summary>
        /// Scales prefix steps into powers of ten. 1 means one prefix step maps straight to the
        /// prefix exponent; 0 means the unit takes no prefix and CalcPrefix keeps the unit's own
        /// prefix.
        /// </summary>
        public abstract double PrefixPower {
            get;
        }

        public abstract Prefix UnitPrefix {
            get;
        }

        /// <summary>
        /// The prefixes CalcPrefix may return when no list is passed in.
        /// </summary>
        public abstract ImmutableArray<Prefix> GetAllowedPrefixes();

        /// <summary>
        /// May return a new instance instead of this one, because units are immutable.
        /// </summary>
        public abstract Unit SetPrefix(Prefix prefix);

        #endregion

        #region factories to create instances

        /// <summary>
        /// Function to return an unit from a string. The unit string should consists of
        /// indiciduel unit identifiers and operators (* /). For instance "m.kg^2/s"
        /// And apptional parenthesis may be used to override default ordering.
        ///
        /// </summary>
        /// <remarks>
        /// Registered units and prefixes are not check for consistency.
        /// </remarks>
        /// <param name="unitStr">Description of what unit should be created.</param>
        /// <param name="allowUnknownFactors"></param>
        /// <param name="transform"> </param>
        /// <returns>A new unit, that may used for conversions and more.</returns>
        public static Unit Create(string unitStr, bool allowUnknownFactors, UnitTransform transform) {
            // A null or empty string gives null, not an exception.
            if (unitStr == null || unitStr.Length == 0) return null;

            ArrayList unitList = new ArrayList();
            // Fills unitList with MultipleUnitFactor entries; throws ArgumentException on a syntax
            // error, or on an unknown factor when allowUnknownFactors is false.
            ParseUnitList(unitStr, 0, false, false, allowUnknownFactors, unitList);

            // A string of only "1" factors parses to no entries and gives null.
            if (unitList.Count == 0) {
                return null;
            }
            MultipleUnit.MultipleUnitFactor[] factors
             = new MultipleUnit.MultipleUnitFactor[unitList.Count];

            unitList.CopyTo(factors);

            MultipleUnit u = new MultipleUnit(factors);
            // The transform runs before the empty check, so a transform that cancels all factors
            // (e.g. "m/m") can also lead to null.
            u.Transform(transform);

            if (u.IsEmpty) return null;

            return u;
        }

        /// <summary>
        /// Same as calling
        /// <code>
        /// Create(unitString, false, transform)
        /// </code>
        /// </summary>
        public static Unit Create(string unitString, UnitTransform transform) {
            return Unit.Create(unitString, false, transform);
        }

        /// <summary>
        /// Same as calling
        /// <code>
        /// Create(unitString, false, UnitTransform.Reorder)
        /// </code>
        /// </summary>
        public static Unit Create(string unitString) {
            return Unit.Create(unitString, false, UnitTransform.Reorder);
        }

        /// <summary>
        /// Gets if the unit is one of the predefined units in the <see cref="Units"/> class.
        /// Otherwise the unit has been derived from a unit string.
        /// </summary>
        public bool IsPredefined {
            get { return isBasicUnit; }
        }

        /// <summary>
        /// Returns if the unit is an unknown unit.
        /// </summary>
        public bool IsUnknown {
            get {
                return isUnknown;
            }
        }

        /// <summary>
        /// Gets a string with the unit's physical quantity.
        /// </summary>
        public string PhysicalQuantity {
            get {
                return physicalQuantity;
            }
        }

        #endregion

        #region Prefixes

        /// <summary>
        /// Picks the exponent from the value's magnitude. Zero has no logarithm, so it falls back
        /// to the preferred prefix or to none.
        /// </summary>
        public Prefix CalcPrefix(double value, Prefix preferredPrefix, ImmutableArray<Prefix> allowedPrefixes) {
            int exponent;

            if (value == 0) {
                if (preferredPrefix.Valid)
                    exponent = preferredPrefix.Exponent;
                else
                    exponent = 0;
            }
            else {
                // Floor of the base-LogExponentBase logarithm of |value|. Negative values get the
                // same prefix as their magnitude.
                exponent = (int)Math.Floor(Math.Log(Math.Abs(value)) / Prefix.LogExponentBase);

                if (PrefixPower > 0) {
                    // Dividing by the prefix power keeps squared units consistent: with
                    // PrefixPower 2, a raw exponent of 6 becomes 3. Integer division truncates
                    // toward zero.
                    exponent /= (int)PrefixPower;
                    // The value is in this unit's prefix, so the result is offset from that
                    // prefix's exponent.
                    exponent += this.UnitPrefix.Exponent;

                    // A valid preferred prefix wins if it lies within 4 exponent steps of the
                    // computed one, so prefixes do not jump between close values.
                    if (preferredPrefix.Valid && Math.Abs(preferredPrefix.Exponent - exponent) <= 4) {
                        exponent = preferredPrefix.Exponent;
                    }
                }
                else {
                    // PrefixPower 0 or below means the unit takes no prefix changes, so the
                    // current prefix is kept whatever the value.
                    exponent = this.UnitPrefix.Exponent;
                }
            }

            // FromExponent maps the exponent onto allowedPrefixes.
            return Prefix.FromExponent(exponent, allowedPrefixes);
        }

        /// <summary>
        /// The unit's prefix is preferred only when it is valid; otherwise no preference is passed.
        /// </summary>
        public Prefix CalcPrefix(double value, bool preferUnitPrefix, ImmutableArray<Prefix> allowedPrefixes) {
            if (preferUnitPrefix) {
                if (this.UnitPrefix.Valid) {
                    return this.CalcPrefix(value, this.UnitPrefix, allowedPrefixes);
                }
            }

            return this.CalcPrefix(value, Prefix.Undefined, allowedPrefixes);
        }

        public Prefix CalcPrefix(double value, bool preferUnitPrefix) {
            // This overload always uses THOUSAND_PREFIXES, not the unit's GetAllowedPrefixes.
            return this.CalcPrefix(value, preferUnitPrefix, Prefix.THOUSAND_PREFIXES.AsImmutableArray());
        }

        public Prefix CalcPrefix(double value, ImmutableArray<Prefix> allowedPrefixes) {
            return this.CalcPrefix(value, Prefix.Undefined, allowedPrefixes);
        }

        public Prefix CalcPrefix(double value, Prefix preferredPrefix) {
            return this.CalcPrefix(value, preferredPrefix, this.GetAllowedPrefixes());
        }

        public Prefix CalcPrefix(double value) {
            return this.CalcPrefix(value, this.GetAllowedPrefixes());
        }

        /// <summary>
        /// A null unit falls back to the plain prefix calculation with no unit offset.
        /// </summary>
        public static Prefix CalcPrefix(double value, Unit unit) {
            if (unit == null)
                return Prefix.CalcPrefix(value);

            return unit.CalcPrefix(value);
        }

        public static Prefix CalcPrefix(double value, Unit unit, ImmutableArray<Prefix> allowedPrefixes) {
            if (unit == null)
                return Prefix.CalcPrefix(value, allowedPrefixes);

            return unit.CalcPrefix(value, allowedPrefixes);
        }

        public static double GetMultiplier(Prefix prefix, Unit unit) {
            if (unit == null)
                return Prefix.GetMultiplier(prefix);

            return unit.GetMultiplier(prefix);
        }

        public double GetMultiplier(Prefix prefix) {
            // An unprefixed unit with prefix power 1 needs no offset, so the plain prefix
            // multiplier applies.
            if (this.UnitPrefix == Prefix.None && this.PrefixPower == 1) {
                return Prefix.GetMultiplier(prefix);
            }

            if (!prefix.Valid) {
                throw new ArgumentException("Illegal prefix: " + prefix.ToString());
            }

            if (!this.UnitPrefix.Valid) {
                throw new ArgumentException("Illegal unit prefix: " + this.UnitPrefix.ToString());
            }

            // The exponent difference is scaled by PrefixPower; e.g. unit prefix 3, prefix 0,
            // power 2 gives 10^6.
            double exponent = (this.UnitPrefix.Exponent - prefix.Exponent) * this.PrefixPower;
            return Math.Pow(10, exponent);
        }

        #endregion

        /// <summary>
        /// Constructor for the class. This constructor is used to create the
        /// basic units in this class and should not be used elsewhere.
        /// </summary>
        /// <param name="factor">Multiplier factor used for SI unit equivalent</param>
        /// <param name="powers">The powers.</param>
        internal Unit(double factor,
                    double[] powers, bool isBasicUnit, bool isUnknown, string quantity, SI_TYPE type) {
            this.factorToSI = factor;
            this.powers = powers;
            this.isBasicUnit = isBasicUnit;
            this.isUnknown = isUnknown;
            this.physicalQuantity = quantity;
            this.siType = type;
        }

        /// <summary>
        /// Get the unit identified by the given unit string. The unit string should identical
        /// to one of the symbols in the symbol table; the get method does not support the advanced
        /// parsing of unit strings that is supported by create.
        /// </summary>
        /// <param name="unitStr">Unit string, identical to one of the symbols in the symbol table.</param>
        /// <param name="prefixWanted">If should search for prefixed unit symbol.</param>
        /// <returns>The unit if found, otherwise null</returns>
        private static Unit GetUnit(string unitStr, bool prefixWanted) {
            // Linear search; the first unit in Units.allUnits whose symbol matches wins, so order
            // there settles duplicate symbols.
            int searchIndex = 0;
            while (searchIndex < Units.allUnits.Count &&
                   !unitStr.Equals(Units.allUnits[searchIndex].GetSymbolString(prefixWanted))) {
                searchIndex++;
            }
            if (searchIndex < Units.allUnits.Count) {
                return Units.allUnits[searchIndex];
            }
            else {
                return null;
            }
        }

        /// <summary>
        /// Returns true if this is the same as another unit.
        /// </summary>
        /// <param name="unit">The other unit.</param>
        /// <returns></returns>
        internal bool Same(Unit unit) {
            // Unknown units never compare as the same, even to themselves.
            if (this.isUnknown || unit.isUnknown) {
                return false;
            }

            if (this.factorToSI != unit.factorToSI || this.UnitPrefix != unit.UnitPrefix) {
                return false;
            }

            // Assumes both powers arrays have at least UNITS_COUNT entries.
            for (int i = 0; i < Unit.UNITS_COUNT; i++) {
                if (this.powers[i] != unit.powers[i]) {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// True when this unit's powers times powerFactor equal the other's. The tolerance is
        /// double.Epsilon, so in practice this needs an exact match.
        /// </summary>
        internal bool DerivedFrom(Unit unit, double powerFactor) {
            for (int i = 0; i < Unit.UNITS_COUNT; i++) {
                if (Math.Abs(this.powers[i] * powerFactor - unit.powers[i]) > double.Epsilon) {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// This method parses a list of units (used for the Create method)
        /// </summary>
        /// <param name="unitStr">The string that needs to be parsed</param>
        /// <param name="startIndex">Starting point for search in string</param>
        /// <param name="useNegativePowers">Indicates that all powers after "/" is to be negative</param>
        /// <param name="hasParenthesis">Indicates that we are parsing a unit list inside a parenthesis.</param>
        /// <param name="unitList">List to be filled in</param>
        /// <param name="allowUnknownFactors">Allow unknown factors or throw an exception for unknow factors.</param>
        /// <returns>The index of the first character not parsed</returns>
        private static int ParseUnitList(string unitStr, int startIndex, bool useNegativePowers,
                    bool hasParenthesis, bool allowUnknownFactors, ArrayList unitList) {

            // Recursive descent: '(' starts a nested call, and that call returns the index just
            // past its ')'.
            int startPos = startIndex;
            int unitStart = startIndex;
            Prefix prefix = Prefix.None;
            // Inside a parenthesis after '/', the outer negation is carried in through
            // useNegativePowers.
            bool negativePower = useNegativePowers;
            // Set by '/' or '*' and cleared by the next factor, so two operators in a row are
            // rejected.
            bool divisorFound = false;

            while (startPos < unitStr.Length) {
                while (startPos < unitStr.Length && unitStr[startPos] != '^' && unitStr[startPos] != '*'
                       && unitStr[startPos] != '/' && unitStr[startPos] != '(' && unitStr[startPos] != ')') {
                    startPos++;
                }
                if (startPos > unitStart) {
                    //This is the factor found

                    divisorFound = false;
                    double power = 1.0;

                    // A lone "1" is a placeholder factor, as in "1/s", and adds no entry.
                    if (startPos - unitStart == 1 && unitStr[unitStart] == '1') {
                        // One means no factor, so we do
                        // no processing
                    }
                    else {
                        string u = unitStr.Substring(unitStart,
                                                    startPos - unitStart);
                        // The whole token is tried first as a prefixed symbol, so a known prefixed
                        // unit beats splitting off a prefix.
                        Unit unit = Unit.GetUnit(u, true);

                        // Undefined marks "no prefix parsed", which CalculateFactorMultiplier
                        // skips.
                        prefix = Prefix.Undefined;

                        // A token of two or more characters whose first character is a prefix
                        // character is retried as prefix plus unit, e.g. "km" as k and m.
                        if (unit == null && startPos > unitStart + 1 &&
                            Prefix.IsPrefixChar(unitStr[unitStart])) {
                            // There was no unit found, but we might have a
                            // prefix
                            String subU = unitStr.Substring(unitStart + 1,
                                                           startPos - unitStart - 1);
                            unit = Unit.GetUnit(subU, false);

                            if (unit != null) {
                                prefix = Prefix.FromChar(unitStr[unitStart]);
                                // An unknown unit then gets the full token as its symbol, not the
                                // token minus its first character.
                                u = subU; // Use subU instead when creating unknown units
                            }
                        }

                        // The exponent comes right after '^'; FastStringToDouble moves startPos
                        // past the digits.
                        if (startPos < unitStr.Length
                            && unitStr[startPos] == '^') {
                            startPos++;
                            power = NumberConvert.FastStringToDouble(unitStr, ref startPos);
                        }

                        // Note the non-short-circuit '&'; both sides are plain bools, so the
                        // result equals '&&'.
                        if (unit == null & allowUnknownFactors) {
                            // create an unknown unit or quantity
                            unit = new UnknownUnit(u);
                        }

                        if (unit != null) {
                            // Negation applies after the exponent, so "/s^2" gives power -2.
                            if (negativePower) {
                                power = -power;
                            }
                            unitList.Add(new MultipleUnit.MultipleUnitFactor(unit, power, prefix));
                        }
                        else {
                            throw new ArgumentException("An unknown factor of a unit was discovered: " +
                              unitStr.Substring(unitStart, startPos - unitStart));
                        }
                    }
                }
                if (startPos < unitStr.Length) {
                    //Advance to next unit
                    char chr = unitStr[startPos];
                    if (chr == '/' && !divisorFound) {
                        divisorFound = true;
                        // '/' flips the sign relative to the enclosing context, so inside a
                        // divided parenthesis it becomes positive again.
                        negativePower = !useNegativePowers;
                        startPos++;
                    }
                    else if (chr == '*' && !divisorFound) {
                        divisorFound = true;
                        negativePower = useNegativePowers;
                        startPos++;
                    }
                    else if (chr == '(') {
                        startPos++;
                        // The nested list inherits the current sign, so "/(m*s)" negates both
                        // factors.
                        startPos = ParseUnitList(unitStr, startPos, negativePower, true,
                                                allowUnknownFactors, unitList);
                        // After ')' another factor or operator may follow.
                        divisorFound = false;
                    }
                    else if (chr == ')' && hasParenthesis) {
                        // Returns past ')' to the caller. A ')' at top level falls through to the
                        // exception.
                        return startPos + 1;
                    }
                    else {
                        throw new ArgumentException(
                                String.Format("Unexpected character ('{0}') at index {1} in unit string: ", chr, startPos));
                    }
                }
                unitStart = startPos;
            }

            // Reaching the end of the string inside a parenthesis means ')' is missing.
            if (hasParenthesis) {
                // We have not found a ")" when expected. This is an error.
                throw new ArgumentException("Missing end parenthesis");
            }

            return startPos;
        }

        /// <summary>
        /// Gets a string representation of this unit.
        /// </summary>
        /// <returns></returns>
        public override String ToString() {
            String str = GetSymbolString(true);

            return str;
        }

        /// <summary>
        /// Gets a symbol of this unit as a string, using the default unit factors.
        /// </summary>
        /// <param name="includePrefix">Indicates if the unit might use its prefix, if any.</param>
        public string GetSymbolString(bool includePrefix) {
            return GetSymbolString(includePrefix, DefaultUnitFactors);
        }

        /// <summary>
        /// Gets the a symbol of this unit as RTF document symbol, using the default unit factors.
        /// </summary>
        /// <param name="includePrefix">Indicates if the unit might use its prefix, if any.</param>
        public string GetRtfSymbolString(bool includePrefix) {
            return this.GetRtfSymbolString(includePrefix, DefaultUnitFactors);
        }


        #region Conversion

        /// <summary>        
        /// Convenience method for getting the RTF symbol string of a unit string without
        /// creating the unit first.
        /// </summary>
        /// <param name="unitStr">A unit string.</param>
        /// <returns>The RTF symbol string, or <paramref name="unitStr"/> if no unit could be created.</returns>
        public static string GetRtfSymbolString(string unitStr) {
            Unit unit = Unit.Create(unitStr);
            if (unit != null)
                return unit.GetRtfSymbolString(true);
            else
                return unitStr;
        }

        #endregion

        /// <summary>
        /// Transforms this unit in some manner, e.g. reordering or shortening its factors.
        /// The base implementation does nothing.
        /// </summary>
        /// <param name="transform">The type of transformation</param>
        public virtual void Transform(UnitTransform transform) {
        }

        /// <summary>
        /// Multipies two units and returns a new unit desciption.
        /// </summary>
        /// <param name="unit1">First unit</param>
        /// <param name="unit2">Second unit</param>
        /// <param name="divideSecond">Indicates if the second unit should divide the first one.</param>
        /// <param name="transform"></param>
        /// <returns>A new unit instance</returns>
        static private Unit MultiplyUnitsInternal(Unit unit1, Unit unit2, bool divideSecond,
                    UnitTransform transform) {
            // A null operand returns the other unit as is, with no transform applied.
            if (unit1 == null)
                return unit2;
            else if (unit2 == null)
                return unit1;


            MultipleUnit.MultipleUnitFactor[] factors1;
            if (unit1 is MultipleUnit)
                factors1 = ((MultipleUnit)unit1).GetFactors();
            else
                factors1 = new MultipleUnit.MultipleUnitFactor[] { new MultipleUnit.MultipleUnitFactor(unit1) };

            MultipleUnit.MultipleUnitFactor[] factors2;
            if (unit2 is MultipleUnit)
                factors2 = ((MultipleUnit)unit2).GetFactors();
            else
                factors2 = new MultipleUnit.MultipleUnitFactor[] { new MultipleUnit.MultipleUnitFactor(unit2) };

            int factors1Count = factors1.Length;
            int factors2Count = factors2.Length;

            MultipleUnit.MultipleUnitFactor[] factors
                = new MultipleUnit.MultipleUnitFactor[factors1Count + factors2Count];

            for (int i = 0; i < factors1Count; i++) {
                factors[i] = factors1[i];
            }

            for (int i = 0; i < factors2Count; i++) {
                // Division negates only the second unit's powers and keeps its prefixes.
                if (divideSecond)
                    factors[i + factors1Count] = new MultipleUnit.MultipleUnitFactor(factors2[i].unit,
                        -factors2[i].power, factors2[i].prefix);
                else
                    factors[i + factors1Count] = factors2[i];
            }

            Unit unit = new MultipleUnit(factors);

            // Combining is plain concatenation; any merging of like factors is left to the
            // transform.
            unit.Transform(transform);

            return unit;
        }

        /// <summary>
        /// Multiplies two units and returns a new unit instance. The instances
        /// are not modified. Using this method is prefered to create units explicitely
        /// from units strings as the arithmetrics immediately can be checked for errors in the
        /// unit calculations.
        /// </summary>
        /// <param name="unit1">First unit</param>
        /// <param name="unit2">Second unit</param>
        /// <param name="transform">What transformation should be done</param>
        /// <returns>New unit</returns>
        static public Unit MultiplyUnits(Unit unit1, Unit unit2, UnitTransform transform) {
            return MultiplyUnitsInternal(unit1, unit2, false, transform);
        }

        /// <summary>
        /// Convenience method for multiplying two given units.
        /// </summary>
        public static Unit MultiplyUnits(string unit1, string unit2, UnitTransform transform) {
            return Unit.MultiplyUnitsInternal(Unit.Create(unit1, false, UnitTransform.None),
                Unit.Create(unit2, false, UnitTransform.None), false, transform);
        }

        /// <summary>
        /// Divide two unit instances and returns a new unit instance. The instances
        /// are not modified. Using this method is prefered to create units explicitely
        /// from units strings as the arithmetrics immediately can be checked for errors in the
        /// unit calculations.
        /// </summary>
        /// <param name="unit1">First unit</param>
        /// <param name="unit2">Second unit</param>        
        /// <param name="transform">What transformation should be done</param>
        /// <returns>New unit</returns>
        static public Unit DivideUnits(Unit unit1, Unit unit2, UnitTransform transform) {
            return MultiplyUnitsInternal(unit1, unit2, true, transform);
        }

        /// <summary>
        /// Convenience method for dividing two unit given as strings.
        /// </summary>
        public static Unit DivideUnits(string unit1, string unit2, UnitTransform transform) {
            return Unit.MultiplyUnitsInternal(Unit.Create(unit1, false, UnitTransform.None),
                Unit.Create(unit2, false, UnitTransform.None), true, transform);
        }

        /// <summary>
        /// Gets a conversion obect for converting from this unit to the specified unit.
        /// It's required that all non-zero powers of the unit factors (including
        /// prefixed are also non-zero in current (this) unit, unless the allowUnmatched
        /// parameter is true, which is the default.
        /// </summary>
        /// <param name="unit">The wanted unit</param>
        /// <param name="allowUnmatched">Specifies if unmatched exponents, that have non-zero in <paramref name="unit"/>
        /// but zero in this unit are allowed. In which case the prefixes of the unmatched powers will be the current prefixes in this unit.
        /// this is most often usefull in cases where some units don't have prefix support.
        /// </param>
        /// <returns>A new unit to unit conversion instance.</returns>
        public UnitConversion WantUnit(Unit unit, bool allowUnmatched = true) {
            // One slot per entry in Units.AllUnits, not per SI base unit.
            double[] factorPowers = new double[Units.AllUnits.Count];

            // This will install the difference in unit factors
            // in the unitFactorPowers array
            MultipleUnit.CalcUnitFactorPowerUsingDifference(this.GetUnitFactors(), unit.GetUnitFactors(),
                                factorPowers, 1.0);

            // With allowUnmatched false, any leftover factor power means the units do not match,
            // and the result is null.
            if (!allowUnmatched) {
                for (int i = 0; i < factorPowers.Length; i++) {
                    if (factorPowers[i] != 0) {
                        return null;  // Match not found!
                    }
                }
            }

            MultipleUnit factorUnit
                = new MultipleUnit(MultipleUnit.CalcMultipleFactors(factorPowers));
            // The leftover factors are folded into the target so that the conversion's target
            // keeps the same dimensions as this unit.
            factorUnit.Transform(UnitTransform.Shortest);

            // Ratio of SI multipliers; e.g. from km (1000) to m (1) gives 1000.
            double factor = this.factorToSI / unit.factorToSI;

            return new UnitConversion(this, MultiplyUnits(unit, factorUnit, UnitTransform.None), factor);
        }

        public UnitConversion WantUnit(string unit, bool allowUnmatched = true) {
            return this.WantUnit(Unit.Create(unit), allowUnmatched);
        }

        /// <summary>
        /// Checks if two unit has same factors (powers) of the basic units.
        /// </summary>
        public bool DerivedFrom(Unit unit) {
            if (unit == null)
                return false;

            // Assumes both arrays have the same length; a shorter other array would throw.
            double[] powers = this.GetUnitFactors();
            double[] otherPowers = unit.GetUnitFactors();
            int len = powers.Length;

            for (int i = 0; i < len; i++) {
                if (powers[i] != otherPowers[i]) {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Checks if this unit is derived from another unite specified in string.
        /// </summary>
        public bool DerivedFrom(string unitStr) {
            return this.DerivedFrom(Unit.Create(unitStr));
        }

        /// <summary>
        /// Gets the powers of the basic SI units in this Unit.
        /// </summary>
        /// <returns>The factor powers.</returns>

        internal double[] GetUnitFactors() {
            return powers;
        }

        /// <summary>
        /// Gets multiplier of this unit in relationship to the equvalent SI base unit.
        /// </summary>
        public double GetSiMultiplier() {
            return this.factorToSI;
        }

        internal SI_TYPE SiType {
            get { return this.siType; }
        }

        /// <summary>
        /// Sums base powers times factor power; e.g. m·s^-2 gives 1 for meter and -2 for second.
        /// </summary>
        internal static double[] CalculateUnitFactorPowers(MultipleUnit.MultipleUnitFactor[] factors) {
            double[] unitFactorPowers = new double[Unit.UNITS_COUNT];

            for (int i = 0; i < factors.Length; i++) {
                MultipleUnit.MultipleUnitFactor multipleUnitFactor = factors[i];
                Unit unit = multipleUnitFactor.unit;
                double power = multipleUnitFactor.power;

                double[] unitFactors = unit.GetUnitFactors();

                for (int j = 0; j < unitFactorPowers.Length; j++) {
                    unitFactorPowers[j] += unitFactors[j] * power;
                }
            }

            return unitFactorPowers;
        }

        /// <summary>
        /// Calculates the unit multiplier
        /// </summary>
        /// <param name="factors"></param>
        /// <returns></returns>
        internal static double CalculateFactorMultiplier(MultipleUnit.MultipleUnitFactor[] factors) {
            double factor = 1;

            for (int i = 0; i < factors.Length; i++) {
                MultipleUnit.MultipleUnitFactor multipleUnitFactor = factors[i];
                Unit unit = multipleUnitFactor.unit;

                double power = multipleUnitFactor.power;

                // The unit's SI multiplier is raised to the factor's power, so km^2 gives 1000^2.
                factor *= Math.Pow(unit.GetSiMultiplier(), power);

                if (multipleUnitFactor.prefix != Prefix.Undefined) {
                    // Applies the difference between the parsed prefix and the unit's own prefix,
                    // raised to the factor's power. Factors with Undefined prefix are skipped.
                    factor *= Math.Pow(1 / Prefix.GetMultiplier(multipleUnitFactor.prefix - unit.UnitPrefix), power);
                }
            }

            return factor;
        }

        public override bool Equals(object obj) {
            // Equality and hash both use the prefixed symbol string, so units with the same symbol
            // are equal whatever their factors.
            return obj is Unit && ((Unit)obj).GetSymbolString(true) == this.GetSymbolString(true);
        }

        public override int GetHashCode() {
            return this.GetSymbolString(true).GetHashCode();
        }

        /// <summary>
        /// A unit raised to a power, with an optional prefix.
        /// </summary>
        internal class MultipleUnitFactor {
            internal Unit unit;
            internal double power;
            internal Prefix prefix;

            internal MultipleUnitFactor(Unit unit) {
                this.unit = unit;
                this.power = 1;
                // Undefined, not None, so CalculateFactorMultiplier skips the prefix step.
                this.prefix = Prefix.Undefined;
            }

            internal MultipleUnitFactor(Unit unit, double power) {
                this.unit = unit;
                this.prefix = Prefix.Undefined;
                this.power = power;
            }

            internal MultipleUnitFactor(Unit unit, double power, Prefix prefix) {
                this.unit = unit;
                this.prefix = prefix;
                this.power = power;
            }
        }

        #region private fields

        /// <summary>
        /// The powers is the powers of the basic SI units. The array should have UNITS_COUNT
        /// members.
        /// </summary>
        private double[] powers;

        /// <summary>
        /// Multiplier factor to convert between this unit and the unit
        /// of the same physical quantity.
        /// </summary>
        private readonly double factorToSI;

        private bool isBasicUnit;
        private bool isUnknown;

        private string physicalQuantity;

        private SI_TYPE siType;
        #endregion
    }
}
