using System.Collections;

namespace GaltaVan.Util.StdMath.Evaluator.Parser {
	/// <summary>
	/// Describes an argument list containing zero or more arguments.
	/// </summary>
	public class ArgumentList
	{
		public ArgumentList prependArgument(Argument argument)
		{
			// Inserting at index 0 means enumeration returns arguments in reverse order of the
			// prepend calls.
			arguments.Insert(0, argument);
			return this;
		}
		
		public int size()
		{
			return arguments.Count;
		}

		public IEnumerator enumerateArguments()
		{
			return arguments.GetEnumerator();
		}

		private ArrayList arguments = new ArrayList();
	}
}
