using System;

namespace GaltaVan.Util.Parser
{
	/// <summary>
	/// Parser input with a stack of whitespace eaters, a stack of tokenizers and mark/revert
	/// backtracking supplied by subclasses.
	/// </summary>
	public abstract class SourceInput
	{
		WhitespaceEater[] whitespaceEaters = new WhitespaceEater[ 0 ];
		int nWhitespaceEaters;

		Tokenizer tokenizer = new JavaStyleTokenizer();
        public Tokenizer quoteTokenizer = new QuoteTokenizer();
		System.Collections.ArrayList tokenizerStack = new System.Collections.ArrayList();

		public abstract char readChar();

		/// <summary>
		/// Default peek reads one character under a mark and reverts, so the position is unchanged.
		/// At end of input it yields '\0' instead of throwing.
		/// </summary>
		public virtual char peekChar() {
			mark();
			try {
				return readChar();
			} catch( ParseFailedException ) {
				// Not logical to expect a peak to fail, but neccesary. Peaking 
				// outside the buffer.
				return '\0';
			} finally {
				revertMark();
			}
		}

		public void pushWhitespaceEater( WhitespaceEater whitespaceEater ) {
			if( nWhitespaceEaters >= whitespaceEaters.Length )
			{
				// Growth from 0 goes to 5, then 15, 35 and so on.
				int new_size = nWhitespaceEaters * 2 + 5;
				WhitespaceEater[] newArray = new WhitespaceEater[new_size];
				for (int i = 0; i < nWhitespaceEaters; i++)
					newArray[i] = whitespaceEaters[i];
				whitespaceEaters = newArray;
			}
			whitespaceEaters[ nWhitespaceEaters++ ] = whitespaceEater;
		}

		/// <summary>
		/// No underflow check: callers must pair each pop with an earlier push.
		/// </summary>
		public void popWhitespaceEater() {
			nWhitespaceEaters--;
		}

		public void pushTokenizer( Tokenizer tokenizer ) {
			tokenizerStack.Add( this.tokenizer );
			this.tokenizer = tokenizer;
		}

		/// <summary>
		/// Restores the tokenizer that was active before the matching push; it fails when the stack
		/// is empty.
		/// </summary>
		public void popTokenizer() {
			int n = tokenizerStack.Count;
			tokenizer = ( Tokenizer )tokenizerStack[ n - 1 ];
			tokenizerStack.RemoveAt( n-1 );
		}

		public abstract void mark();
		public abstract void revertMark();
		public abstract void releaseMark();

        // Used by GenericATDInterpreter to provide a checkpoint for backtracking in target grammar.
        public abstract SourceMarker begin();

        // Used by GenericATDInterpreter to provide a part of the input to concepts.
        public abstract SourceExcerpt end(SourceMarker from);

		public WhitespaceEater getWhitespaceEater() {
			return whitespaceEaters[ nWhitespaceEaters - 1 ];
		}

		/// <summary>
		/// The top eater is temporarily popped while it runs, so any token reading it does itself
		/// skips whitespace with the eater below it; the count is restored afterwards. With no
		/// eaters nothing is skipped.
		/// </summary>
		public void skipWhiteSpace() {
			int n = --nWhitespaceEaters;
			if( n >= 0 ) {
				whitespaceEaters[ n ].eatWhitespace( this );
			}
			nWhitespaceEaters++;
		}

		public string readToken() {
			skipWhiteSpace();
			return tokenizer.readToken( this );
		}

		/// <summary> Returns the next whitepace mangled token. </summary>
		public string peekToken() {
			skipWhiteSpace();
			mark();
			string ret = readToken();
			revertMark();
			return ret;
		}

		public bool match( string str ) {
			string tok = peekToken();
			if( tok == null ) {
				return false;
			}

			return tok.Equals( str );
		}

		/// <summary>
		/// If the next token matches the specified string, 
		/// discard the token and return true.
		/// Otherwise return false.
		/// </summary>
		public bool matchAndEat( string str ) {
			string tok = peekToken();
			if( tok == null ) {
				return false;
			}
			if( tok.Equals( str ) ) {
				readToken();
				return true;
			}

			return false;
		}

		/// <summary>
		/// Retunrs true if the next token is one of the specified strings.
		/// </summary>
		public bool matchOneOf( string[] strings ) {
			string tok = peekToken();
			if( tok == null ) {
				return false;
			}
			for( int i = 0; i < strings.Length; i++ ) {
				if( tok.Equals( strings[ i ] ) ) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Return a string that begins at the next character, and 
		/// ends right before the specified string.
		/// <p>
		/// This method does not skip the white space either at the beginning
		/// or at the end.
		/// 
		/// </summary>
		/// <returns> null if nothing was found. </returns>
		public virtual string readUntil( string str ) {
			return null;
		}

		/// <exception cref="ParseFailedException"> Thrown if the expectation fails. </exception>
		public void expect( string str ) {
			if( !matchAndEat( str ) ) {
				throw new ParseFailedException( "at " + getPosition() );
			}
		}

		/// <summary> Gets a string representation of the position.
		/// Used by error reporting methods. </summary>
		public string getPosition() {
			return "?";
		}
	}
}
