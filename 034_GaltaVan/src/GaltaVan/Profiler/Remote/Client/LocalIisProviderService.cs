using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.IO;
using System.Security.Principal;
using System.ServiceProcess;
using System.Threading.Tasks;

namespace GaltaVan.Profiler.Remote.Client
{
    /// <summary>
    /// The IIS provider of this machine, used when no remote agent is selected: IIS Express from
    /// its install and applicationhost.config, IIS from the IIS metabase and its service.
    /// </summary>
    class LocalIisProviderService : IIisProviderWrapper
    {
        /// <summary>
        /// Both flags may be set together.
        /// </summary>
        public Task<InstalledIisExpress> GetInstalledIisExpress()
        {
            return Task.Run(() =>
            {
                var installed = InstalledIisExpress.None;
                if (IISExpressHelper.IsIISExpressInstalled)
                    installed |= InstalledIisExpress.IisExpress32;
                // The 64-bit IIS Express is installed under the 64-bit Program Files folder.
                string programFiles64 = Environment.GetEnvironmentVariable("ProgramW6432");
                // On a 32-bit system the 64-bit flag is never set.
                if (Environment.Is64BitOperatingSystem && !string.IsNullOrEmpty(programFiles64)
                    && File.Exists(Path.Combine(programFiles64, "IIS Express\\iisexpress.exe")))
                    installed |= InstalledIisExpress.IisExpress64;
                return installed;
            });
        }

        public Task<IISExpressSite[]> GetDefaultIisExpressSites()
        {
            return Task.Run(() => IISExpressHelper.GetSites());
        }

        public Task<IISExpressSite[]> GetIisExpressSites(string configPath)
        {
            return Task.Run(() => IISExpressHelper.GetSites(configPath));
        }

        /// <summary>
        /// The base URLs of the virtual directories of each IIS web site, from its ServerBindings
        /// ("IP:port:host"); port 80 is left out.
        /// </summary>
        public Task<string[]> GetIisVirtualDirectories()
        {
            return Task.Run(() =>
            {
                var urls = new List<string>();
                // Errors from the IIS metabase surface through the returned task.
                using (var w3svc = new DirectoryEntry("IIS://localhost/w3svc"))
                {
                    foreach (DirectoryEntry site in w3svc.Children)
                    {
                        if (site.SchemaClassName != "IIsWebServer")
                            continue;
                        // Only the first binding of each site is used. Splitting into at most
                        // three parts keeps everything after the second ':' as the host.
                        string[] parts = ((string)site.Properties["ServerBindings"][0]).Split(new char[] { ':' }, 3);
                        string baseUrl = "http://" + (parts.Length > 2 && parts[2].Length > 0 ? parts[2] : parts[0].Length > 0 ? parts[0] : "localhost");
                        if (parts.Length > 1 && parts[1].Length > 0 && parts[1] != "80")
                            baseUrl += ":" + parts[1];
                        // The trailing slash lets virtual directory names be appended directly.
                        baseUrl += "/";
                        urls.Add(baseUrl);
                        // Only direct children of the site root are listed, not nested
                        // directories.
                        using (var root = new DirectoryEntry(site.Path + "/root"))
                        {
                            foreach (DirectoryEntry dir in root.Children)
                            {
                                if (dir.SchemaClassName == "IIsWebVirtualDir" || dir.SchemaClassName == "IIsWebDirectory")
                                    urls.Add(baseUrl + dir.Name + "/");
                            }
                        }
                    }
                }
                return urls.ToArray();
            });
        }

        public Task<string[]> GetIisAppPools()
        {
            return Task.Run(() =>
            {
                var pools = new List<string>();
                using (var appPools = new DirectoryEntry("IIS://localhost/W3SVC/AppPools"))
                {
                    foreach (DirectoryEntry pool in appPools.Children)
                        pools.Add(pool.Name);
                }
                return pools.ToArray();
            });
        }

        /// <summary>
        /// IIS counts as installed when its web service exists; using it needs administrator rights.
        /// </summary>
        public Task<IisState> GetIisState()
        {
            return Task.Run(() =>
            {
                try
                {
                    using (var service = new ServiceController("W3SVC"))
                    {
                        // Reading Status throws InvalidOperationException when the service does
                        // not exist. The value itself is not used.
                        var status = service.Status;
                    }
                }
                catch (InvalidOperationException)
                {
                    return IisState.NotInstalled;
                }

                // IsInRole uses the current token, so an unelevated process under UAC counts as
                // not an administrator.
                return new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator)
                    ? IisState.InstalledAndAdmin
                    : IisState.Installed;
            });
        }
    }
}
