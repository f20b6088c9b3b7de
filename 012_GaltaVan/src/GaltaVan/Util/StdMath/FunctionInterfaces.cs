/*
 * Declares scalar, error-vector, vector-to-vector and Newton-evaluation function contracts.
 */
namespace GaltaVan.Util.StdMath
{
	public interface MinimizedFunction
	{
		double evaluate(double[] parameters);
	}

	public interface MultiParameterFunction
	{
		ErrorVector evaluate(double[] parameters);
	}

	public delegate double[] MultiToMultiFunction(double[] parameters);

	public interface NewtonEvaluator
	{
		NewtonEvaluation evaluate(double x);
	}
}
