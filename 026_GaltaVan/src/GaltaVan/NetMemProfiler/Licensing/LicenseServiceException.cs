namespace GaltaVan.NetMemProfiler.Licensing
{
  using System;

  // An exception indicating that the license service could not be reached.
  internal class LicenseServiceException : Exception
  {
    internal LicenseServiceException( string message ) : base( message )
    {
    }

    internal LicenseServiceException( string message, Exception innerException ) : base( message, innerException )
    {
    }
  }
}
