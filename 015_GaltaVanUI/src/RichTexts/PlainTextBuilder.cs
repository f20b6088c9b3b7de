namespace GaltaVan.UI.RichTexts
{
    /// <summary>
    /// Represents a resizable buffer of text.
    /// </summary>
    /// <remarks>
    /// This class can be important for performance, because is allows for binary
    /// copy operations instead of string concatenations.
    /// </remarks>
	internal sealed class PlainTextBuilder
	{
        /// <summary>
        /// Capacity is text.Length and the used part is the first length characters. Characters
        /// past length are stale and are never cleared.
        /// </summary>
        private char[] text;
        private int length;
        /// <summary>
        /// A scratch buffer reused by GetString to avoid allocating on every call. It only grows,
        /// so the object is not thread-safe.
        /// </summary>
        private char[] tmpCharArray = new char[100];

        /// <summary>
        /// Initialises a new instance of the <see cref="PlainTextBuilder"/> class.
        /// </summary>
        public PlainTextBuilder()
        {
            this.text = new char[100];
        }

        /// <summary>
        /// Inserts character text into this instance.
        /// </summary>
        /// <param name="index">The zero-based character position at which to insert this text.</param>
        /// <param name="ch">The character to insert.</param>
        public void Insert( int index, char ch )
        {
            // On growth the old text is copied around the insertion point in one pass into the new
            // array, so no extra shift is needed. Capacity grows by 100 beyond the need; for
            // example, 100 full characters plus one insert gives 201.
            if ( length + 1 > text.Length )
            {
                char[] newChars = new char[length + 1 + 100];
                System.Array.Copy( this.text, 0, newChars, 0, index );
                newChars[index] = ch;
                System.Array.Copy( this.text, index, newChars, index + 1, length - index );
                this.text = newChars;
            }
            else
            {
                // Array.Copy handles overlapping ranges within the same array correctly, so the
                // tail can be shifted right in place.
                System.Array.Copy( this.text, index, this.text, index + 1, length - index );
                this.text[index] = ch;
            }
            ++length;
        }

        /// <summary>
        /// Inserts character text into this instance.
        /// </summary>
        /// <param name="dstIndex">The zero-based character position at which to insert this text.</param>
        /// <param name="srcText">The <see cref="PlainTextBuilder"/> to insert.</param>
        /// <param name="srcIndex">The zero-based character position in <paramref name="srcText"/> at which to start inserting.</param>
        /// <param name="count">The number of characters to insert.</param>
        /// <exception cref="System.ArgumentOutOfRangeException">
        /// <para><paramref name="dstIndex"/> + <paramref name="count"/> is greater than the capacity of this instance.</para>
        /// </exception>
        public void Insert( int dstIndex, PlainTextBuilder srcText, int srcIndex, int count)
        {
            // Grows the array, then leaves a gap of count characters at dstIndex for the source
            // copy below.
            if ( length + count > text.Length )
            {
                char[] newChars = new char[length + count + 100];
                System.Array.Copy( this.text, 0, newChars, 0, dstIndex );
                System.Array.Copy( this.text, dstIndex, newChars, dstIndex + count, length-dstIndex );
                this.text = newChars;
            }
            else
            {
                System.Array.Copy( this.text, dstIndex, this.text, dstIndex + count, length-dstIndex );
            }
            // If srcText is this same instance and the source range lies after dstIndex, it has
            // already been shifted by the gap, so the copied characters can differ from the
            // original range.
            System.Array.Copy( srcText.text, srcIndex, this.text, dstIndex, count );
            length += count;
        }

        /// <summary>
        /// Appends characters in the specified string to this instance.
        /// </summary>
        /// <param name="str">The string containing characters to append.</param>
        /// <param name="startIndex">The starting zero-based position from which to append characters from str.</param>
        /// <param name="count">The number of characters to append.</param>
        public void Append( string str, int startIndex, int count )
        {
            // Grows by count plus 100, so appends of up to 100 more characters need no further
            // reallocation.
            if ( length + count > text.Length )
            {
                char[] newChars = new char[length + count + 100];
                System.Array.Copy( this.text, 0, newChars, 0, length );
                this.text = newChars;
            }
            // String.CopyTo throws if startIndex plus count goes past the end of str. This happens
            // after the buffer may already have grown, but length is not changed.
            str.CopyTo( startIndex, this.text, length, count );
            this.length += count;
        }

        /// <summary>
        /// Appends character to this instance.
        /// </summary>
        /// <param name="ch">The character to append.</param>
        public void Append( char ch )
        {
            if ( length + 1 > text.Length )
            {
                char[] newChars = new char[length + 1 + 100];
                System.Array.Copy( this.text, 0, newChars, 0, length );
                this.text = newChars;
            }
            this.text[length++] = ch;
        }

        /// <summary>
        /// Deletes the specified amount of characters starting at the specified index.
        /// </summary>
        /// <param name="index">The starting position of the deletion.</param>
        /// <param name="nChars">The number of characters to delete.</param>
        /// <exception cref="System.ArgumentOutOfRangeException">
        /// <para><paramref name="index"/> + <paramref name="nChars"/> is greater than the capacity of this instance.</para>
        /// </exception>
        public void Delete( int index, int nChars )
        {
            // Shifts the tail left over the deleted range. The characters left past the new length
            // are stale but unreachable. Index plus nChars beyond length gives a negative count
            // and Array.Copy throws.
            System.Array.Copy( this.text, index + nChars, this.text, index, length - index - nChars );
            length -= nChars;
        }

        /// <summary>
        /// Reports the zero-based index of the first occurrence of a character from a specified array within
        /// a subset of this instance.
        /// </summary>
        /// <param name="chars">An array containing zero or more characters to seek.</param>
        /// <param name="startIndex">The search starting position.</param>
        /// <param name="endIndex">The search end position.</param>
        /// <returns>The zero-based index position of the first occurrence of a character from <paramref name="chars"/>
        /// if one of those character is found; otherwise, -1 if no characters are found.</returns>
        public int IndexOf( char[] chars, int startIndex, int endIndex )
        {
            // endIndex is exclusive and not checked against length, so the search can read stale
            // characters past Length, up to the capacity.
            for ( int i = startIndex; i < endIndex; ++i )
            {
                char ch = this.text[i];
                for ( int j = 0; j < chars.Length; ++j )
                {
                    if ( chars[j] == ch )
                        return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Reports the zero-based index of the first occurrence of a specified character within this instance.
        /// </summary>
        /// <param name="ch">An character to seek.</param>
        /// <param name="startIndex">The search starting position.</param>
        /// <param name="endIndex">The search end position.</param>
        /// <returns>The zero-based index position of the first occurrence of ch
        /// if that character is found; otherwise, -1 if no characters are found.</returns>
        public int IndexOf( char ch, int startIndex, int endIndex )
        {
            for ( int i = startIndex; i < endIndex; ++i )
            {
                if ( this.text[i] == ch )
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Reports the zero-based index of the first occurrence of a character from a specified array within
        /// this instance.
        /// </summary>
        /// <param name="chars">An array containing zero or more characters to seek.</param>
        /// <param name="startIndex">The search starting position.</param>
        /// <returns>The zero-based index position of the first occurrence of a character from <paramref name="chars"/>
        /// if one of those character is found; otherwise, -1 if no characters are found.</returns>
        public int IndexOfAny( char[] chars, int startIndex )
        {
            // Bounded by length, unlike the overloads that take endIndex, so only live text is
            // searched.
            for ( int i = startIndex; i < length; ++i )
            {
                char ch = this.text[i];
                for ( int j = 0; j < chars.Length; ++j )
                {
                    if ( chars[j] == ch )
                        return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Reports the zero-based index of the first occurrence of a character from a specified array within
        /// this instance.
        /// </summary>
        /// <param name="chars">An array containing zero or more characters to seek.</param>
        /// <param name="startIndex">The search starting position.</param>
        /// <param name="endIndex">The search end position.</param>
        /// <returns>The zero-based index position of the first occurrence of a character from <paramref name="chars"/>
        /// if one of those character is found; otherwise, -1 if no characters are found.</returns>
        /// <exception cref="System.IndexOutOfRangeException">
        /// An accessor attempts access s character pass the end of this instance.
        /// </exception>
        public int IndexOfAny( char[] chars, int startIndex, int endIndex )
        {
            for ( int i = startIndex; i < endIndex; ++i )
            {
                char ch = this.text[i];
                for ( int j = 0; j < chars.Length; ++j )
                {                    
                    if ( chars[j] == ch )
                        return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Returns the character at the specified index from this instance.
        /// </summary>
        /// <param name="index">The index of the character to return. Indexing starts from zero.</param>
        /// <returns>A character at the specified index.</returns>
        /// <exception cref="System.IndexOutOfRangeException">
        /// An accessor attempts access s character pass the end of this instance.
        /// </exception>
        public char CharAt( int index )
        {
            // Only the capacity is checked, not Length, so an index between Length and the
            // capacity returns a stale character instead of throwing.
            return this.text[index];
        }

        /// <summary>
        /// Returns the character at the specified index from this instance.
        /// </summary>
        /// <param name="index">The index of the character to return. Indexing starts from zero.</param>
        /// <returns>A character at the specified index.</returns>
        /// <exception cref="System.IndexOutOfRangeException">
        /// An accessor attempts access s character pass the end of this instance.
        /// </exception>
        public char this[int index]
        {
            get { return this.text[index]; }
        }

        /// <summary>
        /// Creates a string representation of a subset of this instance.
        /// </summary>
        /// <param name="startIndex">The starting position of the substring in this instance.</param>
        /// <param name="endIndex">The end position of the substring in this instance.</param>
        /// <param name="removeChars">The characters to remove.</param>
        /// <param name="replaceChars">An array of characters to be replaced.</param>
        /// <param name="newChars">An array of replacement characters.</param>
        /// <param name="endAtChars">The string are terminated on this characters.</param>
        /// <returns>The resulting string.</returns>
        public string GetString( int startIndex, ref int endIndex, char[] removeChars, char[] replaceChars, char[] newChars, char[] endAtChars )
        {
            // The scratch buffer is sized for the full range, which is the most that can be
            // written, because characters are only removed or replaced, never added.
            int charCount = endIndex - startIndex;
            if ( this.tmpCharArray.Length < charCount )
                this.tmpCharArray = new char[charCount];

            int count = 0;

            int i;
            for ( i = startIndex; i < endIndex; ++i )
            {
                char ch = this.text[i];

                // A stop character ends the scan before it is added, so the stop character is
                // never part of the result.
                if ( endAtChars != null )
                {
                    bool keepEndAt = false;
                    for ( int j = 0; j < endAtChars.Length; ++j )
                    {
                        if ( endAtChars[j] == ch )
                        {
                            keepEndAt = true;
                            break;
                        }
                    }
                    if ( keepEndAt )
                        break;
                }

                // Removal is checked before replacement, so a character listed in both arrays is
                // removed.
                if ( removeChars != null )
                {
                    bool remove = false;
                    for ( int j = 0; j < removeChars.Length; ++j )
                    {
                        if ( removeChars[j] == ch )
                        {
                            remove = true;
                            break;
                        }
                    }
                    if ( remove )
                        continue;
                }

                if ( replaceChars != null )
                {
                    for ( int j = 0; j < replaceChars.Length; ++j )
                    {
                        if ( replaceChars[j] == ch )
                        {
                            // newChars must be at least as long as replaceChars; it is indexed in
                            // parallel and only the first match applies.
                            ch = newChars[j];
                            break;
                        }
                    }
                }

                this.tmpCharArray[count++] = ch;
            }
            // Reports where the scan stopped: the index of the stop character, or the original
            // endIndex if none was found. The caller can resume scanning from there.
            endIndex = i;
            return new string( this.tmpCharArray, 0, count );
        }
        
        /// <summary>
        /// Gets the current number of characters in this instance.
        /// </summary>
        public int Length
        {
            get { return this.length; }
        }
    }
}
