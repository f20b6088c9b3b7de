using GaltaVan.Diagnostics;
using System;

namespace GaltaVan.Util {

	////
    //// Bounds
    ////

    /// <summary>
	/// Represents a range in double-space
	/// </summary>
	public sealed class Bounds {
		/// <summary>
		/// Public fields let callers bypass the isValid rules; min and max mean nothing while
		/// isValid is false.
		/// </summary>
		public double min;
		public double max;
		public bool isValid;

		/// <summary>
		/// Copy constructor
		/// </summary>
		/// <param name="other"></param>
        public Bounds(Bounds other) {
			min = other.min;
			max = other.max;
			isValid = other.isValid;
		}

		/// <summary>
		/// Creates an invalid instance of Bounds
		/// </summary>
        public Bounds() {
		}

		/// <summary>Creates a new instance of Bounds</summary>
		public Bounds(double min, double max) {
			this.min = min;
			this.max = max;
			isValid = true;
		}

		/// <summary>
		/// Indicates whether the bounds is valid
		/// </summary>
		public bool Valid {
			get {
				return isValid;
			}
		}

		/// <summary>
		/// Returns the minimum value
		/// </summary>
		public double Min {
			get {
				return min;
			}
		}

		/// <summary>
		/// Returns the maximum value
		/// </summary>
		public double Max {
			get {
				return max;
			}
		}

		/// <summary>
		/// Invalidates the bounds
		/// </summary>
		public void Invalidate() {
			isValid = false;
		}

		/// <summary>
		/// Includes a value in the bounds
		/// </summary>
		/// <param name="val"></param>
		public void include(double val) {
			// The first value included into invalid bounds replaces min and max, so stale values
			// are never mixed in.
			if(isValid) {
				// Math.Min and Math.Max return NaN if either input is NaN, so one NaN makes the
				// bounds NaN.
				min = Math.Min(min, val);
				max = Math.Max(max, val);
			} else {
				min = max = val;
				isValid = true;
			}
		}
	}
}
