using Mapack;

namespace GaltaVan.Util.StdMath.Optimizer
{
	/// <summary> Simple minimum and maximum bounds for the value of a parameter of the
	/// optimization. For simple limitations, this class has much higher performance
	/// than the more general classes, that can connect several parameters.
	/// 
	/// </summary>
	public class ParameterBounds : Restraint
	{
		private Parameter[] parameters;
		private double[] plane;
		private double offset;

		/// <summary>
		/// The value is offset plus the sum of plane[i] times parameters[i].Value. Both arrays must
		/// be at least as long as parameters.
		/// </summary>
		public ParameterBounds(Parameter[] parameters, double[] plane, double offset)
		{
			this.parameters = parameters;
			this.plane = plane;
			this.offset = offset;
		}

		/// <summary> Create a new ParameterBounds.</summary>
		/// <param name="parameter">the parameter to look at
		/// </param>
		/// <param name="limit">the limit
		/// </param>
		/// <param name="isMin">if isMin==true, the parameter will be checked for values
		/// lower than limit, otherwise for values higher than limit.
		/// </param>
		public ParameterBounds(Parameter parameter, double limit, bool isMin)
		{
			this.parameters = new Parameter[] {parameter};
			// For a minimum, the value is limit - v. With limit 2 and v 1 it is 1, so the
			// parameter is outside; with v 3 it is -1, inside.
			if (isMin)
			{
				plane = new double[] {-1};
				offset = limit;
			}
			else
			{
				// For a maximum, the value is v - limit. With limit 5 and v 7 it is 2, outside.
				plane = new double[] {1};
				offset = -limit;
			}
		}
		public override double getOutsideness()
		{
			double sum = offset;
			for (int i = 0; i < parameters.Length; i++)
			{
				sum += parameters[i].Value * plane[i];
			}
			return sum;
		}
	}

}
