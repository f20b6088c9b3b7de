/*
 * A NumericConstant whose value, 0.0 unless given, can be replaced later through Set.
 */
namespace GaltaVan.Util.StdMath.Optimizer
{
	public class SettableConstant : NumericConstant, ParameterSetter
	{
		public SettableConstant(): base(0.0)
		{
		}

		public SettableConstant(double value): base(value)
		{

		}
		
		public void Set(double value)
		{
			_value = value;
		}
	}
}
