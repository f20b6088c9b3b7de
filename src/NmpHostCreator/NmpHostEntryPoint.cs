using System;
using System.IO;
using System.Reflection;

/// <summary>
/// The entry point of a host that NmpHostCreator compiles for a target application: "App.nmphost.exe"
/// runs "App.exe" from its own folder in this process, with the apartment that the target's entry
/// point asks for (STA or MTA, from /d:STA or /d:MTA) and the same arguments.
/// </summary>
static class NmpHostEntryPoint
{
#if STA
	[STAThread]
#elif MTA
	[MTAThread]
#endif
	static int Main(string[] args)
	{
		string hostPath = Assembly.GetExecutingAssembly().Location;
		string name = Path.GetFileName(hostPath);
		string appName = name.Substring(0, name.Length - ".nmphost.exe".Length) + ".exe";
		string appPath = Path.Combine(Path.GetDirectoryName(hostPath), appName);
		return AppDomain.CurrentDomain.ExecuteAssembly(appPath, args);
	}
}
