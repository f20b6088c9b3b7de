using System;

namespace GaltaVan.Util
{
    /// <summary>
    /// Embodies either a string or rtf string.
    /// </summary>
    [Serializable()]
    public struct RichString
    {
        /// <summary>
        /// Empty and default(RichString) have a null string and IsRtf false, so IsNull is true for
        /// them.
        /// </summary>
        bool m_isRtf;
        string m_str;

		/// <summary>
		/// Empty rich string.
		/// </summary>
		public readonly static RichString Empty = new RichString();

        /// <summary>
        /// Private, so callers must state the format through Plain or Rtf.
        /// </summary>
        private RichString(string str, bool isRtf)
        {
            m_str = str;
            m_isRtf = isRtf;
        }

        /// <summary>
        /// Creates a new RichString from the specified string (non-RTF string).
        /// </summary>
        /// <param name="str">Non-RFT string data.</param>
        /// <returns>A new rich string.</returns>
        public static RichString Plain(string str)
        {
            return new RichString(str, false);
        }

        /// <summary>
        /// Creates a new RichString from the specified string (RTF strings).
        /// </summary>
        /// <param name="rtfStr">RFT string data.</param>
        /// <returns>A new rich string.</returns>
        public static RichString Rtf(string rtfStr)
        {
            return new RichString(rtfStr, true);
        }

        /// <summary>
        /// Gets if the string represents RTF data.
        /// </summary>
        public bool IsRtf
        {
            get { return m_isRtf; }
        }

        /// <summary>
        /// The string data.
        /// </summary>
        public string Text
        {
            get { return m_str; }
        }

        /// <summary>
        /// Gets if the string is null.
        /// </summary>
        public bool IsNull
        {
            // Null is distinct from an empty string: Plain("") gives IsNull false and Text "".
            get { return m_str == null; }
        }
	}
}
