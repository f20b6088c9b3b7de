/*
 * Exception type pairing a message with its underlying cause.
 */
namespace L {
    using System;

    public class Yet : Exception{
        #region Internal constructors
        /// <summary>
        /// Internal, so only this assembly can create these.
        /// </summary>
        internal Yet(string msg, Exception innerEx) :
            base(msg, innerEx)
        { }

        #endregion
    }
}
