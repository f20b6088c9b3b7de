namespace GaltaVan.Util.NonLinear {
	/// <summary>
	/// A function of one variable.
	/// </summary>
	public interface IScalarFunction {
		double Evaluate(double x);
	}
}
