using Mapack;

namespace GaltaVan.Util.StdMath.Optimizer
{

	/// <summary> Restraints are used by the optimizers to compile the so-called active set.
	/// When the active set is known, it's straightforward to fit the so-called KKT
	/// equations, that give the optimal set of parameters.
	/// 
	/// </summary>
	public abstract class Restraint
	{
		/// <summary> Get the amount with which the restrained parameters are outside the
		/// restraints. This amount is a "distance" from the boundary for the
		/// restrained parameters.
		/// 
		/// getOutsideness() is positive outside, and negative inside. The absolute
		/// value is the entity of the outsideness.
		/// </summary>
		/// <returns> the amount with which the restrained parameters are outside the
		/// restraint
		/// </returns>
		public abstract double getOutsideness();

		/// <summary> Check if the parameters are outside the restraints.</summary>
		public bool isOutside()
		{
			// Zero outsideness counts as inside, so a point exactly on the boundary is allowed.
			return getOutsideness() > 0;
		}
	}

}
