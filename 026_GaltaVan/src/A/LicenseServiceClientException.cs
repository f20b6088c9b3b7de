/*
 * An exception that carries a LicensingErrorCode, set by each constructor and readable but not
 * settable from outside.
 */
using System;
using GaltaVan.NetMemProfiler.LicensingService;

namespace A
{
    public class LicenseServiceClientException : System.Exception
    {
        /// <summary>
        /// With no message argument, the base exception's default message is used.
        /// </summary>
        public LicenseServiceClientException(LicensingErrorCode errorCode)
        {
            ErrorCode = errorCode;
        }
        public LicenseServiceClientException(LicensingErrorCode errorCode, string message) : base(message)
        {
            ErrorCode = errorCode;
        }

        public LicenseServiceClientException(LicensingErrorCode errorCode, string message, Exception innerException) : base(message, innerException)
        {
            ErrorCode = errorCode;
        }

        public LicensingErrorCode ErrorCode
        {
            get { return errorCode; }
            private set { errorCode = value; }
        }

        LicensingErrorCode errorCode;
    }
}
