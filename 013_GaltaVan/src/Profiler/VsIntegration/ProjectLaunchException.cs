/*
 * Exception type with a message and an optional inner exception; both constructors just pass these
 * to the base Exception.
 */
using System;

namespace GaltaVan.Profiler.VsIntegration
{
    public class ProjectLaunchException : Exception
    {
        public ProjectLaunchException(string message)
            : base(message)
        {
        }

        public ProjectLaunchException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
