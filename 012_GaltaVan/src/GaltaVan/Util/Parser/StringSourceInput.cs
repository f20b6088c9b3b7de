/*
 * Parses from an in-memory string through an index cursor. mark and revertMark save and restore
 * that cursor on a stack for backtracking, and begin and end capture it to make excerpts of the
 * text read in between.
 */
using System;
using System.Collections;
using System.IO;

namespace GaltaVan.Util.Parser
{
	public class StringSourceInput : SourceInput
	{
		/// <summary> The source string. </summary>
		string str;
		int length;

		/// <summary> Source stream index. </summary>
		int index;

		ArrayList markStack = new ArrayList();

		public StringSourceInput( string str ) {
			this.str = str;
			length = str.Length;
		}

		public StringSourceInput( System.IO.Stream input )
			: this( readStringFile( input ) ) {
		}

		public static string readStringFile( System.IO.Stream input ) {
			int fileLength = ( int )input.Length;
			byte[] buffer = new byte[ fileLength ];
			input.Read( buffer, 0, fileLength );

			// Each byte becomes the char with the same code, so only values 0 to 255 appear in the
			// result.
			char[] buffer2 = new char[ fileLength ];
			for (int i = 0; i < fileLength; i++)
				buffer2[i] = ( char )buffer[ i ];

			return new string( buffer2 );
		}

			/// <exception cref="ParseFailedException"> Thrown at end of source, just like all other token readers </exception>
		public override char readChar() {
			if( index >= length ) {
				throw new ParseFailedException( "Unexpected end of source" );
			}
			return str[ index++ ];
		}

		public override void mark() {
			markStack.Add( new CInteger( index ) );
		}

		/// <summary>
		/// Marks are restored last-in first-out. releaseMark drops the newest mark without moving
		/// the cursor, so every mark must be matched by one revert or release.
		/// </summary>
		public override void revertMark() {
			int n = markStack.Count;
			CInteger integer = ( CInteger )markStack[ n - 1 ];
			index = integer.intValue();
			markStack.RemoveAt( n-1 );
		}

		public override void releaseMark() {
			int n = markStack.Count;
			markStack.RemoveAt( n-1 );
		}

		/// <summary>
		/// Unlike readChar, reaching the end gives '\0' here instead of throwing, and the cursor
		/// does not move.
		/// </summary>
		public override char peekChar() {
			if( index >= length ) {
				return (char)0;
			}
			return str[ index ];
		}

		/// <summary>
		/// The cursor stops at the start of the terminator, not after it: with "abc;de" at index 0,
		/// readUntil(";") returns "abc" and leaves the index at 3.
		/// </summary>
		public override string readUntil( string terminationString ) {
			int idx = str.IndexOf( terminationString, index );
			if( idx < 0 ) {
				return null;
			} else {
				string r = str.Substring( index, idx - index );
				index = idx;
				return r;
			}
		}

        class StringMarker : SourceMarker
        {
            internal int markIndex;

            internal StringMarker(int index)
            {
                markIndex = index;
            }
        }

        public override SourceMarker begin()
        {
            return new StringMarker(index);
        }

        class StringExcerpt : SourceExcerpt
        {
            private StringSourceInput owner;
            internal int startIndex;
            internal int stopIndex;

            internal StringExcerpt(StringSourceInput owner, int startIndex, int stopIndex)
            {
                this.owner = owner;
                this.startIndex = startIndex;
                this.stopIndex = stopIndex;
            }


            public override string ToString()
            {
                return owner.str.Substring(startIndex, stopIndex - startIndex);
            }
        }

        /// <summary>
        /// The excerpt spans from the marker's index up to the current cursor: a marker at 2 with
        /// the index at 5 yields the characters at 2, 3 and 4.
        /// </summary>
        public override SourceExcerpt end(SourceMarker from)
        {
            StringMarker smarker = (StringMarker)from;
            return new StringExcerpt(this, smarker.markIndex, index);
        }
	}
}
