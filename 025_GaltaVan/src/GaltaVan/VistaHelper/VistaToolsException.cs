/*
 * Exception type derived from ApplicationException; its three internal constructors pass an
 * optional message and inner exception to the base, and it adds no members of its own.
 */
using System;
using System.Security.Permissions;
using System.Security;
using System.Windows.Interop;
using System.Windows;
using Microsoft.Win32.SafeHandles;

namespace GaltaVan.VistaHelper
{
    class VistaToolsException : ApplicationException
    {
        internal VistaToolsException()
        {
        }
        internal VistaToolsException(string message)
            : base(message)
        {
        }
        internal VistaToolsException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }

}
