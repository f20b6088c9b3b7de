/*
 * Declares one method that takes a double value and returns a double.
 */
namespace k{
	public interface IIc{
		double P(double value);
	}
}
