/*
 * An exception that carries a licensing error code alongside the usual message and optional inner
 * exception, letting a handler read the code instead of parsing text.
 */
using System;
using GaltaVan.NetMemProfiler.LicensingService;
namespace NetMemProfilerBase.Licensing
{
    public class LicensingException : Exception
    {
        private LicensingErrorCode errorCode;
        public LicensingErrorCode ErrorCode
        {
            get
            {
                return errorCode;
            }
            // Private, so the code is fixed once a constructor has assigned it.
            private set
            {
                errorCode = value;
            }
        }
        /// <summary>
        /// With no message given, the base Exception supplies its default text.
        /// </summary>
        public LicensingException(LicensingErrorCode inErrorCode)
        {
            ErrorCode = inErrorCode;
        }
        public LicensingException(LicensingErrorCode inErrorCode, string message) : base(message)
        {
            ErrorCode = inErrorCode;
        }
        public LicensingException(LicensingErrorCode inErrorCode, string message, Exception innerException) : base(message, innerException)
        {
            ErrorCode = inErrorCode;
        }
    }
}
