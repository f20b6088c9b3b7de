using GaltaVan.Util.Parser;

namespace GaltaVan.Util.Parser.ContextFree
{
	/// <summary> An abstract class representing a concept in a language to be parsed.
	/// Concepts are object that implement the matching of any part of a
	/// grammar.  E.g. boolean expression or if statement would be concepts. </summary>
	public abstract class Concept
	{
		/// <summary>
		/// This method returns a matched parse tree or null if the concept 
		/// does not match the input source at  the point. 
		/// </summary>
		protected internal abstract object match( string headerToken, SourceInput input );
	}
}
