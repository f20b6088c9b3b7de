using System;
using System.Reflection;

internal class TargetType
{
	private static void CallInjectedMethod()
	{
		try
		{
			// Any failure to load the assembly or find the type or method is swallowed, so the
			// caller never sees it.
			Assembly.LoadFrom("<Path>").GetType("<Type name>").GetMethod("<Method name>")
				.Invoke(null, null);
		}
		catch
		{
		}
	}

	private void TargetMethod()
	{
		CallInjectedMethod();
	}
}
