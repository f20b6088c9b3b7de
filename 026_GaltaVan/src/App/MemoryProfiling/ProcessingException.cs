/*
 * Exception that wraps an inner exception with its own message.
 */
namespace App.MemoryProfiling {

    public class ProcessingException : System.Exception {

        /// <summary>
        /// Static, so one array shared by every instance; null until assigned.
        /// </summary>
        internal static byte[] DataBytes;
        internal ProcessingException(string message, System.Exception innerException) : base(message, innerException) { }
    }
}
