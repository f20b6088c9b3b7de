/*
 * Two primitive grammar concepts test the lookahead token. Keyword accepts only its exact string,
 * and IdentifierConcept accepts a token that begins with an ASCII letter or underscore. On a match
 * each consumes the token; otherwise each returns null.
 */
using System;

namespace GaltaVan.Util.Parser.ContextFree {
	public class Keyword : PrimitiveConcept {
		internal string keyword;

		public Keyword(string keyword) {
			this.keyword = keyword;
		}
		
		protected internal override object match(string headerToken, SourceInput input) {
			// Equals on strings is ordinal and case-sensitive, so "If" does not match a keyword
			// "if".
			if(keyword.Equals(headerToken)) {
				input.readToken();
				return this;
			}
			return null;
		}
	}

	public class IdentifierConcept : PrimitiveConcept {
		protected internal override object match(string headerToken, SourceInput input) {
			char c = headerToken[0];
			if(c >= 'a' && c <= 'z'
					|| c >= 'A' && c <= 'Z'
					|| c == '_') {
				string token = input.readToken();
				return new Identifier(token);
			}
			return null;
		}
	}
}
