namespace GaltaVan.Util.NonLinear {
	/// <summary>
	/// Base of the criteria that tell when an iteration should stop.
	/// </summary>
	public abstract class StopCriterion {
	}
}
