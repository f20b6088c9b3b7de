namespace GaltaVan.UI.Plots
{
	/// <summary>
	/// End values for an Axis
	/// </summary>
	public sealed class AxisEnd
	{
		/// <summary>
		/// Create an AxisEnd that have min and max margins and 
		/// (in logarithmic space) min and max hysteresis values.
		/// The AxisEnd may also be locked.
		/// </summary>
		/// <param name="minMargin"></param>
		/// <param name="maxMargin"></param>
		/// <param name="minHysteresis"></param>
		/// <param name="maxHysteresis"></param>
		/// <param name="locked"></param>
		public AxisEnd(double minMargin, double maxMargin, double minHysteresis, double maxHysteresis, bool locked)
		{
			// Nothing is validated, so margins and hysteresis values are stored exactly as given.
			this.minMargin = minMargin;
			this.maxMargin = maxMargin;
			this.minHysteresis = minHysteresis;
			this.maxHysteresis = maxHysteresis;
			this.locked = locked;
		}

		/// <summary>
		/// Empty constructor. The AxisEnd is unlocked.
		/// </summary>
		public AxisEnd()
		{
		}

		/// <summary>
		/// Minimum margin, between the minimum value in the Plot and the minimum
		/// visible value on the Axis.
		/// </summary>
		public double minMargin;

		/// <summary>
		/// Maximum margin, between the minimum value in the Plot and the maximum
		/// visible value on the Axis.
		/// </summary>
		public double maxMargin;

		/// <summary>
		/// Minimum hysteresis in logarithmic scale (x-axis in a logarithmic plot,
		/// y-axis in semilogarithmic plot.
		/// </summary>
		public double minHysteresis;

		/// <summary>
		/// Maximum hysteresis in the logarithmic scale.
		/// </summary>
		public double maxHysteresis;

		/// <summary>
		/// <code>true</code> if this Axis end is locked,
		/// otherwise <code>false</code>.
		/// </summary>
		public bool locked;
	}
}
