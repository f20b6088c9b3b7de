namespace GaltaVan {
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Diagnostics;
    using System.DirectoryServices;
    using System.Globalization;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.ServiceProcess;
    using System.Text;
    using System.Xml.XPath;
    using Microsoft.Web.RuntimeStatus;
    using Microsoft.Win32;

    using GaltaVan.WinInterop.User;

    #region Public Classes

    /// <summary>
    /// Helper class for IIS Express.
    /// </summary>
    public static class IISExpressHelper {
        #region Private Static Properties

        /// <summary>
        /// Registry path of the IIS Express 7.5 install key, switched on the bitness of this
        /// process rather than of the OS.
        /// </summary>
        static string S {
            get {
                if (!GaltaVan.Diagnostics.ProcessInfo.IsCurrent64BitProcess)
                    return "Software\\Microsoft\\IISExpress\\7.5";
                else
                    return "Software\\Wow6432Node\\Microsoft\\IISExpress\\7.5";
            }
        }


        #endregion

        #region Public Static Properties

        /// <summary>
        /// Gets whether IIS Express is installed.
        /// </summary>
        public static bool IsIISExpressInstalled {
            get {
                // An empty string from GetIISExpressPath means no usable install path was found,
                // so this reads the registry on every call.
                return !String.IsNullOrEmpty(GetIISExpressPath());
            }
        }

        #endregion

        #region Public Static Methods

        /// <summary>
        /// Gets the path to the executable for IIS Express.
        /// </summary>
        /// <returns></returns>
        public static string GetIISExpressPath() {
            // Look for the registry key with the IIS installation path for IIS Express.
            using (RegistryKey regKey = Registry.LocalMachine.OpenSubKey(S)) {
                if (regKey != null) {
                    string installPath = regKey.GetValue("InstallPath") as string;
                    if (!String.IsNullOrEmpty(installPath)) {
                        string iisExpressPath = Path.Combine(installPath, "iisexpress.exe");
                        return iisExpressPath;
                    }
                }
            }
            // Returns an empty string, never null, when the key or its InstallPath value is
            // missing; callers test with String.IsNullOrEmpty.
            return "";
        }

        /// <summary>
        /// Creates arguments for IIS Express to start a web site. 
        /// </summary>
        /// <param name="siteName">The name of the site, as defined in the IIS Express applicationHost.config file.</param>
        /// <param name="port">The port number to use. This must match the port number in the site definition.</param>
        /// <returns></returns>
        public static string BuildIISArguments(string siteName, int port) {
            // The port is accepted but not used: the site is selected by name only, so the port
            // has to match the site definition. The name is wrapped in quotes so names with spaces
            // stay a single argument.
            return @"""/site:" + siteName + @"""";
        }

        /// <summary>
        /// Tries to kill IIS Express processes using the specified port.
        /// </summary>
        /// <example>IISExpress may remain running when process tree has been terminated.</example> 
        /// <param name="portNo"></param>
        public static void KillIISExpressUsingPort(int portNo) {
            // Best-effort cleanup: every non-fatal and fatal exception alike is swallowed, so
            // callers cannot tell whether any process was stopped.
            try {
                KillIISExpressWorkerProcessesUsingPort(portNo);
            } catch (Exception) {
            }
        }

        /// <summary>
        /// Enumerates all IIS Express sites for the current user.
        /// </summary>
        /// <returns>An enumeration of all defined sites in IIS Express.</returns>
        static IEnumerable<IISExpressSite> GetSitesEnumerable() {
            if (IsIISExpressInstalled) {
                string documentsFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
                if (!string.IsNullOrEmpty(documentsFolder)) {
                    foreach (IISExpressSite site in GetSitesEnumerable(System.IO.Path.Combine(documentsFolder, "IISExpress\\config\\applicationhost.config")))
                        yield return site;
                }
            }
        }

        /// <summary>
        /// Enumerates the IIS Express sites defined in an applicationhost.config file.
        /// </summary>
        static IEnumerable<IISExpressSite> GetSitesEnumerable(string configPath) {
            // Lazy iterator: nothing is read until enumeration starts, and each enumeration
            // reloads the config file from disk.
            {
                XPathNavigator navigator = null;
                try {
                    {
                        if (File.Exists(configPath)) {
                            XPathDocument doc = new XPathDocument(configPath);
                            navigator = doc.CreateNavigator();
                        }
                    }

                } catch (Exception ex) {
                    // Non-fatal errors while loading the config leave navigator null, so the
                    // sequence is simply empty.
                    if (GaltaVan.Diagnostics.ExceptionManager.IsFatalException(ex))
                        throw;
                }

                if (navigator != null) {

                    foreach (XPathNavigator siteNav in
                        navigator.Select("/configuration/system.applicationHost/sites/site")) {

                        string app = siteNav.GetAttribute("name", "");
                        // wwwRoot is never filled in and is passed to the site as its BindingInfo,
                        // which is therefore always an empty string.
                        string wwwRoot = "";
                        List<string> bindingList = new List<string>();
                        List<int> ports = new List<int>();

                        // The application iterator is selected once and enumerated again for each
                        // binding.
                        XPathNodeIterator apps = siteNav.Select("application");
                        foreach (XPathNavigator bindingNav in
                            siteNav.Select("bindings/binding")) {
                            var portValue = ParseBindingPort(bindingNav.GetAttribute("bindingInformation", ""));
                            var protocol = bindingNav.GetAttribute("protocol", "");
                            // Bindings whose port cannot be parsed, or that have no protocol, are
                            // skipped entirely and add neither a port nor URLs.
                            if (portValue != null && !String.IsNullOrEmpty(protocol)) {
                                // A port is added once per binding, so two bindings on the same
                                // port give duplicate entries.
                                ports.Add(portValue.Value);
                                foreach (XPathNavigator appNav in apps) {

                                    string appPath = appNav.GetAttribute("path", "");
                                    // Application paths are normalized to start and end with "/",
                                    // so "" and "/" both give "/" and "app" gives "/app/".
                                    if (!appPath.StartsWith("/"))
                                        appPath = "/" + appPath;
                                    if (!appPath.EndsWith("/"))
                                        appPath = appPath + "/";

                                    bindingList.Add(protocol + "://localhost:" + portValue.Value.ToString(CultureInfo.InvariantCulture) + appPath);
                                }
                            }
                        }

                        // Sites without a name or without any usable binding are left out.
                        if (!String.IsNullOrEmpty(app) && bindingList.Count > 0 && ports.Count > 0) {
                            yield return new IISExpressSite(app, wwwRoot, ports, bindingList);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets all IIS Express sites for the current user.
        /// </summary>
        /// <returns></returns>
        public static IISExpressSite[] GetSites() {
            var bindingStrings = new List<IISExpressSite>();

            foreach (IISExpressSite bindings in GetSitesEnumerable())
                bindingStrings.Add(bindings);

            return bindingStrings.ToArray();
        }

        /// <summary>
        /// Gets the IIS Express sites defined in a specific config file.
        /// </summary>
        public static IISExpressSite[] GetSites(string configPath) {
            return new List<IISExpressSite>(GetSitesEnumerable(configPath)).ToArray();
        }

        /// <summary>
        /// Gets an IIS Express site with a specific name.
        /// </summary>
        /// <param name="siteName"></param>
        /// <returns></returns>
        public static IISExpressSite GetSite(string siteName) {
            foreach (IISExpressSite s in GetSitesEnumerable()) {
                // Names are compared ordinally and case-sensitively, and the first matching site
                // wins.
                if (s.Name == siteName) {
                    return s;
                }
            }

            return null;
        }

        #endregion

        /// <summary>
        /// The binding string is split on ':' and the second field is taken, so "*:8080:localhost"
        /// gives 8080. A string without a ':' or with a non-numeric second field gives null.
        /// </summary>
        static int? ParseBindingPort(string binding) {
            // Parse binding (currently we're only interested in the port number)
            var parts = binding.Split(':');
            if (parts.Length >= 2) {
                string portString = parts[1];
                int portNo;
                if (int.TryParse(portString, out portNo)) {
                    return portNo;
                }
            }
            return null;
        }

        static void KillIISExpressWorkerProcessesUsingPort(int portNo) {
            using (RuntimeStatusClient runtimeStatus = new RuntimeStatusClient()) {
                foreach (WorkerProcess p in runtimeStatus.GetAllWorkerProcesses()) {
                    foreach (string binding in p.RegisteredBindings) {
                        int? port = ParseBindingPort(binding);
                        // A null port never equals portNo, so unparseable bindings are ignored.
                        if (port == portNo) {
                            // Process is reference on the given port
                            // Kill it.
                            using (Process proc = Process.GetProcessById(p.ProcessId)) {
                                // Send close message to gracefully shutdown iisexpress.exe
                                CloseMainWindow(p.ProcessId);
                                // Waits one second for the posted WM_CLOSE to take effect before
                                // killing the process. A process bound to several matching
                                // bindings goes through this step again for each of them.
                                if (!proc.WaitForExit(1000)) {
                                    proc.Kill();
                                }
                            }
                        }
                    }
                    // Every worker process is disposed after its bindings have been checked,
                    // including ones that were not killed.
                    p.Dispose();
                }
            }
        }

        /// <summary>
        /// Walks the top-level windows in Z order and posts WM_CLOSE only to the first window owned
        /// by the process. If the process has no top-level window, nothing is sent.
        /// </summary>
        static void CloseMainWindow(int processID) {
            // Send close message to gracefully shutdown iisexpress.exe            
            try {
                for (IntPtr hWnd = UnsafeNativeMethods.GetTopWindow(IntPtr.Zero); hWnd != IntPtr.Zero; hWnd = UnsafeNativeMethods.GetWindow(hWnd, GetWindow_Cmd.GW_HWNDNEXT)) {
                    int windowPID;
                    UnsafeNativeMethods.GetWindowThreadProcessId(hWnd, out windowPID);

                    if (processID == windowPID) {
                        HandleRef hRef = new HandleRef(null, hWnd);
                        UnsafeNativeMethods.PostMessage(hRef, WindowMessage.WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
                        return;
                    }
                }
            } catch (System.ArgumentException) {
            }
        }

        #region Public Static Methods 

        /// <summary>
        /// Replaces all occurrences of the pattern in the original string with the replacement
        /// string using the comparison type.
        /// </summary>
        /// <param name="original">The original string.</param>
        /// <param name="pattern">The pattern to be replaced.</param>
        /// <param name="replacement">The replacement pattern.</param>
        /// <param name="comparisonType">The comparison type used to match the pattern with the
        /// original string.</param>
        /// <returns>A string with the replacements.</returns>
        public static string Replace(string original, string pattern, string replacement, StringComparison comparisonType) {
            // -1 selects the default initial capacity in the overload.
            return Replace(original, pattern, replacement, comparisonType, -1);
        }

        /// <summary>
        /// Replaces all occurrences of the pattern in the original string with the replacement
        /// string using the comparison type.
        /// </summary>
        /// <param name="original">The original string.</param>
        /// <param name="pattern">The pattern to be replaced.</param>
        /// <param name="replacement">The replacement pattern.</param>
        /// <param name="comparisonType">The comparison type used to match the pattern with the
        /// original string.</param>
        /// <param name="stringBuilderInitialSize">The initial size of the string builder used to build the result string.
        /// -1 means using default.</param>
        /// <returns>A string with the replacements.</returns>
        public static string Replace(string original,
                                           string pattern,
                                           string replacement,
                                           StringComparison comparisonType,
                                           int stringBuilderInitialSize) {
            if (original == null) {
                return null;
            }

            // With an empty pattern the loop could never advance past a match, so the original
            // string is returned unchanged.
            if (String.IsNullOrEmpty(pattern)) {
                return original;
            }

            int lenPattern = pattern.Length;
            int idxPattern = -1;
            int idxLast = 0;

            StringBuilder result = new
                                        StringBuilder(
                                            (stringBuilderInitialSize < 0) ? Math.Min(4096, original.Length) : stringBuilderInitialSize);

            while (true) {
                // The search starts one character past the end of the previous match, so matches
                // never overlap: "aaaa" with pattern "aa" has two matches.
                idxPattern = original.IndexOf(pattern, idxPattern + 1, comparisonType);
                if (idxPattern < 0) {
                    result.Append(original, idxLast, original.Length - idxLast);

                    break;
                }

                result.Append(original, idxLast, idxPattern - idxLast);
                result.Append(replacement);

                // Moves idxPattern to the last character of the match. The next search starts just
                // after it, and idxLast marks where the unmatched text resumes.
                idxPattern += (lenPattern - 1);
                idxLast = idxPattern + 1;
            }

            return result.ToString();
        }

        public static string ReplacePathVariables(string path) {
            string documentsFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);

            // Expands to <Documents>\My Web Sites.
            string iisExpressSitesDir = System.IO.Path.Combine(documentsFolder, @"My Web Sites");

            const string IIS_EXPRESS_SITE_PATH_VARIABLE = "%IIS_SITES_HOME%";
            // The variable is matched case-insensitively, so "%iis_sites_home%" is expanded as
            // well.
            string result = Replace(path, IIS_EXPRESS_SITE_PATH_VARIABLE, iisExpressSitesDir, StringComparison.InvariantCultureIgnoreCase);

            return result;
        }
        #endregion

    }

    /// <summary>
    /// Provides information about an IIS Express site.
    /// </summary>
    public class IISExpressSite
    {
        string name;
        string bindingInfo;
        ReadOnlyCollection<int> ports;
        ReadOnlyCollection<string> baseUrls;

        internal IISExpressSite(string name, string bindingInfo, ICollection<int> ports,
            ICollection<string> baseUrls)
        {
            this.name = name;
            this.bindingInfo = bindingInfo;
            // A site restored from settings by name alone has no ports or URLs yet.
            this.ports = ports != null ? GaltaVan.Collections.ArrayUtilities.AsReadOnlyCopy<int>(ports) : GaltaVan.Collections.ArrayUtilities<int>.EmptyCollection;
            this.baseUrls = baseUrls != null ? GaltaVan.Collections.ArrayUtilities.AsReadOnlyCopy<string>(baseUrls) : GaltaVan.Collections.ArrayUtilities<string>.EmptyCollection;
        }

        /// <summary>
        /// Gets the name of the site, as specified in the configuration.
        /// </summary>
        public string Name
        {
            get { return name; }
        }

        /// <summary>
        /// Filled from the value passed as bindingInfo, which GetSitesEnumerable always passes as
        /// an empty string.
        /// </summary>
        public string BindingInfo
        {
            get { return bindingInfo; }
        }

        /// <summary>
        /// Gets the ports used by the site. 
        /// </summary>
        public ReadOnlyCollection<int> Ports
        {
            get { return ports; }
        }

        /// <summary>
        /// Get the registered base urls for the applications of the site.
        /// </summary>
        public ReadOnlyCollection<string> BaseUrls
        {
            get { return baseUrls; }
        }

        public override string ToString()
        {
            return name;
        }
    }

    #endregion 
}
