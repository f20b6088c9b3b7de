using A;
using GaltaVan;

namespace GaltaVan.Threading {
	public class OpProgressToken {
		/// <summary>
		/// Shared token with no tracker, so every call on it does nothing.
		/// </summary>
		internal static readonly OpProgressToken None = new OpProgressToken(null);

		private readonly A.UI progressTracker;

		internal OpProgressToken(A.UI progressTracker) {
			this.progressTracker = progressTracker;
		}

		/// <summary>
		/// Each call advances progress by one step.
		/// </summary>
		public void IncreaseProgress() {
			if (progressTracker != null)
				progressTracker.P(1);
		}
		public void IncreaseProgress(long value) {
			if (progressTracker != null)
				progressTracker.P(value);
		}
		public void ApplyProgress() {
			if (progressTracker != null)
				progressTracker.K();
		}
	}
}
