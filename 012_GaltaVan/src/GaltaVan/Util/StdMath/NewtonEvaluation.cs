/*
 * Pairs a function value fn with its derivative dFndX at one point.
 */
using GaltaVan.Util.StdMath.Evaluator;

namespace GaltaVan.Util.StdMath
{
	public class NewtonEvaluation {
		public double fn;
		public double dFndX;
	}
}
