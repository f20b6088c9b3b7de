/*
 * Wraps a name string that ToString returns unchanged, including when it is null.
 */
namespace GaltaVan.Util.Parser.ContextFree
{
	public class Identifier
	{
        private string identifierName;

        public Identifier(string name)
		{
            identifierName = name;
		}

        public override string ToString()
        {
            return identifierName;
        }
	}
}
