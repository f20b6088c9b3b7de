/*
 * Holds a parsed identifier and, when an argument list followed it, that list. Any other value for
 * the arguments leaves the list null, which makes the name a variable rather than a function.
 */
using GaltaVan.Util;
using GaltaVan.Util.Parser.ContextFree;

namespace GaltaVan.Util.StdMath.Evaluator.Parser
{
	public class FunctionOrVariable
	{
		private Identifier identifier;
		private ArgumentList arguments;

		public FunctionOrVariable( Identifier identifier, object perhapsArguments )
		{
			this.identifier = identifier;
			if( perhapsArguments is ArgumentList )
				this.arguments = (ArgumentList)perhapsArguments;
		}

		public string getIdentifier()
		{
			return identifier.ToString();
		}

		public ArgumentList getArguments()
		{
			return arguments;
		}

		public bool isFunction()
		{
			return ( arguments == null ) == false;
		}
	}
}
