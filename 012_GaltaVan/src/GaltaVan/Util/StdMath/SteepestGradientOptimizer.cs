using System;
using GaltaVan.Diagnostics;

namespace GaltaVan.Util.StdMath {

	/// <summary>
	/// Optimizer that repeatedly steps along the direction of steepest descent.
	/// </summary>
	public class SteepestGradientOptimizer : OptimizerCore {
		double[] stepVector;
		LowresShooter shooter;

		public SteepestGradientOptimizer(
			MinimizedFunction function, 
			double[] stepLengths
			) :
			base(function, stepLengths) {
			stepVector = new double[nParameters];
			shooter = new LowresShooter(this);
		}

		/// <summary>
		/// Each component is divided by its parameter's step length, so the length is measured in
		/// step units. After scaling, the vector has unit length in those units.
		/// </summary>
		bool determineStepVector(double[] parameters, double[] firstDerivatives) {
			// so, make the initial estimate for the step vector.
			// Determine the size of the vector and the length of the vector as we go
			double lengthSqr = 0;
			for (int i=0; i<nParameters; i++) {
				double stepVectorElement = -firstDerivatives[i];
				double stepLength = getStepLength(parameters, i);
				stepVector[i] = stepVectorElement;

				double scaledVectorElement = stepVectorElement / stepLength;
				lengthSqr += scaledVectorElement * scaledVectorElement;
			}
			// If every derivative is exactly zero there is no direction to move in, and the
			// optimizer stops.
			if (lengthSqr == 0) {
				// tuned all we can already. derivatives all zeroed
				return false;
			}
			// Normalize the step vector to facilitate searching along MAXSTEP per step

			double invlength = 1.0 / Math.Sqrt(lengthSqr);
			for (int i=0; i<nParameters; i++) {
				stepVector[i] = stepVector[i] * invlength;
			}
			return true;
		}

		protected override bool iterate(double[] parameters) {
			// so, first compute the first order derivatives of each parameter.
			double[] firstDerivatives = evaluateFirstOrderDerivatives(parameters);
			// determine which direction to take wrt all derivatives.
			if (!determineStepVector(parameters, firstDerivatives)) {
				return false;
			}

			// so the stepVector points in the direction we should take. Now determine
			// how far it takes to lead to a lower function value.
			shooter.setOrigin(parameters);
			// The returned value is the largest tested multiple 0, 1, 2, 4, ... that still lowered
			// the function, so zero means even a step of 1 did not improve it.
			double doubleScale = shooter.shoot(stepVector);

			// then adjust all parameters for loss
			if (doubleScale == 0) {
				// if no scale value could be found, we are done with the optimization
				return false;
			}
			// Otherwise adjust the parameters
			for (int i=0; i<nParameters; i++) {
				// Moves the point by the accepted multiple of the unit step vector.
				parameters[i] += stepVector[i] * doubleScale;
			}
			return true;
		}

		private class LowresShooter {
			private SteepestGradientOptimizer _outer;
			internal double[] shot;
			internal double[] origin;

			internal LowresShooter(SteepestGradientOptimizer _outer) {
				this._outer = _outer;

				origin = new double[_outer.nParameters];
				shot = new double[_outer.nParameters];
			}

			private double eval(double[] vector, double t) {
				for (int i = 0; i < _outer.nParameters; i++) {
					shot[i] = origin[i] + t * vector[i];
				}
				return _outer.function.evaluate(shot);
			}
		
			/// <summary>
			/// The step doubles while the function keeps falling and stops at the first
			/// non-improvement. Example: values fall at 1, 2 and 4 but not at 8, so it returns 4.
			/// There is no upper bound, so a function that decreases without limit makes this loop
			/// run forever.
			/// </summary>
			internal double shoot(double[] vector) {
				double t = 0;
				double f = eval(vector, 0);

				double testT = 1;
				while (true) {
					double fTest = eval(vector, testT);
					if (fTest >= f) {
						return t;
					} 
					t = testT;
					f = fTest;
					testT = testT * 2;
				}
			}

			/// <summary>
			/// Copies the point, because the caller then changes parameters in place after shoot
			/// returns.
			/// </summary>
			internal void setOrigin(double[] origin) {
				for (int i = 0; i < _outer.nParameters; i++) {
					this.origin[i] = origin[i];
				}
			}
		}
	}
}
