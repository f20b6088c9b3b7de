/*
 * Two equation-set contracts: the linear one gives count, width, Update and one equation per index
 * into an array; the nonlinear one fills an array.
 */
namespace GaltaVan.Util.StdMath.Optimizer {
	public interface LinearEquationSet {
		
		int getNumEquations();
		
		int getEquationWidth();
		
		void Update();
		
		double getEquation( int index, double[] eval);
	}


	public interface NonLinearEquationSet {
		
		int getNumEquations();
		
		void evaluate( double[] eval);
	} // NonLinearEquationSet
}
