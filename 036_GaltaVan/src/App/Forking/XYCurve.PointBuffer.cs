/*
 * Holds paired lower and upper value arrays that are filled one slot at a time. AllocateNextPoint
 * returns the next free index and doubles both arrays when they are full. Example: with count 512,
 * the next call grows them to 1024, copies 512 entries and returns 512.
 */
using System;

namespace App.Forking {
	public partial class XYCurve {
		private sealed class PointBuffer {
			internal double[] lowerValues;
			internal double[] upperValues;
			internal Options options;
			internal int count;
			internal int offsetX;

			internal PointBuffer(Options options) {
				this.lowerValues = new double[512];
				this.upperValues = new double[512];
				this.options = options;
			}

			internal int AllocateNextPoint() {
				this.count++;
				if (this.count > this.lowerValues.Length) {
					double[] lower = new double[this.lowerValues.Length * 2];
					double[] upper = new double[this.upperValues.Length * 2];
					System.Array.Copy(this.lowerValues, 0, lower, 0, this.count - 1);
					System.Array.Copy(this.upperValues, 0, upper, 0, this.count - 1);
					this.lowerValues = lower;
					this.upperValues = upper;
				}
				return this.count - 1;
			}
		}
	}
}
