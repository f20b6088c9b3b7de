/*
 * Declares an internal attribute that accepts one string argument and discards it.
 */
using System;

namespace NetMemProfilerConsole
{
	internal class AssemblyInfoAttribute : Attribute
	{
		public AssemblyInfoAttribute(string str)
		{
		}
	}
}
