/*
 * Keeps profiler UI state in the current user's registry key Software\GaltaVan\MemProfiler4:
 * last-used folders, profiling types and flags, plus a list of recently profiled applications.
 * Every stored getter first calls EnsureRegistryValuesLoaded, which reads all values once into
 * static fields, fills missing folders with the Personal folder and loads the recent-application
 * list. Setters compare against the getter, update the field and write the value, either through
 * ProfilerRegistrySettingsProvider or straight to the key. The recent list is stored as three
 * parallel multi-string values, with empty entries swapped for EmptyRegValue on save and back on
 * load. Each StringHistory property returns a named history from StringHistory.GetHistoryOf.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using Microsoft.Win32;

using GaltaVan;
using GaltaVan.Diagnostics;
using GaltaVan.Profiler;
using GaltaVan.Util;

namespace GaltaVan.NetMemProfiler
{
	/// <summary>
	/// Settings accessor.
	/// </summary>
	public static class ProfilerHistories
	{
		public const Int32 RecentProfiledApplicationMenuItems = 5;

		#region Session dialogs

		private static string _lastSessionFileFolder;
		
		/// <summary>
		/// Gets or sets the last folder where a session file
		/// was saved or loaded.
		/// </summary>
		public static string LastSessionFileFolder
		{
			get
			{
				EnsureRegistryValuesLoaded();
				return _lastSessionFileFolder;
			}
			set
			{
				// Comparing against the property rather than the field forces the one-time load
				// first, so the loaded values never replace a value set here and an unchanged
				// value causes no write.
				if (value != LastSessionFileFolder)
				{
					_lastSessionFileFolder = value;
					ProfilerRegistrySettingsProvider.SetValue("LastSessionFileFolder", _lastSessionFileFolder);
				}
			}
		}

		private static string _lastDumpFileFolder;

		/// <summary>
		/// Gets or sets the last folder where a dump file
		/// was saved or loaded.
		/// </summary>
		public static string LastDumpFileFolder
		{
			get
			{
				EnsureRegistryValuesLoaded();
				return _lastDumpFileFolder;
			}
			set
			{
				if (value != LastDumpFileFolder)
				{
					_lastDumpFileFolder = value;
					ProfilerRegistrySettingsProvider.SetValue("LastDumpFileFolder", _lastDumpFileFolder);
				}
			}
		}

		#endregion

		#region Profiled applications

		private static ProfilingType _lastProfiledType;

		/// <summary>
		/// Gets or sets the last profiling type used to profile an application.
		/// </summary>
		public static ProfilingType LastProfiledAspType
		{
			get
			{
				EnsureRegistryValuesLoaded();
				return _lastProfiledType;
			}
			set
			{
				if (value != LastProfiledAspType)
				{
					_lastProfiledType = value;
					// Stored as its Int32 value; EnsureRegistryValuesLoaded casts it back only
					// when the stored value is a DWORD.
					ProfilerRegistrySettingsProvider.SetValue("LastProfiledAspType", (Int32)_lastProfiledType);
				}
			}
		}

		private static WebDevVersion _lastWebDevVersion;

		public static WebDevVersion LastProfiledWebDevVersion
		{
			get
			{
				EnsureRegistryValuesLoaded();
				return _lastWebDevVersion;
			}
			set
			{
				if (value != LastProfiledWebDevVersion)
				{
					_lastWebDevVersion = value;
					ProfilerRegistrySettingsProvider.SetValue("LastProfiledWebDevVersion", (Int32)_lastWebDevVersion);
				}
			}
		}

		private static string _lastProfiledIISExpressSite;

		/// <summary>
		/// Gets or sets the last used IIS Express site.
		/// </summary>
		public static string LastProfiledIISExpressSite
		{
			get
			{
				EnsureRegistryValuesLoaded();
				// Null is reported as an empty string, and the setter writes null as an empty
				// string too.
				return _lastProfiledIISExpressSite ?? "";
			}
			set
			{
				if (value != LastProfiledIISExpressSite)
				{
					_lastProfiledIISExpressSite = value;
					ProfilerRegistrySettingsProvider.SetValue("LastProfiledIISExpressSite", _lastProfiledIISExpressSite ?? "");
				}
			}
		}

		private static string _lastProfiledApplicationsFolder;

		/// <summary>
		/// Gets or sets the last folder where an application was profiled.
		/// </summary>
		public static string LastProfiledAppFolder
		{
			// Read-only here; it is loaded from the LastProfiledAppFolder value and falls back to
			// the Personal folder.
			get
			{
				EnsureRegistryValuesLoaded();
				return _lastProfiledApplicationsFolder;
			}
		}

		private static string _lastProfiledWpfBrowserAppFolder;

		/// <summary>
		/// Gets the last folder where a WPF browser application was profiled.
		/// </summary>
		public static string LastProfiledWpfBrowserAppFolder
		{
			get
			{
				EnsureRegistryValuesLoaded();
				return _lastProfiledWpfBrowserAppFolder;
			}
			set
			{
				if (value != LastProfiledWpfBrowserAppFolder)
				{
					_lastProfiledWpfBrowserAppFolder = value;
					ProfilerRegistrySettingsProvider.SetValue("LastProfiledWpfBrowserAppFolder", _lastProfiledWpfBrowserAppFolder);
				}
			}
		}

		/// <summary>
		/// Gets the history of profiled applications.
		/// </summary>
		public static StringHistory ApplicationsHistory
		{
			get { return StringHistory.GetHistoryOf("Applications"); }
		}

		/// <summary>
		/// Gets the history of profiled application arguments.
		/// </summary>
		public static StringHistory ApplicationArgsHistory
		{
			get { return StringHistory.GetHistoryOf("ApplicationArgs"); }
		}

		/// <summary>
		/// Gets the history of profiled working directories.
		/// </summary>
		public static StringHistory WorkingDirsHistory
		{
			get { return StringHistory.GetHistoryOf("WorkingDirs"); }
		}

		/// <summary>
		/// Gets the history of memory dump files.
		/// </summary>
		public static StringHistory MemoryDumpFileHistory
		{
			get { return StringHistory.GetHistoryOf("MemoryDumpFiles"); }
		}

		public static StringHistory WpfBrowserAppsHistory
		{
			get { return StringHistory.GetHistoryOf("WpfBrowserApps"); }
		}

		public static StringHistory XapFilesHistory
		{
			get { return StringHistory.GetHistoryOf("XapFiles"); }
		}


		public static StringHistory SilverlightPagesHistory
		{
			get { return StringHistory.GetHistoryOf("SilverlightPages"); }
		}

		/// <summary>
		/// Path and URL separators that GetWebDevUrlsHistory replaces with '-' before using the
		/// suffix as a history name.
		/// </summary>
		private static readonly char[] InvalidHistoryChars = new char[] { '\\', '/', ':', '.' };

		/// <summary>
		/// Gets the history identified by the given suffix.
		/// </summary>
		public static StringHistory GetWebDevUrlsHistory(string suffix)
		{
			// For example, a suffix of localhost:8080/app becomes localhost-8080-app; a null
			// suffix throws NullReferenceException.
			foreach (char invalidChar in InvalidHistoryChars)
				suffix = suffix.Replace(invalidChar, '-');
			return StringHistory.GetHistoryOf(suffix);
		}
		
		/// <summary>
		/// Gets the history of ASP urls.
		/// </summary>
		public static StringHistory AspUrlsHistory
		{
			get { return StringHistory.GetHistoryOf("AspUrls"); }
		}

		/// <summary>
		/// Gets the history of ASP WebDev folders.
		/// </summary>
		public static StringHistory WebDevFoldersHistory
		{
			get { return StringHistory.GetHistoryOf("WebDevFolders"); }
		}

		private static SilverlightStartType _lastSilverlightStartType = SilverlightStartType.RequestUrl;

		/// <summary>
		/// Gets or sets the last used silverlight start type.
		/// </summary>
		public static SilverlightStartType LastSilverlightStartType
		{
			get
			{
				EnsureRegistryValuesLoaded();
				return _lastSilverlightStartType;
			}
			set
			{
				if (value != LastSilverlightStartType)
				{
					_lastSilverlightStartType = value;
					// Unlike the provider-based setters, this one writes straight to the key with
					// CreateSubKey, which creates the key if it is missing.
					using (RegistryKey key = Registry.CurrentUser.CreateSubKey("Software\\GaltaVan\\MemProfiler4"))
					{
						key.SetValue("LastSilverlightStartType", (Int32) _lastSilverlightStartType);
					}
				}
			}
		}

		private static string _lastVirtualPath;

		public static string LastVirtualPath
		{
			get
			{
				EnsureRegistryValuesLoaded();
				return _lastVirtualPath;
			}
			set
			{
				if (value != LastVirtualPath)
				{
					_lastVirtualPath = value;
					using (RegistryKey key = Registry.CurrentUser.CreateSubKey("Software\\GaltaVan\\MemProfiler4"))
					{
						key.SetValue("LastVirtualPath", _lastVirtualPath);
					}
				}
			}
		}

		private static string _lastXapFolder;

		public static string LastXapFolder
		{
			get
			{
				EnsureRegistryValuesLoaded();
				return _lastXapFolder;
			}
			set
			{
				if (value != LastXapFolder)
				{
					_lastXapFolder = value;
					using (RegistryKey key = Registry.CurrentUser.CreateSubKey("Software\\GaltaVan\\MemProfiler4"))
					{
						key.SetValue("LastXapFolder", _lastXapFolder);
					}
				}
			}
		}

		private static string _lastSilverlightPageFolder;

		public static string LastSilverlightPageFolder
		{
			get
			{
				EnsureRegistryValuesLoaded();
				return _lastSilverlightPageFolder;
			}
			set
			{
				if (value != LastSilverlightPageFolder)
				{
					_lastSilverlightPageFolder = value;
					using (RegistryKey key = Registry.CurrentUser.CreateSubKey("Software\\GaltaVan\\MemProfiler4"))
					{
						key.SetValue("LastSilverlightPageFolder", _lastSilverlightPageFolder);
					}
				}
			}
		}

		private static AttachType _lastAttachType;

		public static AttachType LastAttachType
		{
			// Read-only here; loaded from LastAttachType, a missing value gives the default 0, and
			// the field stays at its default when the key is missing or the value is not a DWORD.
			get
			{
				EnsureRegistryValuesLoaded();
				return _lastAttachType;
			}
		}

		#endregion

		public static StringHistory IisExpressConfigHistory
		{
			get { return StringHistory.GetHistoryOf("IisExpressConfigs"); }
		}

		public static StringHistory UnitTestAssembliesHistory
		{
			get { return StringHistory.GetHistoryOf("UnitTestAssemblies"); }
		}

		public static StringHistory UnitTestArgumentsHistory
		{
			get { return StringHistory.GetHistoryOf("UnitTestArguments"); }
		}

		public static StringHistory UnitTestToolPathHistory
		{
			get { return StringHistory.GetHistoryOf("UnitTestToolPaths"); }
		}

		public static StringHistory UnitTestWorkingDirsHistory
		{
			get { return StringHistory.GetHistoryOf("UnitTestWorkingDirs"); }
		}

		private static bool _lastIISExpressRunAs64Bit;

		public static bool LastIISExpressRunAs64Bit
		{
			get { EnsureRegistryValuesLoaded(); return _lastIISExpressRunAs64Bit; }
			set
			{
				if (value != LastIISExpressRunAs64Bit)
				{
					_lastIISExpressRunAs64Bit = value;
					// The bool is handed to the settings provider as is; on load only a nonzero
					// DWORD reads back as true.
					ProfilerRegistrySettingsProvider.SetValue("LastIISExpressRunAs64Bit", value);
				}
			}
		}

		private static bool _lastIISProfileAsNetCore;

		public static bool LastIISProfileAsNetCore
		{
			get { EnsureRegistryValuesLoaded(); return _lastIISProfileAsNetCore; }
			set
			{
				if (value != LastIISProfileAsNetCore)
				{
					_lastIISProfileAsNetCore = value;
					ProfilerRegistrySettingsProvider.SetValue("LastIISProfileAsNetCore", value);
				}
			}
		}

		private static bool _lastProfileAsNetCore;

		public static bool LastProfileAsNetCore
		{
			get { EnsureRegistryValuesLoaded(); return _lastProfileAsNetCore; }
			set
			{
				if (value != LastProfileAsNetCore)
				{
					_lastProfileAsNetCore = value;
					ProfilerRegistrySettingsProvider.SetValue("LastProfileAsNetCore", value);
				}
			}
		}

		#region Sessions

		/// <summary>
		/// Gets the history of sessions.
		/// </summary>
		public static StringHistory SessionsHistory
		{
			get { return StringHistory.GetHistoryOf("Sessions"); }
		}
		
		#endregion

		private static List<ProfileProcessStartInfo> _recentProfiledApps = new List<ProfileProcessStartInfo>();

		private static bool _registryValuesLoaded;

		/// <summary>
		/// The body runs once per process: after a successful first call _registryValuesLoaded
		/// short-circuits, so later registry changes are not read again.
		/// </summary>
		private static void EnsureRegistryValuesLoaded()
		{
			if (_registryValuesLoaded)
			{
				return;
			}

			using (RegistryKey key = Registry.CurrentUser.OpenSubKey("Software\\GaltaVan\\MemProfiler4"))
			{
				if (key != null)
				{
					// Missing or non-string values read as null here and are replaced by the
					// Personal folder below.
					_lastProfiledApplicationsFolder = key.GetValue("LastProfiledAppFolder", null) as string;
					_lastProfiledWpfBrowserAppFolder = key.GetValue("LastProfiledWpfBrowserAppFolder", null) as string;
					_lastSessionFileFolder = key.GetValue("LastSessionFileFolder", null) as string;
					_lastDumpFileFolder = key.GetValue("LastDumpFileFolder", null) as string;

					// LastVirtualPath defaults to an empty string rather than null and gets no
					// folder fallback.
					_lastVirtualPath = key.GetValue("LastVirtualPath", "") as string;
					_lastProfiledIISExpressSite = key.GetValue("LastProfiledIISExpressSite") as string;
					// The pattern match accepts only a DWORD: a missing value yields the default 0
					// and so false, and a value of another registry type also reads as false.
					_lastIISExpressRunAs64Bit = key.GetValue("LastIISExpressRunAs64Bit", 0) is Int32 runAs64Bit && runAs64Bit != 0;
					_lastIISProfileAsNetCore = key.GetValue("LastIISProfileAsNetCore", 0) is Int32 iisNetCore && iisNetCore != 0;
					_lastProfileAsNetCore = key.GetValue("LastProfileAsNetCore", 0) is Int32 netCore && netCore != 0;

					// A missing value gives the default 0, which is cast to the enum; a non-DWORD
					// value leaves the field at its initializer, RequestUrl.
					Object startTypeObj = key.GetValue("LastSilverlightStartType", 0);
					if (startTypeObj is Int32)
					{
						_lastSilverlightStartType = (SilverlightStartType) ((Int32) startTypeObj);
					}

					Object attachTypeObj = key.GetValue("LastAttachType", 0);
					if (attachTypeObj is Int32)
					{
						_lastAttachType = (AttachType)((Int32)attachTypeObj);
					}

					Object profiledTypeObj = key.GetValue("LastProfiledAspType", null);
					if (profiledTypeObj is Int32)
					{
						_lastProfiledType = (ProfilingType) ((Int32) profiledTypeObj);
					}
					else
					{
						// If the key exists but the value is missing or not a DWORD, the type
						// falls back to WebDevServer. If the key itself is missing, the field
						// keeps its default.
						_lastProfiledType = ProfilingType.WebDevServer;
					}

					Object profiledWebDevTypeObj = key.GetValue("LastProfiledWebDevVersion", null);
					if (profiledWebDevTypeObj is Int32)
					{
						_lastWebDevVersion = (WebDevVersion)((Int32)profiledWebDevTypeObj);
					}
					else
					{
						_lastWebDevVersion = default(WebDevVersion);
					}
				}
				else
				{
					// Without the key all folders are reset so the fallback below fills them; the
					// enum and bool fields keep their current values.
					_lastProfiledApplicationsFolder = null;
					_lastProfiledWpfBrowserAppFolder = null;
					_lastSessionFileFolder = null;
					_lastDumpFileFolder = null;
					_lastVirtualPath = "";
				}


				// Applies in both branches, e.g. a user with no key at all gets the Personal
				// folder for all four folders.
				if (_lastProfiledApplicationsFolder == null)
					_lastProfiledApplicationsFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
				if (_lastProfiledWpfBrowserAppFolder == null)
					_lastProfiledWpfBrowserAppFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
				if (_lastSessionFileFolder == null)
					_lastSessionFileFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
				if (_lastDumpFileFolder == null)
					_lastDumpFileFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
			}
			
			// LoadRecentProfiledApps opens the key again on its own; because the flag is set only
			// afterwards, an exception anywhere above leaves it false and the next getter retries
			// the whole load.
			LoadRecentProfiledApps();

			_registryValuesLoaded = true;
		}

		internal const string EmptyRegValue = "~__<empty>__~";


		private static void LoadRecentProfiledApps()
		{
			// The list is cleared first, so any early return below leaves it empty.
			_recentProfiledApps.Clear();
			
			using (RegistryKey key = Registry.CurrentUser.OpenSubKey("Software\\GaltaVan\\MemProfiler4"))
			{
				if (key == null)
					return;

				string[] applications = key.GetValue("RecentProfiledApplications", null) as string[];
				if (applications == null)
					return;
				string[] args = key.GetValue("RecentProfiledApplicationArgs", null) as string[];
				if (args == null)
					return;
				string[] dirs = key.GetValue("RecentProfiledApplicationDirs", null) as string[];
				// A missing directory list is treated as all empty, while a missing application or
				// argument list abandons the load.
				if (dirs == null)
					dirs = new string[args.Length];

				UnFixStringEncoding(applications);
				UnFixStringEncoding(args);
				UnFixStringEncoding(dirs);

				// Lengths are checked after decoding; if the three lists differ in length the
				// recent list is left empty.
				if(applications.Length != args.Length || applications.Length != dirs.Length)
					return;

				for (int i = 0; i < applications.Length; i++)
				{
					// Each entry is rebuilt with the Application profiling type, since no type is
					// stored in the registry lists.
					ProfileProcessStartInfo startInfo = new ProfileProcessStartInfo(ProfilingType.Application, applications[i]);
					startInfo.ProgramPath = applications[i];
					startInfo.ProgramArguments = args[i];
					startInfo.WorkingDirectory = dirs[i];
					_recentProfiledApps.Add(startInfo);
				}
			}
		}

		private static void SaveRecentProfiledApps()
		{
			using (RegistryKey key = Registry.CurrentUser.CreateSubKey("Software\\GaltaVan\\MemProfiler4"))
			{
				if (key == null)
					return;

				string[] programs = new string[_recentProfiledApps.Count];
				string[] programArgs = new string[programs.Length];
				string[] programDirs = new string[programs.Length];

				for (int i = 0; i < _recentProfiledApps.Count; i++)
				{
					ProfileProcessStartInfo startInfo = _recentProfiledApps[i];
					programs[i] = startInfo.ProgramPath;
					programArgs[i] = startInfo.ProgramArguments;
					programDirs[i] = startInfo.WorkingDirectory;
				}

				// Null or empty strings become EmptyRegValue before saving; UnFixStringEncoding
				// turns both null and that marker back into empty strings on load.
				FixStringEncoding(programs);
				FixStringEncoding(programArgs);
				FixStringEncoding(programDirs);

				key.SetValue("RecentProfiledApplications", programs);
				key.SetValue("RecentProfiledApplicationArgs", programArgs);
				key.SetValue("RecentProfiledApplicationDirs", programDirs);
			}
		}

		/// <summary>
		/// Works in place on the array read from the registry.
		/// </summary>
		private static void UnFixStringEncoding(string[] strings)
		{
			for (int i = 0; i < strings.Length; i++)
			{
				if (strings[i] == null || strings[i] == EmptyRegValue)
				{
					strings[i] = "";
				}
			}
		}

		private static void FixStringEncoding(string[] strings)
		{
			for (int i = 0; i < strings.Length; i++)
			{
				if (strings[i] == null || strings[i].Length == 0)
				{
					strings[i] = EmptyRegValue;
				}
			}
		}

		public static ProfileProcessStartInfo[] GetRecentProfiledApps()
		{
			EnsureRegistryValuesLoaded();
			// Returns a copy of the list, so callers cannot reorder or resize it; the start-info
			// objects themselves are shared.
			return _recentProfiledApps.ToArray();
		}

		/// <summary>
		/// Makes the start info the most recent profiled application, removing an earlier entry
		/// with the same program, arguments and directory, and stores the list.
		/// </summary>
		/// <param name="addToHistories">Whether the program, arguments and directory are also added
		/// to the application histories.</param>
		public static void AddRecentStartInfo(ProfileProcessStartInfo startInfo, bool addToHistories)
		{
			EnsureRegistryValuesLoaded();
			// Matching ignores case for program path and directory but not for arguments, and
			// treats null arguments or directory as empty; e.g. C:\App.exe and c:\app.exe with the
			// same arguments and directory count as one entry.
			_recentProfiledApps.RemoveAll(s => string.Equals(s.ProgramPath, startInfo.ProgramPath, StringComparison.OrdinalIgnoreCase)
				&& (s.ProgramArguments ?? "") == (startInfo.ProgramArguments ?? "")
				&& string.Equals(s.WorkingDirectory ?? "", startInfo.WorkingDirectory ?? "", StringComparison.OrdinalIgnoreCase));
			_recentProfiledApps.Insert(0, startInfo);
			// The whole list is rewritten to the registry on each call.
			SaveRecentProfiledApps();

			if (addToHistories)
			{
				// WPF browser applications record only their path, in their own history, and skip
				// the application, argument and directory histories.
				if (startInfo.ProfilingType == ProfilingType.WpfBrowserApplication)
				{
					WpfBrowserAppsHistory.AddString(startInfo.ProgramPath);
					return;
				}
				ApplicationsHistory.AddString(startInfo.ProgramPath);
				ApplicationArgsHistory.AddString(startInfo.ProgramArguments);
				WorkingDirsHistory.AddString(startInfo.WorkingDirectory);
			}
		}
	}
}
