using DevExpress.Utils;

namespace GaltaVan.Profiler.RealTime.ViewModels
{
    /// <summary>
    /// Class AxisOrderItem.
    /// </summary>
    public class AxisOrderItem
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AxisOrderItem"/> class.
        /// </summary>
        /// <param name="value">The value.</param>
        public AxisOrderItem(int value)
        {
            Value = value;
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <value>The value.</value>
        public int Value { get; }

        /// <summary>
        /// Returns a <see cref="string" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="string" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // Values 0 to 3 have fixed names; higher values fall back to a one-based ordinal, so 4
            // gives "5th" and 5 gives "6th".
            switch (Value)
            {
                case 0: return "Top";
                case 1: return "Below top";
                case 2: return "Above bottom";
                case 3: return "Bottom";
                default:
                    return $"{Value + 1}th";
            }
        }
    }

}
