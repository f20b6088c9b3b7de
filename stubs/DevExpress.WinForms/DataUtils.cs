// Stand-in for DevExpress.Data.Utils and DevExpress.Data.Extensions: SafeProcess starts a document, link or
// program as the shell does, swallowing the errors a failed start gives; the extension class holds the small
// collection helpers the project's view models may call (none are called yet: it makes the using resolve);
// WeakEventHandler is the weak event handler type that project fields are declared with.
using System;
using System.Diagnostics;

namespace DevExpress.Data.Utils
{
	public static class SafeProcess
	{
		/// <summary>Starts fileName (a link, document or program) with the arguments in the working directory; false when it can't be started.</summary>
		public static bool Start(string fileName, string arguments, string workingDirectory)
		{
			try
			{
				ProcessStartInfo info = new ProcessStartInfo(fileName, arguments ?? "") { UseShellExecute = true };
				if (!string.IsNullOrEmpty(workingDirectory))
					info.WorkingDirectory = workingDirectory;
				Process.Start(info);
				return true;
			}
			catch (System.ComponentModel.Win32Exception) { return false; }
			catch (InvalidOperationException) { return false; }
		}
		public static bool Start(string fileName) { return Start(fileName, null, null); }
	}

	/// <summary>An event handler that holds its owner weakly; the project only declares fields of this type.</summary>
	public class WeakEventHandler<TOwner, TEventArgs, THandler> where TOwner : class
	{
	}
}

namespace DevExpress.Data.Extensions
{
	public static class EnumerableExtensions { }
}
