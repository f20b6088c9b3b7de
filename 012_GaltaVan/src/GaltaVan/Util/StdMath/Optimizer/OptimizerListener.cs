/*
 * Event-listener contract whose one callback receives a parameter array.
 */
using GaltaVan.Util;

namespace GaltaVan.Util.StdMath.Optimizer {
	public interface OptimizerListener: IEventListener {
		
		void parameterState( double[] parameters);
	}
}
