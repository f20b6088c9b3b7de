/*
 * Declares contracts for parsing source input, skipping its whitespace, and processing matched
 * grammar objects.
 */
namespace GaltaVan.Util.Parser
{
	public interface SourceParser
	{
		object parse(SourceInput input);
	}

	public interface WhitespaceEater
	{
		void eatWhitespace(SourceInput input);
	}
}

namespace GaltaVan.Util.Parser.ContextFree
{
	public interface Processor
	{
		object process(object[] matchedObjects);
	}
}
