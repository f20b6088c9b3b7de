/*
 * Skips spaces, tabs, carriage returns and line feeds in a SourceInput, peeking at each character
 * and reading past it, and stops at the first other character.
 */
namespace GaltaVan.Util.Parser
{
	/// <summary>
	/// Eats all whitespace
	/// </summary>
	public class SpaceEater : WhitespaceEater
	{
		public void eatWhitespace(SourceInput input) {
            while( true )
            {
                char c = input.peekChar();
                switch (c)
                {
                    case ' ':
                    case '\t':
                    case '\r':
                    case '\n':
                        // A ParseFailedException from readChar is swallowed, and the loop peeks
                        // again.
                        try
                        {
                            input.readChar();
                        }
                        catch (ParseFailedException)
                        {
                        }
                        break;
                    default:
                        return;
                }
            }
		}
	}
}
