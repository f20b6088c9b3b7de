using System;

namespace SharedPresentation
{
    /// <summary>
    /// Program-specific exception that can wrap an inner exception.
    /// </summary>
    internal sealed class WrappedException2 : System.Exception
    {
        /// <summary>
        /// Message only; InnerException stays null.
        /// </summary>
        internal WrappedException2(string msg)
            : base(msg)
        {

        }

        /// <summary>
        /// Keeps the original failure reachable through InnerException.
        /// </summary>
        internal WrappedException2(string msg, Exception inner)
            : base(msg, inner)
        {

        }
    }
}
