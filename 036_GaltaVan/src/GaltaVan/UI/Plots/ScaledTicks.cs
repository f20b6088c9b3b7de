using System;
using GaltaVan.Util;

namespace GaltaVan.UI.Plots
{
    /// <summary>
    /// Passes back the result of a call to ITickScaler.ScaleTickValues.
    /// </summary>
    public class ScaledTicks
    {
        /// <summary>
        /// Ticks are multiplied by this value for labelling. The axis divides tick positions back
        /// by it, so it must not be zero.
        /// </summary>
        private double multiplier;
        private String newUnitString;
        private String newQuantityString;

        /// <param name="multiplier">Multiplier of the original ticks</param>
        /// <param name="newQuantityString">A new type string, or null if the original should be used.</param>
        /// <param name="newUnitString">A new unit string, or null if the original should be used.</param>
        public ScaledTicks(double multiplier, String newQuantityString, String newUnitString)
        {
            this.multiplier = multiplier;
            this.newUnitString = newUnitString;
            this.newQuantityString = newQuantityString;
        }

        /// <returns>Multiplier of the original ticks</returns>
        public double Multiplier
        {
            get { return multiplier; }
        }

        /// <returns>A new unit string, or null if the original should be used.</returns>
        public String NewUnitString
        {
            get { return newUnitString; }
        }

        /// <returns>A new type string, or null if the original should be used.</returns>
        public String NewQuantityString
        {
            get { return newQuantityString; }
        }

    }
}
