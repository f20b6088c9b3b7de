using System;

namespace GaltaVan.UI.RichTexts
{
    /// <summary>
    /// Exception that may be thrown when a property value is not set when required.
    /// </summary>
    public class ValueNotSetException : ApplicationException
    {
        /// <summary>
        /// Builds the exception with the given message.
        /// </summary>
        public ValueNotSetException (string msg) : base (msg)
        {}

        public ValueNotSetException () : base ()
        {}
    }
}
