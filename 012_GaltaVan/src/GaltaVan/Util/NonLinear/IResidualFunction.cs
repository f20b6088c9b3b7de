namespace GaltaVan.Util.NonLinear {
	/// <summary>
	/// A model whose residuals, one per observation, are computed for a parameter vector.
	/// </summary>
	public interface IResidualFunction {
		double[] ComputeResiduals(double[] p);
	}
}
