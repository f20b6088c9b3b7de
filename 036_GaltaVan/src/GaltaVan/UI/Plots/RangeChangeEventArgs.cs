namespace GaltaVan.UI.Plots
{

    using System;
    using GaltaVan.Util;

    /// <summary>
    /// Class for holding event parameters which carry range
    /// </summary>
    public sealed class RangeChangeEventArgs : EventArgs
    {

        /// <summary>
        /// The range is stored as given and returned unchanged.
        /// </summary>
        private Range m_range;


        /// <summary>
        /// Create from range
        /// </summary>
        /// <param name="range">
        /// A <see cref="GaltaVan.Util.Range"/>
        /// </param>
        public RangeChangeEventArgs(Range range)
        {
            m_range = range;
        }

        /// <summary>
        /// Range
        /// </summary>
        /// <value>
        /// A <see cref="GaltaVan.Util.Range"/>
        /// </value>
        public Range Range
        {
            get
            {
                return m_range;
            }
        }
    }
}
