/*
 * Exception type for internal errors, optionally carrying a message.
 */
using System;

namespace GaltaVan.Util
{
	public class InternalErrorException : ApplicationException
	{
		public InternalErrorException()
		{}

		public InternalErrorException(string message) : base(message)
		{}


	}
}
