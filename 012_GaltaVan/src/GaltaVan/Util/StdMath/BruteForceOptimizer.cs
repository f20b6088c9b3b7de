namespace GaltaVan.Util.StdMath {
  /// <summary>
  /// To do a really simple minimization by brute force.
  /// INTENTION: This method can be used to find an approximation to
  /// the MINIMUM (maybe a local one), and use this as the initial
  /// state for Fletcher-Reeves or something that find the precise
  /// MIMINUM (and only the MINIMUM!).
  /// </summary>
  internal class BruteForceOptimizer : OptimizerCore {
    /// <summary>
    /// Define a new instance.
    /// </summary>
    private BruteForceOptimizer(MinimizedFunction function, double[] stepLengths) : base(function, stepLengths) {}

    /// <summary>
    /// Returns false on every call, so each run stops after its first iteration without changing
    /// parameters.
    /// </summary>
    protected override bool iterate(double[] parameters) {
      return false;
    }
  }
}
