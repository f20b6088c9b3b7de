/*
 * Contract that evaluates a function of x with an argument array.
 */
namespace GaltaVan.Util.StdMath.Evaluator {
	public interface TrivialEvaluator {
	
		double evaluate( double x, double[] arguments);
	}
}
