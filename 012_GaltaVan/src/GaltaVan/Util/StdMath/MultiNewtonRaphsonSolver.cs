using GaltaVan.Util;
using System;
using GaltaVan.Util.StdMath.Optimizer;

namespace GaltaVan.Util.StdMath
{
	/// <summary>
	/// Refines a parameter vector so the error vector returned by the function approaches zero:
	/// each iteration estimates the Jacobian by central differences, fits a correction by least
	/// squares and accepts it only if the summed squared error drops.
	/// </summary>
	public class MultiNewtonRaphsonSolver
	{
		int nIterations;

		MultiParameterFunction evaluator;
		public struct SolveResult
		{
			private int numIterations;
			private bool reachedOptimum;
			private double[] resultVec;

			internal SolveResult( int numIterations, bool reachedOptimum, double[] resultVec ) {
				this.numIterations = numIterations;
				this.reachedOptimum = reachedOptimum;
				this.resultVec = resultVec;
			}

			public int NumIterations {
				get { return numIterations; }
			}
			public bool ReachedOptimum {
				get { return reachedOptimum; }
			}
			public double[] ResultVec {
				get { return resultVec; }
			}

		}

		double stepScaler = 1;

		double[] lastDelta;
		double[] lastGuess;

		int numIterations;

		bool reachedOptimum;

		public void setStepScaler( double stepScaler ) {
			this.stepScaler = stepScaler;
		}

		/// <summary>
		/// Reusable output buffer whose valid length is Count, not the array length; entries past
		/// Count are leftovers from earlier evaluations.
		/// </summary>
		private class EvalArray
		{
			/// <summary>
			/// Grows with headroom and shrinks only when the buffer is over three times too big.
			/// Example: size 40 on a 30-slot array gives 40*5/4+20 = 70 slots; size 20 then keeps
			/// them, size 10 reallocates to 10.
			/// </summary>
			internal void SetSize( int size ) {
				this.count = size;
				if( array == null ) {
					array = new double[ size ];
				} else if( size > array.Length ) {
					array = new double[ size * 5 / 4 + 20 ];
				} else if( size * 3 < array.Length ) {
					array = new double[ size ];
				}
			}

			internal void Set( ErrorVector errorVec ) {
				SetSize( errorVec.Count );
				Array.Copy( errorVec.Array, 0, this.array, 0, errorVec.Count );
			}

			double[] array;
			int count;

			internal int Count {
				get { return count; }
			}

			internal double[] GetArray() {
				return array;
			}
		}

		EvalArray midEval = new EvalArray();
		EvalArray loEval = new EvalArray();
		EvalArray hiEval = new EvalArray();
		EvalArray[] diffEval = new EvalArray[ 0 ];

		private class EvaluationFailedException : Exception
		{ }

		/// <summary>
		/// Throws EvaluationFailedException when the function yields a vector with a null array, so
		/// every caller can unwind to the last good guess.
		/// </summary>
		private void evaluate( double[] x, EvalArray output ) {
			ErrorVector result = evaluator.evaluate( x );

			if( result.Array == null ) {
				// evaluation returned null possibly because it threw an exception.
				throw new EvaluationFailedException();
			}

			output.Set( result );
		}

		/// <summary>
		/// Writes (f(x+step) - f(x-step)) / (2*step) per error component into output. Example: step
		/// 0.5 with values 3 and 5 gives 2. x is modified in place but always restored by the
		/// finally, even on failure.
		/// </summary>
		private void evaluateDiff( double[] x, int index, double step, EvalArray output ) {
			double oldX = x[ index ];
			try {
				x[ index ] = oldX - step;
				evaluate( x, this.loEval );

				x[ index ] = oldX + step;
				evaluate( x, this.hiEval );

				double[] lo = this.loEval.GetArray();
				double[] hi = this.hiEval.GetArray();

				// The output length is taken from the low evaluation; the high one is assumed to
				// return the same count.
				int resultLength = this.loEval.Count;
				output.SetSize( resultLength );
				double[] result = output.GetArray();

				double scale = 1 / ( 2 * step );
				for( int i = 0; i < resultLength; i++ ) {
					result[ i ] = ( hi[ i ] - lo[ i ] ) * scale;
				}

			} finally {
				x[ index ] = oldX;
			}
		}

		private double calculateSquareErrorSum( EvalArray output ) {
			double[] array = output.GetArray();
			int n = output.Count;
			double sum = 0;
			for( int i = 0; i < n; i++ ) {
				double val = array[ i ];
				sum += val * val;
			}
			return sum;
		}

		double[] m_tmpRetVec;

		/// <param name="guess">length = number of dimensions.</param>
		/// <param name="step">length = number of dimensions. step[i] is the
		///		step size in the ith dimension when taking the gradient.</param>
		public double[] solve( MultiParameterFunction evaluator,
				double[] guess,
				/* step[i] = step size in the ith dimension when calculating an estimate of the gradient. */
				double[] step ) {
			// Works on copies so the caller's guess array is never changed; lastGuess is returned
			// on early exits.
			double[] result = ( double[] )guess.Clone();

			lastGuess = (double[] )guess.Clone();
			this.evaluator = evaluator;

			int numDimensions = guess.Length;

			LeastSquareFitter fitter = new LeastSquareFitter( numDimensions );

			// Derivative buffers are kept across calls and rebuilt only when the dimension count
			// changes.
			if( this.diffEval.Length != numDimensions ) {
				diffEval = new EvalArray[ numDimensions ];

				for( int i = 0; i < numDimensions; i++ ) {
					diffEval[ i ] = new EvalArray();
				}
			}

			double[][] paramDifferential = new double[ numDimensions ][];
			double[] diffVector = new double[ numDimensions ];

			this.numIterations = 0;
			this.reachedOptimum = false;

			// If the starting point itself cannot be evaluated, the original guess is returned
			// unchanged with no iterations counted.
			try {
				evaluate( this.lastGuess, midEval );
			} catch( EvaluationFailedException ) {
				// Could not evaluate initial guess
				return guess;
			}

			double lastError = calculateSquareErrorSum( this.midEval );
			// error aliases midEval's buffer, so it is only valid until midEval is next evaluated
			// or resized.
			double[] error = midEval.GetArray();

			for( int iter = 0; iter < nIterations; iter++ ) {

				try {
					for( int i = 0; i < numDimensions; i++ ) {
						evaluateDiff( this.lastGuess, i, step[ i ], this.diffEval[ i ] );
						paramDifferential[ i ] = this.diffEval[ i ].GetArray();
					}
				} catch( EvaluationFailedException ) {
					// Could not evaluate one of the three points of the last guess or the difference.
					evaluate( this.lastGuess, midEval );
					return this.lastGuess;
				}

				//
				// Guess that we have moved close neough to the solution for the 
				// taylor series to work
				//

				int numValues = midEval.Count;

				// One least-squares row per error component: the partial derivatives times the
				// correction should equal minus that error.
				fitter.beginFit();

				for( int i = 0; i < numValues; i++ ) { //each error value = each row of the simultaneous eqns

					for( int d = 0; d < numDimensions; d++ ) {
						diffVector[ d ] = paramDifferential[ d ][ i ];
					}

					fitter.addLine( diffVector, -error[ i ] );
				}

				// Find change in parameters as a vector (change in each dimension = the correction)
				double[] correction = fitter.solve();
				this.lastDelta = correction;

				// Failed to find order-hyper-plane that fits locally
				if( correction == null ) {
					return lastGuess;
				}

				// Line search: try the full scaled correction, then shrink it tenfold up to 32
				// times until the squared error strictly decreases. A failed evaluation counts as
				// no reduction.
				double applicableStepScale = stepScaler;
				bool reduced = false;

				// Iterate from the last guess to find the new guess.
				for( int i2 = 0; i2 < 32 && !reduced; i2++ ) {
					try {
						for( int i = 0; i < numDimensions; i++ ) {
							result[ i ] = lastGuess[ i ] + ( applicableStepScale * correction[ i ] );
						}

						evaluate( result, midEval );
						error = midEval.GetArray();

						double sqError = calculateSquareErrorSum( this.midEval );

						if( sqError < lastError ) {
							reduced = true;
							lastError = sqError;
						}
					} catch( EvaluationFailedException ) {
						// Could not evaluate the new guess!
					}
					// Could not obtain an error reduction.
					if( !reduced )
						applicableStepScale *= .1;
				}
				// midEval is re-evaluated at lastGuess so the stored error matches the returned
				// point.
				if( !reduced ) {
					// we couldn't get anywhere: no scale of the correction lowers the error.
					reachedOptimum = true;
					evaluate( lastGuess, midEval );
					return lastGuess;
				}

				if( error == null ) {
					return null;
				}

				// An accepted step that leaves every coordinate unchanged means no further
				// progress is possible, which is treated as reaching the optimum.
				bool stillSame = true;
				for( int i2 = 0; i2 < numDimensions; i2++ ) {
					if( lastGuess[ i2 ] != result[ i2 ] ) {
						stillSame = false;
						break;
					}
				}

				if( stillSame ) {
					reachedOptimum = true;
					break;
				}

				for( int i = 0; i < numDimensions; i++ ) {
					lastGuess[ i ] = result[ i ];
				}

				numIterations++;
			}

			// Reached after the iteration limit or the optimum; refreshes midEval for the returned
			// point.
			evaluate( result, midEval );
			return result;
		}

		/// <summary>
		/// Returns an ErrorVector over a buffer shared by every caller on this solver, so its
		/// contents are overwritten by the next call. It uses the same growth rule as
		/// EvalArray.SetSize.
		/// </summary>
		public ErrorVector GetTemporaryErrorVector( int size ) {
			if( m_tmpRetVec == null ) m_tmpRetVec = new double[ size ];
			else if( size > m_tmpRetVec.Length ) m_tmpRetVec = new double[ size * 5 / 4 + 20 ];
			else if( size * 3 < m_tmpRetVec.Length ) m_tmpRetVec = new double[ size ];
			return new ErrorVector( m_tmpRetVec, size );
		}

		public MultiNewtonRaphsonSolver( int nIterations ) {
			this.nIterations = nIterations;
		}

		/// <summary>
		/// Gets or sets the scaling factor for the delta vector.
		/// </summary>
		public double StepScaler {
			get { return this.stepScaler; }
			set { this.stepScaler = value; }
		}

		/// <summary>
		/// Gets or sets the number of iterations before the <see cref="Solve(MultiParameterFunction,double[],double[])"/> terminates.
		/// </summary>
		public int NumIterations {
			get { return this.nIterations; }
			set { this.nIterations = value; }
		}

		/// <summary>
		/// Gets whether the Newton Raphson solver reached the optimum.
		/// </summary>
		public bool ReachedOptimum {
			get { return this.reachedOptimum; }
		}

		/// <summary>
		/// Gets the number of iterations where ONLY the number successfully completed.
		/// </summary>
		public int NumSuccessfulIterations {
			get { return this.numIterations; }
		}

		/// <summary>
		/// Adapts a MultiToMultiFunction delegate to the MultiParameterFunction interface.
		/// </summary>
		private class Wrapper : MultiParameterFunction
		{
			readonly MultiToMultiFunction m_fn;

			internal Wrapper( MultiToMultiFunction fn ) {
				m_fn = fn;
			}
			#region MultiParameterFunction Members

			public ErrorVector evaluate( double[] parameters ) {
				return new ErrorVector( m_fn( parameters ) );
			}

			#endregion

		}

		/// <summary>
		/// Iteration count and optimum flag are read from solver state after solve, so a shared
		/// solver must not run concurrent solves.
		/// </summary>
		public SolveResult Solve( MultiParameterFunction evaluator,
			double[] guess, double[] step ) {
			double[] result = solve( evaluator, guess, step );
			return new SolveResult( this.numIterations, this.reachedOptimum, result );
		}

		public double[] Solve( MultiToMultiFunction fn,
			double[] guess, double[] step ) {
			Wrapper wrapper = new Wrapper( fn );
			return solve( wrapper, guess, step );
		}

		public SolveResult SolveExt( MultiToMultiFunction fn,
			double[] guess, double[] step ) {
			Wrapper wrapper = new Wrapper( fn );
			return Solve( wrapper, guess, step );
		}

	}
}
