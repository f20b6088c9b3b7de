/*
 * Defines an internal ApplicationException subclass whose constructors only forward the message
 * and inner exception to the base class.
 */
namespace GaltaVan.VistaHelper
{
	using System;

	internal sealed class VistaToolsException : ApplicationException
	{
		internal VistaToolsException()
		{ }

		internal VistaToolsException( string message ) : base( message )
		{}

		internal VistaToolsException( string message, Exception inner ) : base( message, inner )
		{}

	}

}
