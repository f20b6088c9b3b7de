/*
 * An ApplicationException type for a duplicate command, with an optional message.
 */
namespace GaltaVan.UI
{
	using System;

	public class DuplicateCommandException : ApplicationException
	{
		public DuplicateCommandException()
		{
		}

		public DuplicateCommandException( string msg ) 
            : base( msg )
		{
		}
	}
}
