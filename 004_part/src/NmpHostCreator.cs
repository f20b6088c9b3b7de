/*
 * Compiles NmpHostEntryPoint.cs with the runtime's csc.exe into a 32-bit host executable next to a
 * given .NET application. Main reads the app path and an optional "console" flag, and inspects the
 * app's entry point for reflection only to pick an apartment define. It returns the compiler's
 * exit code, or 1 on any exception.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

class NmpHostCreator {
    static int Main(string[] args) {
        try {
            string runtimeDir = RuntimeEnvironment.GetRuntimeDirectory();
            // args[0] is required; if it is missing, the exception is caught and Main returns 1.
            string appPath = args[0];
            bool consoleHost = args.Length > 1 && args[1].Equals("console", StringComparison.OrdinalIgnoreCase);
            string outDir = Path.GetDirectoryName(appPath);
            string exeName = Path.GetFileNameWithoutExtension(appPath);
            // For example, C:\a\App.exe yields C:\a\App.nmphost.exe.
            string exePath = Path.Combine(outDir, exeName + ".nmphost.exe");

            // CodeBase is a URI, so LocalPath converts it to a file path; csc runs in this
            // directory, so NmpHostEntryPoint.cs must sit beside this tool.
            var currentUri = new Uri(Assembly.GetExecutingAssembly().CodeBase, UriKind.Absolute);
            string currentDir = Path.GetDirectoryName(currentUri.LocalPath);

            var ap = ApartmentState.Unknown;

            // Reflection-only loads do not resolve dependencies on their own, so this handler
            // loads each requested reference by name and its attributes can then be read.
            AppDomain.CurrentDomain.ReflectionOnlyAssemblyResolve += CurrentDomain_ReflectionOnlyAssemblyResolve;
            Assembly appAssembly = Assembly.ReflectionOnlyLoadFrom(args[0]);

            var ep = appAssembly.EntryPoint;
            var cads = CustomAttributeData.GetCustomAttributes(ep);
            if (cads != null) {
                // The first STAThread or MTAThread attribute found decides; with neither, no
                // apartment define is passed.
                foreach (var cad in cads) {
                    string name = cad.Constructor.DeclaringType.Name;
                    if (name == "STAThreadAttribute") {
                        ap = ApartmentState.STA;
                        break;
                    } else if (name == "MTAThreadAttribute") {
                        ap = ApartmentState.MTA;
                        break;
                    }
                }
            }

            var argSb = new StringBuilder();
            argSb.Append(@"/platform:x86 ""/out:" + exePath + @"""");
            if (consoleHost) {
                argSb.Append(" /t:exe");
            } else {
                argSb.Append(" /t:winexe");
            }
            if (ap == ApartmentState.STA) {
                argSb.Append(" /d:STA");
            } else if (ap == ApartmentState.MTA) {
                argSb.Append(" /d:MTA");
            }
            argSb.Append(" /d:CLR2");
            argSb.Append(" NmpHostEntryPoint.cs");

            var psi = new ProcessStartInfo(Path.Combine(runtimeDir, "csc.exe"));
            psi.UseShellExecute = false;
            psi.Arguments = argSb.ToString();
            psi.CreateNoWindow = true;
            psi.RedirectStandardOutput = true;
            psi.RedirectStandardError = true;
            psi.WorkingDirectory = currentDir;

            using (var process = Process.Start(psi)) {
                // Both streams are drained before waiting, so a full pipe cannot stall the
                // compiler; the text itself is discarded.
                process.StandardOutput.ReadToEnd();
                process.StandardError.ReadToEnd();
                process.WaitForExit();
                return process.ExitCode;
            }
        } catch (Exception) {
        }
        return 1;
    }

    static Assembly CurrentDomain_ReflectionOnlyAssemblyResolve(object sender, ResolveEventArgs args) {
        return Assembly.ReflectionOnlyLoad(args.Name);
    }
}
