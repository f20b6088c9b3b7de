/*
 * Holds error values as an array plus a count of used entries, and returns the sum of their
 * squares.
 */
using System;

namespace GaltaVan.Util.StdMath {
	/// <summary>
	/// Summary description for ErrorVector.
	/// </summary>
	public struct ErrorVector {
		public readonly double[] Array;
		public readonly int Count;

		/// <summary>
		/// This is the default value, with a null array and a count of 0, so SumSqError returns 0
		/// for it.
		/// </summary>
		public static readonly ErrorVector Illegal;

		public ErrorVector(double[] array, int count) {
			this.Array = array;
			this.Count = count;
		}

		public ErrorVector(double[] vector) {
			this.Array = vector;
			this.Count = (vector != null ? vector.Length : 0);
		}

		public double SumSqError() {
			double sumSqError = 0;

			// Only the first Count entries are summed; e.g. {3, 4} gives 9 + 16 = 25.
			for (int vectorIndex = 0; vectorIndex < this.Count; vectorIndex++) {
				double error = this.Array[vectorIndex];
				sumSqError += error * error;
			}

			return sumSqError;
		}
	}
}
