using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using A;
using Microsoft.Win32;

namespace GaltaVan.Profiler
{
    /// <summary>
    /// The folders the profiler reads from and writes to: its installation, its native parts,
    /// the user's application data, logs, symbols and the debugging tools. Init sets the
    /// installation and data folders; /basepath, /callbackbasepath and /appdatapath override
    /// them. The folders that the user chooses are kept in the product's registry key.
    /// </summary>
    public static class ProfilerFolders
    {
        private const string ProductFolder = "GaltaVan\\MemProfiler5";
        private const string FoldersKey = "Software\\GaltaVan\\MemProfiler5\\Folders";
        private const string DataAccessFilesKey = FoldersKey + "\\DataAccessFiles";

        private static string basePath;
        private static string nativeBasePath;
        private static string appDataPath;
        private static string executablePath;

        /// <summary>
        /// Sets the folders from the profiler's assembly and the command line. Null args give the
        /// default folders.
        /// </summary>
        public static void Init(string[] args, Assembly profilerAssembly)
        {
            ProfilerCommandLine commandLine = new ProfilerCommandLine(args);
            executablePath = profilerAssembly.Location;
            basePath = commandLine.GetValue(ProfilerArgument.BasePath) as string;
            if (string.IsNullOrEmpty(basePath))
                basePath = Path.GetDirectoryName(executablePath);
            nativeBasePath = commandLine.GetValue(ProfilerArgument.CallbackBasePath) as string;
            appDataPath = commandLine.GetValue(ProfilerArgument.AppDataPath) as string;
        }

        public static string ExecutablePath
        {
            get { return executablePath ?? Assembly.GetExecutingAssembly().Location; }
        }

        public static string GetProfilerBasePath()
        {
            return basePath ?? Path.GetDirectoryName(ExecutablePath);
        }

        /// <summary>
        /// The folder of the native parts built for the bitness of this process.
        /// </summary>
        public static string GetNativeBasePath()
        {
            return GetNativeBasePath(IntPtr.Size == 8);
        }

        public static string GetNativeBasePath(bool use64Bit)
        {
            string root = nativeBasePath;
            if (string.IsNullOrEmpty(root))
                root = GetProfilerBasePath();
            return Path.Combine(root, use64Bit ? "x64" : "x86");
        }

        /// <summary>
        /// The roaming data folder; /appdatapath replaces it.
        /// </summary>
        public static string ApplicationDataFolder
        {
            get
            {
                if (!string.IsNullOrEmpty(appDataPath))
                    return EnsureFolder(appDataPath);
                return EnsureFolder(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ProductFolder));
            }
        }

        public static string LocalApplicationDataFolder
        {
            get
            {
                if (!string.IsNullOrEmpty(appDataPath))
                    return EnsureFolder(Path.Combine(appDataPath, "Local"));
                return EnsureFolder(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), ProductFolder));
            }
        }

        /// <summary>
        /// The local data folder of this version, then the one of the version before it, so
        /// that stored layouts are found after an upgrade.
        /// </summary>
        public static string[] LocalApplicationDataFolders
        {
            get
            {
                return new string[]
                {
                    LocalApplicationDataFolder,
                    Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "GaltaVan\\MemProfiler4")
                };
            }
        }

        /// <summary>
        /// Data that the profiler keeps for itself, such as grid layouts.
        /// </summary>
        public static string InternalApplicationDataFolder
        {
            get { return EnsureFolder(Path.Combine(LocalApplicationDataFolder, "Internal")); }
        }

        public static string LogPath
        {
            get { return Path.Combine(ApplicationDataFolder, "Logs"); }
        }

        public static string VisualStudioExtensionsFolder
        {
            get { return ReadString("VisualStudioExtensionsFolder", null); }
        }

        public static string VisualStudioPackagesFolder
        {
            get { return ReadString("VisualStudioPackagesFolder", null); }
        }

        public static bool UseMicrosoftSymbolStore
        {
            get { return ReadString("UseMicrosoftSymbolStore", "0") == "1"; }
            set { WriteString("UseMicrosoftSymbolStore", value ? "1" : "0"); }
        }

        public static string SymbolStoreCacheFolder
        {
            get { return ReadString("SymbolStoreCacheFolder", null) ?? Path.Combine(LocalApplicationDataFolder, "Symbols"); }
            set { WriteString("SymbolStoreCacheFolder", value); }
        }

        public static string[] GetAdditionaSymbolFolders()
        {
            string folders = ReadString("AdditionalSymbolFolders", "");
            return folders.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
        }

        public static void SetAdditionalSymbolFolders(string[] folders)
        {
            WriteString("AdditionalSymbolFolders", string.Join(";", folders ?? new string[0]));
        }

        /// <summary>
        /// Whether the runtime's data access library may be fetched from Microsoft's symbol
        /// store; null until the user has answered.
        /// </summary>
        public static bool? AllowDacMicrosoftSymbolStore
        {
            get
            {
                string value = ReadString("AllowDacMicrosoftSymbolStore", null);
                return value == null ? (bool?)null : value == "1";
            }
            set { WriteString("AllowDacMicrosoftSymbolStore", value == null ? null : (value.Value ? "1" : "0")); }
        }

        /// <summary>
        /// Data access library files chosen by the user, by runtime version.
        /// </summary>
        public static IDictionary<string, string> SpecifiedDataAccessFiles
        {
            get
            {
                Dictionary<string, string> files = new Dictionary<string, string>();
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(DataAccessFilesKey))
                {
                    if (key != null)
                    {
                        foreach (string name in key.GetValueNames())
                            files[name] = key.GetValue(name) as string;
                    }
                }
                return files;
            }
        }

        public static void SetSpecifiedDataAccessFile(string runtimeVersion, string filePath)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(DataAccessFilesKey))
            {
                if (string.IsNullOrEmpty(filePath))
                    key.DeleteValue(runtimeVersion, false);
                else
                    key.SetValue(runtimeVersion, filePath);
            }
        }

        public static string SpecifiedDataAccessFile
        {
            get { return ReadString("SpecifiedDataAccessFile", ""); }
        }

        public static string SosFile
        {
            get { return ReadString("SosFile", ""); }
        }

        /// <summary>
        /// The folder of the 32-bit Debugging Tools for Windows.
        /// </summary>
        public static string DbgEngFolder
        {
            get { return ReadString("DbgEngFolder", ""); }
            set { WriteString("DbgEngFolder", value); }
        }

        public static string DbgEng64Folder
        {
            get { return ReadString("DbgEng64Folder", ""); }
            set { WriteString("DbgEng64Folder", value); }
        }

        /// <summary>
        /// The installed development web servers, at most one per version. They are installed
        /// with Visual Studio under Common Files\Microsoft Shared\DevServer\&lt;VS version&gt;.
        /// </summary>
        public static WebDevServerLocation[] LocateWebDevServers()
        {
            string devServerFolder = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFilesX86),
                "Microsoft Shared\\DevServer");
            var found = new List<WebDevServerLocation>();
            if (FindFile(devServerFolder, "WebDev.WebServer20.exe") || FindFile(devServerFolder, "WebDev.WebServer.exe"))
                found.Add(new WebDevServerLocation(WebDevVersion.Version2));
            if (FindFile(devServerFolder, "WebDev.WebServer40.exe"))
                found.Add(new WebDevServerLocation(WebDevVersion.Version4));
            return found.ToArray();
        }

        /// <summary>
        /// The definition files matching <paramref name="searchPattern"/> (DefinitionFolders.ProfilerAndApplicationData): those shipped
        /// in the profiler's folder, then the user's in the application data folder.
        /// </summary>
        internal static string[] GetDefinitionFiles(string searchPattern, DefinitionFolders folders)
        {
            var files = new List<string>();
            foreach (string folder in new[] { GetProfilerBasePath(), ApplicationDataFolder })
            {
                if (Directory.Exists(folder))
                    files.AddRange(Directory.GetFiles(folder, searchPattern));
            }
            return files.ToArray();
        }

        private static bool FindFile(string folder, string fileName)
        {
            return Directory.Exists(folder)
                && Directory.GetFiles(folder, fileName, SearchOption.AllDirectories).Length > 0;
        }

        private static string EnsureFolder(string folder)
        {
            if (!Directory.Exists(folder))
                Directory.CreateDirectory(folder);
            return folder;
        }

        private static string ReadString(string name, string defaultValue)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(FoldersKey))
            {
                return key?.GetValue(name) as string ?? defaultValue;
            }
        }

        private static void WriteString(string name, string value)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(FoldersKey))
            {
                if (value == null)
                    key.DeleteValue(name, false);
                else
                    key.SetValue(name, value);
            }
        }
    }
}
