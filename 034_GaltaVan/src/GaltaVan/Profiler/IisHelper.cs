using System;
using System.Management;
using System.Text.RegularExpressions;

namespace GaltaVan.Profiler
{
    /// <summary>
    /// Facts about the processes of Internet Information Services.
    /// </summary>
    internal static class IisHelper
    {
        private static readonly Regex AppPoolArgument = new Regex("-ap\\s+\"([^\"]*)\"|-ap\\s+(\\S+)", RegexOptions.IgnoreCase);

        /// <summary>
        /// The application pool that an IIS worker process (w3wp.exe) serves, as its command line
        /// names it ("-ap \"pool\""); null when it names none or can't be read.
        /// </summary>
        internal static string GetAppPoolName(int processId)
        {
            try
            {
                using (var searcher = new ManagementObjectSearcher("SELECT CommandLine FROM Win32_Process WHERE ProcessId = " + processId))
                {
                    foreach (ManagementBaseObject process in searcher.Get())
                    {
                        var commandLine = process["CommandLine"] as string;
                        Match match = commandLine != null ? AppPoolArgument.Match(commandLine) : Match.Empty;
                        if (match.Success)
                            return match.Groups[1].Success ? match.Groups[1].Value : match.Groups[2].Value;
                    }
                }
            }
            catch (Exception ex) when (ex is ManagementException || ex is System.Runtime.InteropServices.COMException
                || ex is PlatformNotSupportedException || ex is NotImplementedException || ex is TypeInitializationException)
            {
            }
            return null;
        }
    }
}
