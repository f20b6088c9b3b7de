/*
 * Exception that pairs a message with the exception that caused it.
 */
using System;
using DevExpress.XtraEditors;

namespace App.Inspector
{
    public class ChainedException : Exception
    {
        /// <summary>
        /// Internal, so only this assembly can create one.
        /// </summary>
        internal ChainedException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
