/*
 * Lets work code report progress through an optional LocalProgressCounter; each call forwards to
 * the counter when one is present and does nothing otherwise.
 */
using A;
using GaltaVan;

namespace GaltaVan.Threading {
	public class OpProgressToken {
		/// <summary>
		/// None carries no counter, so every call on it does nothing.
		/// </summary>
		internal static readonly OpProgressToken None = new OpProgressToken(null);

		private readonly A.LocalProgressCounter progressTracker;

		internal OpProgressToken(A.LocalProgressCounter progressTracker) {
			this.progressTracker = progressTracker;
		}

		public void IncreaseProgress() {
			if (progressTracker != null)
				progressTracker.IncreaseProgress(1);
		}
		public void IncreaseProgress(long value) {
			if (progressTracker != null)
				progressTracker.IncreaseProgress(value);
		}
		public void ApplyProgress() {
			if (progressTracker != null)
				progressTracker.ApplyProgress();
		}
	}
}
