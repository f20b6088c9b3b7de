/*
 * Guards arguments by throwing ArgumentNullException, carrying the given parameter name, when a
 * value is null.
 */
using System;
namespace d
{
    internal static class ArgumentChecker
    {
	    internal static void CheckNotNull(object value, string paramName)
	    {
		    if (value == null)
		    {
			    throw new ArgumentNullException(paramName);
		    }
	    }
    }
}
