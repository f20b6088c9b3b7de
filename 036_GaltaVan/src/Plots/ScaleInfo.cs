namespace Plots {
    /// <summary>
    /// Class for returning AxisText elements for the axis, including both
    /// optional short text and long text scaling factors.
    /// </summary>
    public class ScaleInfo {
        #region Private Fields

        /// <summary>
        /// Multiplies the axis values before they are formatted as labels.
        /// </summary>
        private readonly double factor;
        private readonly string unitText;
        private readonly string prefix;
        #endregion

        #region Public Properties

        public double Factor {
            get { return factor; }
        }

        public string UnitText {
            get { return unitText; }
        }

        public string Prefix {
            get { return prefix; }
        }
        #endregion

        public ScaleInfo(double factor, string longText, string shortText) {
            this.factor = factor;
            unitText = shortText;
            // The long text is stored as Prefix and the short text as UnitText, and BuildLabels
            // reads them in that way.
            prefix = longText;
        }
    }
}
