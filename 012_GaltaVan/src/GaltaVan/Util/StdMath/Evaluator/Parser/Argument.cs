namespace GaltaVan.Util.StdMath.Evaluator.Parser {
	/// <summary>
	/// One argument of a function call: an expression.
	/// </summary>
	public class Argument
	{
		public Argument(Expression expression)
		{
			this.expression = expression;
		}

		private Expression expression;
	}
}
