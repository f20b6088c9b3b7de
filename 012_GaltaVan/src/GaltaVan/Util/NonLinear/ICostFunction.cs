namespace GaltaVan.Util.NonLinear {
	/// <summary>
	/// A function of several parameters whose value an optimiser minimises.
	/// </summary>
	public interface ICostFunction {
		double Evaluate(double[] x);
	}
}
