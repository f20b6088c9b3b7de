namespace GaltaVan.Util
{
    /// <summary>
    /// Conversion from one unit to another of the same dimensions, made by <see cref="Unit.WantUnit(Unit, bool)"/>.
    /// </summary>
    public sealed class UnitConversion
    {
        internal UnitConversion(Unit fromUnit, Unit toUnit, double multiplier)
        {
            this.fromUnit = fromUnit;
            this.toUnit = toUnit;
            this.multiplier = multiplier;
        }

        /// <summary>
        /// A value in the source unit times this gives the value in the target unit; 1000 from s to ms.
        /// </summary>
        public double Multiplier
        {
            get { return multiplier; }
        }

        readonly Unit fromUnit;
        readonly Unit toUnit;
        readonly double multiplier;
    }
}
