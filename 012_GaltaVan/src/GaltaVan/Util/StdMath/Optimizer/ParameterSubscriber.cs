/*
 * Internal callback contract told of a modification with an integer context.
 */
namespace GaltaVan.Util.StdMath.Optimizer {
	internal interface ParameterSubscriber {
		void onModification( int context);
	}
}
