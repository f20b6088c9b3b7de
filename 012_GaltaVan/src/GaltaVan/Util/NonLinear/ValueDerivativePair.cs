namespace GaltaVan.Util.NonLinear {
	/// <summary>
	/// The value of a one-dimensional function and its derivative at a point.
	/// </summary>
	public class ValueDerivativePair {
		public double Value;
		public double Derivative;
	}
}
