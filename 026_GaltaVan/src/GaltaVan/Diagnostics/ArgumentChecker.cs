/*
 * Guard helpers for method arguments: each one either returns quietly or throws a standard
 * argument exception carrying the given argument name. Null is always tested before emptiness. A
 * null array, collection or string raises ArgumentNullException, while an empty one raises
 * ArgumentException with the message "<name> should not be empty".
 */
namespace GaltaVan.Diagnostics
{
	using System;
    using System.Collections;
    using System.Collections.Generic;

    /// <summary>
    /// Defines functions for validating parameters in a method.
    /// </summary>
    internal static class ArgumentChecker
    {
        internal static void NotNull(object value, string argumentName)
        {
            if (value == null)
            {
                throw new ArgumentNullException(argumentName);
            }
        }

        /// <summary>
        /// Takes a null test the caller has already evaluated. A true value throws exactly as the
        /// object overload does.
        /// </summary>
        internal static void NotNull(bool isNull, string argumentName)
        {
            if (isNull)
            {
                throw new ArgumentNullException(argumentName);
            }
        }

		internal static void OutOfRange(bool outOfRange, string argumentName)
		{
			if (outOfRange)
			{
				throw new ArgumentOutOfRangeException(argumentName);
			}
		}

		/// <summary>
		/// Throws unconditionally; the caller has already decided that the value is out of range.
		/// </summary>
		internal static void OutOfRange(string argumentName)
		{
			throw new ArgumentOutOfRangeException(argumentName);
		}

        internal static void NotNullOrEmtpty<T>(T[] value, string argumentName)
        {
            if (value == null)
            {
                throw new ArgumentNullException(argumentName);
            }
            if (value.Length == 0)
            {
                throw new ArgumentException(argumentName + " should not be empty", argumentName);
            }
        }

		internal static void NotNullOrEmpty<T>(ICollection<T> value, string argumentName)
		{
			if (value == null)
			{
				throw new ArgumentNullException(argumentName);
			}
			if (value.Count == 0)
			{
				throw new ArgumentException(argumentName + " should not be empty", argumentName);
			}
		}

		internal static void NotNullOrEmpty(String value, string argumentName)
		{
			if (value == null)
			{
				throw new ArgumentNullException(argumentName);
			}
			if (value.Length == 0)
			{
				throw new ArgumentException(argumentName + " should not be empty", argumentName);
			}
		}
	}
}
