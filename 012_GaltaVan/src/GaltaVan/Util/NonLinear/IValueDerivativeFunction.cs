namespace GaltaVan.Util.NonLinear {
	/// <summary>
	/// A function of one variable that gives its derivative along with its value.
	/// </summary>
	public interface IValueDerivativeFunction {
		ValueDerivativePair Evaluate(double x);
	}
}
