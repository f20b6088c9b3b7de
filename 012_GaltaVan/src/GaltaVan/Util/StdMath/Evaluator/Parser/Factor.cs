/*
 * Holds one factor of a parsed expression, either a number, a subexpression or a function or
 * variable, stored as an object along with a sign flag.
 */
namespace GaltaVan.Util.StdMath.Evaluator.Parser
{
	public class Factor
	{
		private bool negative;
		private object primitive;

		public Factor(CDouble value)
		{
			this.primitive = value;
		}

		public Factor(Expression expression)
		{
			this.primitive = expression;
		}

		public Factor(FunctionOrVariable functionOrVariable)
		{
			this.primitive = functionOrVariable;
		}

		public Factor negate()
		{
			// Toggling means two negations cancel out; returning this lets calls chain.
			negative = !negative;
			return this;
		}

		public object getPrimitive()
		{
			return primitive;
		}

		public bool isNegative()
		{
			return negative;
		}
	}
}
