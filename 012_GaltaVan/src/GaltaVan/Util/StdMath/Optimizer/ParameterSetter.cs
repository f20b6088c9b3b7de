/*
 * Contracts for setting parameters: each setter takes one value, and an iterator receives setters,
 * a vector and a count, returning an enum outcome.
 */
namespace GaltaVan.Util.StdMath.Optimizer {
	public interface ParameterSetter {
		void Set( double value);
	} // ParameterSetter
	
	public interface ParameterIterator {
		ParameterIteratorResponse iterate( ParameterSetter[] setters, double[] vector, int nParameters);
	} // ParameterIterator
	
	public enum ParameterIteratorResponse {
		RESULT_FAILED = 0,
		RESULT_SUCCEEDED = 1,
		RESULT_DONE = 2,
		RESULT_UNKNOWN = 3,
		
		/// <summary>
		/// Restraint codes start at 256, kept apart from the result codes 0 to 3.
		/// </summary>
		RESULT_RESTRAINTS_CONFLICT = 256,
		RESULT_RESTRAINT_ADDED = 257
	};
	
} // GaltaVan.Util.StdMath.Optimizer
