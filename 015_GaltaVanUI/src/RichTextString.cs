using System;
using System.Windows.Forms;
using System.Runtime.Remoting;
using System.Drawing.Design;
using System.Windows;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

using GaltaVan;
using GaltaVan.UI.RichTexts;
using GaltaVan.Util;

namespace GaltaVan.UI
{
    /// <summary>
    /// A structure that provides methods for converting between RTF and plain text strings.
    /// </summary>
    [Serializable]
	public struct RichTextString
	{
		/// <summary>
		/// Exactly one of the two source flags is set on every constructed instance; only the
		/// default value (Empty) has both false and both strings null.
		/// </summary>
		private RichTextString(string text, bool sourceIsRtf)
		{
			this.sourceIsRtf = sourceIsRtf;
			sourceIsPlainText = !sourceIsRtf;
			// Only the source string is stored; the other form is converted lazily on first access
			// and then cached in the field.
			if (sourceIsRtf)
			{
				rtf = text;
				plainText = null;
			}
			else
			{
				plainText = text;
				rtf = null;
			}
		}
        
        /// <summary>
        /// Returns a new instance of the RichTextString class that uses the specified RTF string.
        /// </summary>
        /// <param name="rtfString">RTF string used by returned instance.</param>
        /// <returns>A new instance of the RichTextString class that uses the specified RTF string.</returns>
		public static RichTextString FromRtf(string rtfString)
		{
			return new RichTextString(rtfString, true);
		}
        
        /// <summary>
        /// Returns a new instance of the RichTextString class that uses the specified plain text string.
        /// </summary>
        /// <param name="plainTextString">Plain text string used by returned instance.</param>
        /// <returns>A new instance of the RichTextString class that uses the specified plain text string.</returns>
		public static RichTextString FromPlainText(string plainTextString)
		{
			return new RichTextString(plainTextString, false);
		}

        /// <summary>
        /// Returns a new instance of the RichTextString class that uses the specified RichString.
        /// </summary>
        /// <param name="richString">RichString used by returned instance.</param>
        /// <returns>A new instance of the RichTextString class that uses the specified RichString.</returns>
        public static RichTextString FromRichString(RichString richString)
        {
            // Null or empty rich strings collapse to Empty, so their source flags are both false
            // instead of reflecting the RichString format.
            if (string.IsNullOrEmpty(richString.Text))
                return RichTextString.Empty;

            return new RichTextString(richString.Text, richString.IsRtf);
        }

        /// <summary>
        /// Indicates whether the RTF string is used to source the RichTextString.
        /// </summary>
		public bool IsSourceRtf
		{
			get
			{
				return sourceIsRtf;
			}
		}

        /// <summary>
        /// Indicates whether the plain text string is used to source the RichTextString.
        /// </summary>
		public bool IsSourcePlainText
		{
			get
			{
				return sourceIsPlainText;
			}
		}

        /// <summary>
        /// Returns the rich text string. If an rich text string was not specified when the
        /// instance was created, the value is converted from the plain text string.
        /// </summary>
		public string Rtf
		{
			get
			{
				// Caching writes into this struct copy only; a copy read through a readonly field
				// or a boxed value converts again on each access.
				if (rtf == null && plainText != null)
				{
					rtf = RichText.convertPlainTextToRTF(plainText);
				}
				// Empty and default instances report an empty string rather than null.
				if (rtf == null)
				{
					return "";
				}
				return rtf;
			}
		}

        /// <summary>
        /// Returns the plain text string. If an plain text string was not specified when the
        /// instance was created, the value is converted from the rich text string.
        /// </summary>
		public string PlainText
		{
			get
			{
				// The same lazy, per-copy caching applies here as for Rtf.
				if (plainText == null && rtf != null)
				{
					plainText = RichText.convertRTFtoPlainText(rtf);
				}
				if (plainText == null)
				{
					return "";
				}
				return plainText;
			}
		}

        /// <summary>
        /// Returns a new RichString instance, created from the content of this instance.
        /// </summary>
        /// <returns>A new RichString instance.</returns>
        public RichString ToRichString()
        {
            // Uses the stored source string directly, so the default instance yields a RTF
            // RichString built from null.
            if (sourceIsPlainText)
            {
                return RichString.Plain(plainText); 
            }
            else
            {
                return RichString.Rtf(rtf);
            }
        }

        /// <summary>
        /// Indicates whether both the plain and rich text strings are null or empty.
        /// </summary>
		public bool IsEmpty
		{
			get
			{
				// Because conversions only fill the missing form, this stays true only for
				// instances that had no source text at all, such as Empty.
				return rtf == null && plainText == null;
			}
		}
        /// <summary>Compares two instances for equality.</summary>
        /// <returns>True if the <paramref name="x"/> and <paramref name="y"/> instances
        /// use the same text and has the same source format.</returns>
        /// <param name="x">First instance to compare.</param>
        /// <param name="y">Second instance to compare.</param>
		public static bool operator == (RichTextString x, RichTextString y)
		{
			bool ret;
			// Equality compares only the source text in its source format; a plain-text instance
			// never equals an RTF instance even if they render the same.
			if (x.sourceIsPlainText)
			{
				ret = y.sourceIsPlainText && x.plainText == y.plainText;
			}
			else
			{
				if (x.sourceIsRtf)
				{
					ret = y.sourceIsRtf && x.rtf == y.rtf;
				}
				else
				{
					// Neither flag set means the default value, which equals only another default
					// value.
					ret = !y.sourceIsPlainText && !y.sourceIsRtf;
				}
			}
			return ret;
		}

        /// <summary>Compares two instances for inequality.</summary>
        /// <returns>True if the <paramref name="x"/> and <paramref name="y"/> instances
        /// use different texts and/or have different source formats.</returns>
        /// <param name="x">First instance to compare.</param>
        /// <param name="y">Second instance to compare.</param>
        public static bool operator != (RichTextString x, RichTextString y)
		{
			return !(x == y);
		}

        /// <summary>Returns whether the specified object is equal to this one.</summary>
        public override bool Equals(object obj)
        {
            if (obj is RichTextString)
            {
                RichTextString value = (RichTextString)obj;
                return this == value;
            }

            return false;
        }

        /// <summary>Returns the hash code based on the text and source format.</summary>
        public override int GetHashCode()
        {
            // Hashes only the source string, matching the fields compared by the equality
            // operator.
            if (sourceIsPlainText)
                return plainText != null ? plainText.GetHashCode() : 0;

            return rtf != null ? rtf.GetHashCode() : 0;
        }

        /// <summary>
        /// An empty RichTextString instance.
        /// </summary>
        public static readonly RichTextString Empty;

        private string rtf;
        private string plainText;
        private bool sourceIsRtf;
        private bool sourceIsPlainText;
	}
}
