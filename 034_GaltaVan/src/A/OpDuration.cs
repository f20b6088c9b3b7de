/*
 * Pairs an OpId with a duration; the private setters leave both fixed after construction.
 */
using GaltaVan.Threading;


namespace A {
	internal struct OpDuration {
		private double duration;
		private OpId opId;
		public OpId OpId {
			get { return opId; }
			private set { opId = value; }
		}
		public double Duration {
			get { return duration; }
			private set { duration = value; }
		}

		/// <summary>
		/// Chaining to this() zeroes the fields so the property setters may run.
		/// </summary>
		internal OpDuration(OpId opId, double duration) : this() {
			OpId = opId;
			Duration = duration;
		}
	}
}
