namespace GaltaVan.Util.NonLinear {
	/// <summary>
	/// A criterion holding a single tolerance value.
	/// </summary>
	public class ToleranceCriterion : StopCriterion {
		protected double tolerance;

		public ToleranceCriterion(double tolerance) {
			this.tolerance = tolerance;
		}

		/// <summary>
		/// Read-only after construction.
		/// </summary>
		public double Tolerance {
			get {
				return tolerance;
			}
		}
	}
}
