/*
 * Builds the states of a tokenizer for quoted-string content. Any character from 1 to 255 except
 * double quote and backslash loops in a normal state. A backslash moves to an escaped state, which
 * accepts any one character and then continues as normal or escapes again.
 */
using System.Text;

namespace GaltaVan.Util.Parser {
	public class QuoteTokenizer : Tokenizer {
		public QuoteTokenizer() : base() {
			StringBuilder literalCharList = new StringBuilder();
			StringBuilder nominalCharList = new StringBuilder();
			// Code 0 is put in neither list, so no transition built here accepts it.
			for(int i = 1; i < 256; i++) {
				char c = (char)i;
				switch(c) {
					case '"':break;
					case '\\':break;
					default:literalCharList.Append(c);
						break;
				}
				nominalCharList.Append(c);
			}
			string literalChars = literalCharList.ToString();
			int normal = addState(0, literalChars);
			linkState(normal, literalChars, normal);
			int escaped = addState(0, "\\");
			linkState(normal, "\\", escaped);
			int any = addState(escaped, nominalCharList.ToString());
			linkState(any, literalChars, normal);
			linkState(any, "\\", escaped);
		}
	}
}
