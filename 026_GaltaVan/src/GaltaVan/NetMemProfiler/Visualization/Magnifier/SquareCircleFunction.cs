/*
 * Maps an angle to a point on the unit curve |x|^p + |y|^p = 1, a circle when p is 2 and squarer
 * as p grows, by scaling the unit-circle direction by the inverse p-norm. With redistribution on,
 * Evaluate does not use the input angle directly. It finds the curve angle whose tangent is
 * perpendicular to the input direction. A coarse scan over the quarter containing the angle picks
 * a start, which SimpleNewtonRaphsonSolver refines on the dot product of tangent and direction.
 */
namespace GaltaVan.NetMemProfiler.Visualization.Magnifier
{
	using System;
	using System.Windows;

	internal class SquareCircleFunction : IPolarFunction
	{
		/// <summary>
		/// Fixed to one target direction (cos, sin of the input angle); EvaluateDot gives the
		/// cosine between that direction and the curve's unit tangent at a trial angle.
		/// </summary>
		private class DotEvaluator
		{
			private readonly SquareCircleFunction m_owner;
			private readonly double m_angle;
			private readonly double m_xVec;
			private readonly double m_yVec;

			internal DotEvaluator( SquareCircleFunction owner, double angle )
			{
				m_owner = owner;
				m_angle = angle;
				m_xVec = Math.Cos(angle);
				m_yVec = Math.Sin(angle);
			}

			private Point EvaluateEdgeVector( double angle )
			{
				const double DifferenceDivSign = 0.00001;
				// Tangent from curve points 1e-5 radians either side, normalized to length 1.
				Point a = m_owner.RawEvaluate(angle - DifferenceDivSign);
				Point b = m_owner.RawEvaluate(angle + DifferenceDivSign);
				Vector v = b  - a;

				double len = Math.Sqrt(v.X * v.X + v.Y * v.Y);
				double invLen = 1 / len;
				return new Point(v.X * invLen, v.Y * invLen);
			}

			internal double EvaluateDot( double angle )
			{
				Point vec = EvaluateEdgeVector(angle);

				return vec.X * m_xVec + vec.Y * m_yVec;
			}
		}

		private readonly double m_normPower;
		private readonly bool m_redistributeAngles;

		internal SquareCircleFunction( double normPower, bool redistributeAngles )
		{
			m_normPower = normPower;
			m_redistributeAngles = redistributeAngles;
		}

		private double CalculateNorm( double x, double y )
		{
			return Math.Pow(
				Math.Pow(Math.Abs(x), m_normPower) + Math.Pow(Math.Abs(y), m_normPower),
				1 / m_normPower);
		}

		private Point RawEvaluate( double angle )
		{
			double xNorm = Math.Cos(angle);
			double yNorm = Math.Sin(angle);
			double norm;
			if ( m_normPower != 2.0 )
			{ // Values with Norm = 2 are easy and quick to calculate
				// Dividing by the p-norm puts the point on the curve; e.g. p = 4 at 45°: cos = sin
				// ≈ 0.7071, norm = (2 × 0.25)^(1/4) ≈ 0.8409, giving about (0.8409, 0.8409).
				norm = 1.0 / CalculateNorm(xNorm, yNorm);
				xNorm *= norm;
				yNorm *= norm;
			}
			return new Point(xNorm, yNorm);
		}

		private double PickEdgeGuess( double angle )
		{
			DotEvaluator dotEvaluator = new DotEvaluator(this, angle);

			const int NumGuesses = 10;

			const double HalfPI = 0.5 * Math.PI;
			// Start of the quarter holding the angle; e.g. 100° (about 1.745 rad) floors to π/2,
			// and the ten trials then step by π/18 up to the quarter's end inclusive.
			double startAngle = (int)Math.Floor(angle / HalfPI) * Math.PI / 2;
			double bestAngle = 0;
			double bestAngleErr = double.PositiveInfinity;
			for ( int i = 0; i < NumGuesses; ++i )
			{
				double testAngle = startAngle + i * Math.PI / (2 * (NumGuesses - 1));
				double err = Math.Abs(dotEvaluator.EvaluateDot(testAngle));
				if ( err < bestAngleErr )
				{
					bestAngleErr = err;
					bestAngle = testAngle;
				}
			}

			return bestAngle;
		}

		private double FindEdgeAngle( double angle )
		{
			DotEvaluator dotEvaluator = new DotEvaluator(this, angle);

			double result = PickEdgeGuess(angle);

			// A guess already within 1e-6 of zero skips the solver.
			if ( Math.Abs(dotEvaluator.EvaluateDot(result)) < 1e-6 )
				return result;

			// Solves for the angle where the dot product is 0, using a 1e-4 radian slope step.
			return SimpleNewtonRaphsonSolver.Solve(dotEvaluator.EvaluateDot, 0, result, 1e-4, 20);
		}

		#region IPolarFunction Members

		public Point Evaluate( double angle )
		{
			if ( m_redistributeAngles )
			{
				double adjustedAngle = FindEdgeAngle(angle);
				return RawEvaluate(adjustedAngle);
			}

			return RawEvaluate(angle);
		}

		#endregion IPolarFunction Members
	}
}
