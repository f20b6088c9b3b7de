namespace GaltaVan.Util.StdMath.Optimizer {
	/// <summary>
  /// Data for a set of optimizer parameters.
	/// </summary>
	public class ParameterData {
    /// <summary>
    /// Holds no data, so there is nothing to set up.
    /// </summary>
    public ParameterData() {}
	}
}
