/*
 * A SimpleFunction made of exactly one interval whose evaluation is handed to the subclass's
 * evaluateCompleteFunction. The default constructor covers the whole real line with open bounds at
 * both infinities. The other constructor limits the interval to a given range and states whether
 * each end is included.
 */
using System;
namespace GaltaVan.Util.StdMath.Function
{
	/// <summary>
	/// A function that is defined in the complete number domain.
	/// </summary>
	abstract public class CompleteFunction : SimpleFunction {
		
		/// <summary>
		/// Keeps a reference to its owning function because a C# nested class has no implicit outer
		/// instance, and evaluate must reach the owner's evaluateCompleteFunction.
		/// </summary>
		private class EvalInterval : Interval {
			private CompleteFunction _outer;
			internal EvalInterval(CompleteFunction _outer) {
				this._outer = _outer;
			}
			internal EvalInterval(CompleteFunction owner, double min, bool includingMin, double max, bool includingMax) {
				_outer=owner;
				this.min=min;
				this.includingMin=includingMin;
				this.max=max;
				this.includingMax=includingMax;
			}
			public override double evaluate(double x) {
				return _outer.evaluateCompleteFunction(x);
			}
		}
		private class InfiniteInterval : EvalInterval {
			/// <summary>
			/// Both bounds are infinite and excluded, so every finite x lies inside the interval.
			/// </summary>
			internal InfiniteInterval(CompleteFunction owner) : base(owner, double.NegativeInfinity, false, Double.PositiveInfinity, false) {
				
			}
		}

		abstract protected double evaluateCompleteFunction(double x);
			
		public CompleteFunction() : base() {
			intervals = new SimpleFunction.Interval[1];
			intervals[0] = new InfiniteInterval(this);
		}

		public CompleteFunction(double min, bool includingMin, double max, bool includingMax) : base() {
			intervals = new SimpleFunction.Interval[1];
			intervals[0] = new EvalInterval(this, min, includingMin, max, includingMax);
		}
		
		
		override public double evaluate(double x) {
			return base.evaluate(x);
		}
	}
}
