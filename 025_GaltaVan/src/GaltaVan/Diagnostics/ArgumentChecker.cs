/*
 * Guard helpers that return silently when a precondition holds and otherwise throw the matching
 * standard argument exception, passing argumentName as the parameter name, so each parameter can
 * be validated in one line.
 */
using System;
using System.Collections.Generic;

namespace GaltaVan.Diagnostics
{
    internal static class ArgumentChecker
    {
        internal static void NotNull(object value, string argumentName)
        {
            if (value == null) throw new ArgumentNullException(argumentName);
        }

        internal static void OutOfRange(bool outOfRange, string argumentName)
        {
            if (outOfRange) throw new ArgumentOutOfRangeException(argumentName);
        }

        /// <summary>
        /// Throws every time; for call sites that have already decided the value is out of range,
        /// such as a fall-through branch.
        /// </summary>
        internal static void OutOfRange(string argumentName)
        {
            throw new ArgumentOutOfRangeException(argumentName);
        }

        /// <summary>
        /// Null raises ArgumentNullException and a zero-length array raises ArgumentException, so
        /// callers can tell the two cases apart.
        /// </summary>
        internal static void NotNullOrEmtpty<T>(T[] value, string argumentName)
        {
            if (value == null) throw new ArgumentNullException(argumentName);
            if (value.Length == 0) throw new ArgumentException(argumentName + " should not be empty", argumentName);
        }

        internal static void NotNullOrEmpty<T>(ICollection<T> value, string argumentName)
        {
            if (value == null) throw new ArgumentNullException(argumentName);
            if (value.Count == 0) throw new ArgumentException(argumentName + " should not be empty", argumentName);
        }

        internal static void NotNullOrEmpty(string value, string argumentName)
        {
            if (value == null) throw new ArgumentNullException(argumentName);
            if (value.Length == 0) throw new ArgumentException(argumentName + " should not be empty", argumentName);
        }
    }
}
