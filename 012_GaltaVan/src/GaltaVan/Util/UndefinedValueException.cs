/*
 * Exception type with an optional message that is passed to the base Exception.
 */
using System;

namespace GaltaVan.Util
{
	public class UndefinedValueException : Exception
	{
		public UndefinedValueException()
		{
		}

		public UndefinedValueException(String str) : base(str)
		{			
		}

	}
}
