using System;

namespace GaltaVan.Util.Trees
{
	/// <summary>
	/// Exception thrown if an action that would violate tree consistency is attempted.
	/// </summary>
	public class IllegalTreeActionException : ApplicationException
	{
		public IllegalTreeActionException() 
		{
		}

		public IllegalTreeActionException( string str ) : base(str)
		{
		}
	}
}
