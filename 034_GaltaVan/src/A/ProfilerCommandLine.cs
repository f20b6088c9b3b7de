/*
 * Parses a profiler command line into option values, one target to profile and the text to pass on
 * to that process, and records problems in ErrorMessage. The constructor first runs Parse. Parse
 * walks the tokens against the static Definitions table, expands @response files recursively and
 * stores each value in a Hashtable keyed by ProfilerArgument. The constructor then checks
 * exclusions from ExclusiveGroups and from each definition's Conflicts, and only when no error has
 * been recorded does Validate work out the session file, project, program or service.
 * ParseArgument picks one of the small Parse* helpers by the definition's ArgumentKind; they share
 * the args array and a ref index, so a value may come from the same token after the name or ':' or
 * from the next element. Callers read results through IsSet, GetValue and string properties that
 * turn missing values into empty strings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using GaltaVan.Profiler;

namespace A
{
	/// <summary>
	/// One instance holds the result of parsing one argument array; all parsing happens in the
	/// constructor, and the public members only read what it left behind.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal class ProfilerCommandLine
	{
		/// <summary>
		/// These target paths and the service name are filled in by Validate; each stays null when
		/// not given, and the matching property turns null into an empty string.
		/// </summary>
		private string projectFile;
		private string sessionFile;
		private string serviceName;
		private string programPath;
		/// <summary>
		/// The array passed to the most recent Parse call; a nested call for a response file
		/// replaces it with that file's tokens.
		/// </summary>
		private string[] arguments;
		/// <summary>
		/// Maps each ProfilerArgument to its parsed value: true or false for Boolean kinds, an int,
		/// a string, a Guid, a boxed enum for Choice kinds, or null for Switch kinds. Because a
		/// Switch stores null, IsSet rather than GetValue tells whether it was given.
		/// </summary>
		private Hashtable argumentValues = new Hashtable();
		/// <summary>
		/// Text handed to the profiled process: everything after the first bare token or after a
		/// ConsumesRemaining option, joined by JoinArguments.
		/// </summary>
		private string processArguments = "";
		/// <summary>
		/// The first bare token, which Validate sorts into a session file, project or program by
		/// its extension.
		/// </summary>
		private string fileArgument = "";
		/// <summary>
		/// Empty means no error, and HasError tests its length. Each new problem overwrites the
		/// previous message.
		/// </summary>
		private string errorMessage = "";
		/// <summary>
		/// Each group lists ProfilerArguments of which at most one may be set, where a Boolean set
		/// to false does not count. RemoteService is limited only through this group, since its own
		/// definition lists no conflicts.
		/// </summary>
		private static ProfilerArgument[][] ExclusiveGroups = new ProfilerArgument[][]
		{
			new ProfilerArgument[]
			{
				ProfilerArgument.Service,
				ProfilerArgument.ASP,
				ProfilerArgument.Attach,
				ProfilerArgument.DbgAttach,
				ProfilerArgument.Import,
				ProfilerArgument.SilverlightUrl,
				ProfilerArgument.SilverlightXap,
				ProfilerArgument.RemoteService
			}
		};
		/// <summary>
		/// Order matters here: ParseArgument takes the first definition whose names match, and
		/// GetDefinition returns the first definition with a given ProfilerArgument, whose first
		/// name is what messages show. For example Help is listed with "?" first, so a message
		/// about Help names /?. A definition's Conflicts list is checked only when that option is
		/// set to something other than false.
		/// </summary>
		private static readonly ArgumentInfo[] Definitions = new ArgumentInfo[]
		{
			new ArgumentInfo(ProfilerArgument.Open, "open", ArgumentKind.Text),
			new ArgumentInfo(ProfilerArgument.Help, "?", ArgumentKind.Switch),
			new ArgumentInfo(ProfilerArgument.Help, "help", ArgumentKind.Switch),
			new ArgumentInfo(ProfilerArgument.NoUI, "noui"),
			new ArgumentInfo(ProfilerArgument.RootIdentification, "rootidentification", "ri", ArgumentKind.Boolean, new ProfilerArgument[0]),
			new ArgumentInfo(ProfilerArgument.DisableInlining, "disableinlining", "di", ArgumentKind.Boolean, new ProfilerArgument[]{ ProfilerArgument.Attach }),
			new ArgumentInfo(ProfilerArgument.DisposeTracker, "disposetracker", "dt", ArgumentKind.Boolean, new ProfilerArgument[]{ ProfilerArgument.Attach }),
			new ArgumentInfo(ProfilerArgument.NativeProfiling, "nativeprofiling", "np", ArgumentKind.Boolean, new ProfilerArgument[]{ ProfilerArgument.DisableInlining, ProfilerArgument.DelayCleanup }),
			new ArgumentInfo(ProfilerArgument.HeapUtil, "heaputil", "hu", ArgumentKind.Boolean),
			new ArgumentInfo(ProfilerArgument.CollectCallStacks, "callstacks", ArgumentKind.Boolean),
			new ArgumentInfo(ProfilerArgument.CollectRealtime, "collectrealtime", "cr", ArgumentKind.Boolean, new ProfilerArgument[]{ ProfilerArgument.Attach }),
			new ArgumentInfo(ProfilerArgument.MaxCollectedMemory, "maxgraphmemory", "mg", ArgumentKind.Integer),
			new ArgumentInfo(ProfilerArgument.MaxUncollectedMemory, "maxnographmemory", "mng", ArgumentKind.Integer),
			new ArgumentInfo(ProfilerArgument.SessionPrompt, "sessionprompt", "sp", ArgumentKind.Boolean),
			new ArgumentInfo(ProfilerArgument.SessionEnd, new string[]
			{
				"sessionend",
				"se"
			}, new EnumOption[]
			{
				new EnumOption(GaltaVan.Profiler.SessionEndAction.AskUser, "prompt"),
				new EnumOption(GaltaVan.Profiler.SessionEndAction.SaveSession, "save"),
				new EnumOption(GaltaVan.Profiler.SessionEndAction.SaveSessionWithSnapshots, "savesnapshots"),
				new EnumOption(GaltaVan.Profiler.SessionEndAction.DiscardSession, "discard")
			}),
			new ArgumentInfo(ProfilerArgument.SessionFolder, "sessionfolder", "sfl", ArgumentKind.Text),
			new ArgumentInfo(ProfilerArgument.SessionFile, "sessionfile", "sf", ArgumentKind.Text),
			new ArgumentInfo(ProfilerArgument.MemLeakPrompt, "memleakprompt", "mlp", ArgumentKind.Boolean),
			new ArgumentInfo(ProfilerArgument.MemLeakCollect, "memleakcollect", "mlc", ArgumentKind.Boolean),
			new ArgumentInfo(ProfilerArgument.MemLeakStartUI, "memleakstartui", "mlui", ArgumentKind.Boolean),
			new ArgumentInfo(ProfilerArgument.MemLeakStopSession, "memleakstopsession", "mlss", ArgumentKind.Boolean),
			new ArgumentInfo(ProfilerArgument.MemLeakSuspend, "memleaksuspend", "mlsu", ArgumentKind.Boolean),
			new ArgumentInfo(ProfilerArgument.ResourceTracker, "resourcetracker", "rt", ArgumentKind.Boolean),
			new ArgumentInfo(ProfilerArgument.ReturnPassthrough, "passthrough", "pt", ArgumentKind.Boolean),
			new ArgumentInfo(ProfilerArgument.AutoSaveSnapshots, "autosavesnapshot", "as", ArgumentKind.Boolean),
			new ArgumentInfo(ProfilerArgument.IncludeInstanceData, "includeinstancedata", "iid", ArgumentKind.Boolean),
			new ArgumentInfo(ProfilerArgument.AllowSessionSelect, "snapshotselect", "ss", ArgumentKind.Boolean),
			new ArgumentInfo(ProfilerArgument.MaxSoftwareSnapshots, "maxsnapshots", "ms", ArgumentKind.Integer),
			new ArgumentInfo(ProfilerArgument.LoadDebugSymbols, "debugsymbols", "dbg", ArgumentKind.Boolean),
			new ArgumentInfo(ProfilerArgument.WorkingDir, "workingdir", "wd", ArgumentKind.Text, false),
			new ArgumentInfo(ProfilerArgument.Program, "program", "p", ArgumentKind.Text, true, new ProfilerArgument[]
			{
				ProfilerArgument.Service,
				ProfilerArgument.ASP,
				ProfilerArgument.Attach,
				ProfilerArgument.DbgAttach,
				ProfilerArgument.Import,
				ProfilerArgument.SilverlightUrl,
				ProfilerArgument.SilverlightXap
			}),
			new ArgumentInfo(ProfilerArgument.Service, "service", "svc", ArgumentKind.Text, false, new ProfilerArgument[]
			{
				ProfilerArgument.Program,
				ProfilerArgument.ASP,
				ProfilerArgument.Attach,
				ProfilerArgument.DbgAttach,
				ProfilerArgument.Import,
				ProfilerArgument.SilverlightUrl,
				ProfilerArgument.SilverlightXap
			}),
			new ArgumentInfo(ProfilerArgument.ASP, "asp", "asp", ArgumentKind.Switch, new ProfilerArgument[]
			{
				ProfilerArgument.Program,
				ProfilerArgument.Service,
				ProfilerArgument.Attach,
				ProfilerArgument.DbgAttach,
				ProfilerArgument.Import,
				ProfilerArgument.SilverlightUrl,
				ProfilerArgument.SilverlightXap
			}),
			new ArgumentInfo(ProfilerArgument.ASP, "iis", "iis", ArgumentKind.Switch, new ProfilerArgument[]
			{
				ProfilerArgument.Program,
				ProfilerArgument.Service,
				ProfilerArgument.Attach,
				ProfilerArgument.DbgAttach,
				ProfilerArgument.Import,
				ProfilerArgument.SilverlightUrl,
				ProfilerArgument.SilverlightXap
			}),
			new ArgumentInfo(ProfilerArgument.Attach, "attach", "a", ArgumentKind.IntegerOrText, false, new ProfilerArgument[]
			{
				ProfilerArgument.Program,
				ProfilerArgument.Service,
				ProfilerArgument.ASP,
				ProfilerArgument.Import,
				ProfilerArgument.DbgAttach,
				ProfilerArgument.SilverlightUrl,
				ProfilerArgument.SilverlightXap
			}),
			new ArgumentInfo(ProfilerArgument.DbgAttach, new string[]
			{
				"inspectionattach",
				"ia",
				"dbgattach",
				"da"
			}, ArgumentKind.IntegerOrText, false, new ProfilerArgument[]
			{
				ProfilerArgument.Program,
				ProfilerArgument.Service,
				ProfilerArgument.ASP,
				ProfilerArgument.Import,
				ProfilerArgument.Attach,
				ProfilerArgument.SilverlightUrl,
				ProfilerArgument.SilverlightXap
			}),
			new ArgumentInfo(ProfilerArgument.SilverlightXap, "silverlightxap", "slx", ArgumentKind.Text, false, new ProfilerArgument[]
			{
				ProfilerArgument.Program,
				ProfilerArgument.Service,
				ProfilerArgument.ASP,
				ProfilerArgument.Import,
				ProfilerArgument.Attach,
				ProfilerArgument.SilverlightUrl
			}),
			new ArgumentInfo(ProfilerArgument.SilverlightUrl, "silverlighturl", "slu", ArgumentKind.Text, false, new ProfilerArgument[]
			{
				ProfilerArgument.Program,
				ProfilerArgument.Service,
				ProfilerArgument.ASP,
				ProfilerArgument.Import,
				ProfilerArgument.Attach,
				ProfilerArgument.SilverlightXap
			}),
			new ArgumentInfo(ProfilerArgument.SilverlighOob, "outofbrowser", "oob", ArgumentKind.Boolean),
			new ArgumentInfo(ProfilerArgument.EnableLogging, "log", ArgumentKind.OptionalText),
			new ArgumentInfo(ProfilerArgument.DebugMode, "debugmode", ArgumentKind.Boolean),
			new ArgumentInfo(ProfilerArgument.Project, "project", "prj", ArgumentKind.Text),
			new ArgumentInfo(ProfilerArgument.SaveProject, "saveproject", "sprj", ArgumentKind.Boolean),
			new ArgumentInfo(ProfilerArgument.CollectAndExit, "collectandstop", "cs", ArgumentKind.Integer),
			new ArgumentInfo(ProfilerArgument.AutoCollect, "autocollect", "ac", ArgumentKind.Integer),
			new ArgumentInfo(ProfilerArgument.HeapWalk, "heapwalk", "hw", ArgumentKind.Boolean),
			new ArgumentInfo(ProfilerArgument.AppDomainTracker, "appdomaintracker", "adt", ArgumentKind.Boolean),
			new ArgumentInfo(ProfilerArgument.ThreadTracker, "threadtracker", "tt", ArgumentKind.Boolean),
			new ArgumentInfo(ProfilerArgument.PGO, "pgo", ArgumentKind.Switch),
			new ArgumentInfo(ProfilerArgument.BasePath, "basepath", ArgumentKind.Text),
			new ArgumentInfo(ProfilerArgument.NmpCorePath, "nmpcorepath", ArgumentKind.Text),
			new ArgumentInfo(ProfilerArgument.CallbackBasePath, "callbackbasepath", ArgumentKind.Text),
			new ArgumentInfo(ProfilerArgument.AppDataPath, "appdatapath", ArgumentKind.Text),
			new ArgumentInfo(ProfilerArgument.ShadowSymbols, "shadowsymbols", ArgumentKind.Boolean),
			new ArgumentInfo(ProfilerArgument.Install, "persistentregister", "pr", ArgumentKind.Switch),
			new ArgumentInfo(ProfilerArgument.LocalInstall, "register", "r", ArgumentKind.Switch),
			new ArgumentInfo(ProfilerArgument.ProfilingLevel, "profilinglevel", "pl", new EnumOption[]
			{
				new EnumOption(GaltaVan.Profiler.ProfilingLevel.VeryLow),
				new EnumOption(GaltaVan.Profiler.ProfilingLevel.Low),
				new EnumOption(GaltaVan.Profiler.ProfilingLevel.Medium),
				new EnumOption(GaltaVan.Profiler.ProfilingLevel.High)
			}),
			new ArgumentInfo(ProfilerArgument.InstanceTracking, "instancetracking", "it", new EnumOption[]
			{
				new EnumOption(GaltaVan.Profiler.InstanceTracking.None),
				new EnumOption(GaltaVan.Profiler.InstanceTracking.Limited),
				new EnumOption(GaltaVan.Profiler.InstanceTracking.Full)
			}),
			new ArgumentInfo(ProfilerArgument.PeakSnapshot, "peaksnapshot", "ps", ArgumentKind.Boolean, new ProfilerArgument[]
			{
				ProfilerArgument.Attach,
				ProfilerArgument.DbgAttach,
				ProfilerArgument.Import
			}),
			new ArgumentInfo(ProfilerArgument.PeakSnapshotTreshold, new string[]
			{
				"peaksnapshotthreshold",
				"peaksnapshottreshold",
				"pst"
			}, ArgumentKind.Integer, false, null),
			new ArgumentInfo(ProfilerArgument.InstallAndRegister, "installandregister", ArgumentKind.Text),
			new ArgumentInfo(ProfilerArgument.ControlPanel, "controlpanel", "cp", ArgumentKind.Boolean),
			new ArgumentInfo(ProfilerArgument.Release, "release", ArgumentKind.Boolean),
			new ArgumentInfo(ProfilerArgument.Import, "import", "i", ArgumentKind.Text, new ProfilerArgument[]
			{
				ProfilerArgument.Program,
				ProfilerArgument.Service,
				ProfilerArgument.Attach,
				ProfilerArgument.DbgAttach,
				ProfilerArgument.ASP
			}),
			new ArgumentInfo(ProfilerArgument.RemoteService, "remoteagent", "ra", ArgumentKind.Boolean),
			new ArgumentInfo(ProfilerArgument.RemoteAgentPort, "remoteagentport", "rap", ArgumentKind.Integer),
			new ArgumentInfo(ProfilerArgument.AppPools, "apppools", "ap", ArgumentKind.Text),
			new ArgumentInfo(ProfilerArgument.ProcessSelection, "profileprocess", "pp", new EnumOption[]
			{
				new EnumOption(GaltaVan.Profiler.AllowedProcess.All, "all"),
				new EnumOption(GaltaVan.Profiler.AllowedProcess.FirstManaged, "first"),
				new EnumOption(GaltaVan.Profiler.AllowedProcess.OnlyStarted, "started")
			}),
			new ArgumentInfo(ProfilerArgument.Property, new string[]
			{
				"properties",
				"property",
				"props",
				"prop"
			}, ArgumentKind.Text, false, null),
			new ArgumentInfo(ProfilerArgument.MsBuildLogFormat, "msbuildlog", ArgumentKind.Switch),
			new ArgumentInfo(ProfilerArgument.ProfilingType, "profilingtype", new EnumOption[]
			{
				new EnumOption(GaltaVan.Profiler.ProfilingType.Application),
				new EnumOption(GaltaVan.Profiler.ProfilingType.Attach),
				new EnumOption(GaltaVan.Profiler.ProfilingType.IIS),
				new EnumOption(GaltaVan.Profiler.ProfilingType.IISExpress),
				new EnumOption(GaltaVan.Profiler.ProfilingType.MemoryDumpImport),
				new EnumOption(GaltaVan.Profiler.ProfilingType.Service),
				new EnumOption(GaltaVan.Profiler.ProfilingType.Silverlight),
				new EnumOption(GaltaVan.Profiler.ProfilingType.WebDevServer),
				new EnumOption(GaltaVan.Profiler.ProfilingType.WinStoreApp),
				new EnumOption(GaltaVan.Profiler.ProfilingType.WpfBrowserApplication),
				new EnumOption(GaltaVan.Profiler.ProfilingType.UnitTest),
				new EnumOption(GaltaVan.Profiler.ProfilingType.TestRunner)
			}),
			new ArgumentInfo(ProfilerArgument.AttachType, "attachtype", new EnumOption[]
			{
				new EnumOption(GaltaVan.Profiler.AttachType.NoAPI, "inspection"),
				new EnumOption(GaltaVan.Profiler.AttachType.UsingAPI, "api")
			}),
			new ArgumentInfo(ProfilerArgument.ToolPath, "toolpath", ArgumentKind.Text),
			new ArgumentInfo(ProfilerArgument.PackageDirectory, "packagedirectory", ArgumentKind.Text),
			new ArgumentInfo(ProfilerArgument.Architecture, "platform", new EnumOption[]
			{
				new EnumOption(ProcessorArchitecture.Amd64, "x64"),
				new EnumOption(ProcessorArchitecture.X86, "x86")
			}),
			new ArgumentInfo(ProfilerArgument.TestAssemblies, "testassemblies", "ta", ArgumentKind.Text, true, null),
			new ArgumentInfo(ProfilerArgument.TestFramework, "testframework", "tf", new EnumOption[]
			{
				new EnumOption(GaltaVan.Profiler.UnitTestFramework.VsTest),
				new EnumOption(GaltaVan.Profiler.UnitTestFramework.NUnit),
				new EnumOption(GaltaVan.Profiler.UnitTestFramework.XUnit),
				new EnumOption(GaltaVan.Profiler.UnitTestFramework.DotNetCore)
			}),
			new ArgumentInfo(ProfilerArgument.OutOfProc, "outofproc", ArgumentKind.Text),
			new ArgumentInfo(ProfilerArgument.ProfilerId, "profilerid", ArgumentKind.GuidValue),
			new ArgumentInfo(ProfilerArgument.TestCaseSessionFile, "testcasesession", ArgumentKind.Text),
			new ArgumentInfo(ProfilerArgument.TestSessionFile, "testsession", ArgumentKind.Text),
			new ArgumentInfo(ProfilerArgument.TestSessionFileEvent, "testsessionevent", ArgumentKind.Text),
			new ArgumentInfo(ProfilerArgument.EnableLowTrust, "lowtrust", ArgumentKind.Switch),
			new ArgumentInfo(ProfilerArgument.NativeProfiling, "lowimpactprofiling", "lip", ArgumentKind.Boolean, new ProfilerArgument[]
			{
				ProfilerArgument.DisableInlining,
				ProfilerArgument.DelayCleanup
			}),
			new ArgumentInfo(ProfilerArgument.DelayCleanup, "delaycleanup", "dc", ArgumentKind.Boolean, new ProfilerArgument[]
			{
				ProfilerArgument.CollectRealtime
			})
		};
		/// <summary>
		/// Options that only make sense with something to profile; Validate lists the ones given
		/// when no target was named and reports them as an error.
		/// </summary>
		private static ProfilerArgument[] ProcessOptions = new ProfilerArgument[]
		{
			ProfilerArgument.NoUI,
			ProfilerArgument.DelayCleanup,
			ProfilerArgument.RootIdentification,
			ProfilerArgument.DisableInlining,
			ProfilerArgument.DisposeTracker,
			ProfilerArgument.NativeProfiling,
			ProfilerArgument.HeapUtil,
			ProfilerArgument.CollectRealtime,
			ProfilerArgument.MaxCollectedMemory,
			ProfilerArgument.MaxUncollectedMemory,
			ProfilerArgument.SessionPrompt,
			ProfilerArgument.SessionFolder,
			ProfilerArgument.SessionFile,
			ProfilerArgument.MemLeakPrompt,
			ProfilerArgument.MemLeakCollect,
			ProfilerArgument.MemLeakStartUI,
			ProfilerArgument.MemLeakStopSession,
			ProfilerArgument.CollectCallStacks,
			ProfilerArgument.MemLeakSuspend,
			ProfilerArgument.AutoSaveSnapshots,
			ProfilerArgument.IncludeInstanceData,
			ProfilerArgument.AllowSessionSelect,
			ProfilerArgument.MaxSoftwareSnapshots,
			ProfilerArgument.LoadDebugSymbols,
			ProfilerArgument.ResourceTracker,
			ProfilerArgument.Project,
			ProfilerArgument.SaveProject,
			ProfilerArgument.AutoCollect,
			ProfilerArgument.AppDomainTracker,
			ProfilerArgument.ThreadTracker,
			ProfilerArgument.CollectAndExit,
			ProfilerArgument.ProfilingLevel,
			ProfilerArgument.InstanceTracking,
			ProfilerArgument.PeakSnapshot,
			ProfilerArgument.PeakSnapshotTreshold
		};
		/// <summary>
		/// Conflict checking stops at the first clash and returns without calling Validate, leaving
		/// that clash as the error. Hashtable enumeration order is not defined, so when several
		/// clashes exist, which one is reported is not fixed.
		/// </summary>
		public ProfilerCommandLine(string[] args)
		{
			this.Parse(args);
			foreach (ProfilerArgument argument in this.argumentValues.Keys)
			{
				ArgumentInfo info = ProfilerCommandLine.GetDefinition(argument);
				object value = this.argumentValues[argument];
				// A Switch value is null and Text, Integer or Choice values are not bool, so all
				// of these count as set; only an explicit false is skipped. So "/cr:- /a 12"
				// passes, while "/cr /a 12" trips CollectRealtime's conflict with Attach.
				if (!(value is bool) || (bool)value)
				{
					ProfilerArgument[][] groups = ProfilerCommandLine.ExclusiveGroups;
					for (int i = 0; i < groups.Length; i++)
					{
						ProfilerArgument[] group = groups[i];
						// The group test runs only when this option belongs to the group;
						// HasConflict then looks for any other member that is set.
						if (Array.FindIndex<ProfilerArgument>(group, delegate(ProfilerArgument item)
						{
							return item == info.Argument;
						}) >= 0 && this.HasConflict(info, value, group))
						{
							return;
						}
					}
					// The option's own Conflicts list is checked after the groups; a definition
					// without one has null here, which HasConflict treats as empty.
					if (this.HasConflict(info, value, info.Conflicts))
					{
						return;
					}
				}
			}
			// Errors from Parse also reach this point, because the loop above only returns early
			// on a conflict; Validate runs only after a clean parse.
			if (!this.HasError)
			{
				this.Validate();
			}
		}
		/// <summary>
		/// Returns true and sets the message at the first listed argument, other than this option
		/// itself, that is present with a value other than false. Skipping the option itself is
		/// needed because an ExclusiveGroups entry lists the option being checked among its own
		/// group.
		/// </summary>
		private bool HasConflict(ArgumentInfo info, object value, ProfilerArgument[] conflicts)
		{
			if (conflicts != null)
			{
				for (int i = 0; i < conflicts.Length; i++)
				{
					if (conflicts[i] != info.Argument && this.argumentValues.Contains(conflicts[i]))
					{
						object conflictValue = this.argumentValues[conflicts[i]];
						if (!(conflictValue is bool) || (bool)conflictValue)
						{
							// GetDefinition returns the first definition with that ProfilerArgument. Where
							// several share a ProfilerArgument (asp/iis, nativeprofiling/lowimpactprofiling),
							// the message names the first one.
							ArgumentInfo other = ProfilerCommandLine.GetDefinition(conflicts[i]);
							// For "/cr /a 12" this reads: You cannot use both the /collectrealtime
							// and /attach arguments simultaneously.
							this.errorMessage = string.Format(CultureInfo.CurrentCulture, "You cannot use both the /{0} and /{1} arguments simultaneously.", new object[]
							{
								info.Name,
								other.Name
							});
							return true;
						}
					}
				}
			}
			return false;
		}
		internal string[] Arguments
		{
			get
			{
				return this.arguments;
			}
		}
		/// <summary>
		/// Turns a response file into tokens, one line at a time, dropping text from '#' onward and
		/// trailing white space. A part starting with / or - yields the option name up to white
		/// space or ':', then a value token; a quoted value runs to the closing quote, otherwise
		/// the value runs to the end of the line. For example /p "C:\My App\a.exe" # main gives /p
		/// and C:\My App\a.exe, and /sf:out.prfsession gives /sf and out.prfsession.
		/// </summary>
		private string[] ReadResponseFile(string path)
		{
			try
			{
				ArrayList tokens = new ArrayList();
				using (TextReader textReader = new StreamReader(path))
				{
					while (true)
					{
						string line = textReader.ReadLine();
						if (line == null)
						{
							break;
						}
						// end marks where the usable part of the line stops: at the first '#' or
						// else at the line's end.
						int pos = 0;
						int end = line.IndexOf('#');
						if (end < 0)
						{
							end = line.Length;
						}
						// With trailing white space trimmed, line[end - 1] is never white space,
						// so the leading-space skip below always stops on a character before end
						// and line[pos] stays in range.
						while (end > pos && char.IsWhiteSpace(line[end - 1]))
						{
							end--;
						}
						while (pos < end)
						{
							while (pos < end && char.IsWhiteSpace(line[pos]))
							{
								pos++;
							}
							int tokenEnd;
							// Only a part that starts with / or - is split at ':' or white space;
							// the name token keeps its prefix, as Parse expects.
							if (line[pos] == '/' || line[pos] == '-')
							{
								tokenEnd = pos + 1;
								while (tokenEnd < end)
								{
									char c = line[tokenEnd];
									if (char.IsWhiteSpace(c) || c == ':')
									{
										break;
									}
									tokenEnd++;
								}
								tokens.Add(line.Substring(pos, tokenEnd - pos));
							}
							else
							{
								// A part that starts any other way has no name token, and the
								// value logic below takes the rest of the line as one token:
								// app.exe one two becomes the single token "app.exe one two".
								tokenEnd = pos;
							}
							// Skips the separators between name and value, which may be ':', '"'
							// or white space, and notes whether a quote was among them.
							bool quoted = false;
							pos = tokenEnd;
							while (pos < end)
							{
								char c2 = line[pos];
								if (c2 == '"')
								{
									quoted = true;
								}
								if (c2 != ':' && c2 != '"' && !char.IsWhiteSpace(c2))
								{
									break;
								}
								pos++;
							}
							// A quoted value stops at the next quote, or at end if no closing
							// quote follows; an unquoted value takes the rest of the line, spaces
							// included.
							if (quoted)
							{
								tokenEnd = pos;
								while (tokenEnd < end && line[tokenEnd] != '"')
								{
									tokenEnd++;
								}
							}
							else
							{
								tokenEnd = end;
							}
							// An option with nothing after it, such as -noui, adds no value token.
							if (pos < tokenEnd)
							{
								tokens.Add(line.Substring(pos, tokenEnd - pos));
							}
							pos = tokenEnd;
							// Steps over the closing quote so the next pass starts after it.
							if (pos < end && line[pos] == '"')
							{
								pos++;
							}
						}
					}
				}
				return (string[])tokens.ToArray(typeof(string));
			}
			catch (Exception ex)
			{
				// Exceptions that IsFatalException flags are rethrown; any other failure to open
				// or read is recorded and an empty array returned, which Parse notices through the
				// non-empty errorMessage.
				if (GaltaVan.Diagnostics.ExceptionManager.IsFatalException(ex))
				{
					throw;
				}
				this.errorMessage = string.Format(CultureInfo.CurrentCulture, "Failed to read response file \"{0}\"", new object[]
				{
					path
				});
			}
			return new string[0];
		}
		/// <summary>
		/// Walks the arguments in order. Parsing goes on after an error, so only the last error
		/// message is kept. Options are keyed by ProfilerArgument, so two spellings that share a ProfilerArgument count as a
		/// duplicate. For example, "/asp /iis" both map to ProfilerArgument.ASP. The first bare token, or a
		/// ConsumesRemaining option, ends option parsing, and everything after it is kept as
		/// process arguments.
		/// </summary>
		private void Parse(string[] args)
		{
			if (args != null)
			{
				this.arguments = args;
				int i = 0;
				while (i < args.Length)
				{
					string arg = args[i];
					// Both / and - introduce an option; anything else is either an @response file
					// or the first bare token.
					if (arg.StartsWith("/") || arg.StartsWith("-"))
					{
						ArgumentInfo info;
						object value;
						try
						{
							// ParseArgument moves i past the option, and past a value it took from
							// the next element, so the continue statements below move on without
							// touching i.
							info = ProfilerCommandLine.ParseArgument(args, ref i, out value);
							if (info == null)
							{
								// Unknown covers both an empty name, as in "/" or "-5", and a name
								// that no definition matches.
								this.errorMessage = string.Format(CultureInfo.CurrentCulture, "Unknown argument: {0}", new object[]
								{
									arg
								});
								continue;
							}
						}
						catch (FormatException ex)
						{
							// Value errors from the Parse* helpers arrive as FormatException,
							// whose text becomes the message; int.Parse and the Guid constructor
							// raise the same type for badly formed text.
							this.errorMessage = ex.Message;
							continue;
						}
						// The first value is kept and parsing continues; the message quotes the
						// later token exactly as typed.
						if (this.argumentValues.Contains(info.Argument))
						{
							this.errorMessage = string.Format(CultureInfo.CurrentCulture, "The argument \"{0}\" has been supplied more than once.", new object[]
							{
								arg
							});
						}
						else
						{
							this.argumentValues[info.Argument] = value;
							// Program and TestAssemblies are defined with ConsumesRemaining, so in
							// "/p app.exe -x 5" the value is app.exe and i already points at -x,
							// giving process arguments "-x 5".
							if (info.ConsumesRemaining)
							{
								this.processArguments = ProfilerCommandLine.JoinArguments(args, i);
								break;
							}
						}
					}
					else
					{
						// A token like @opts.rsp is replaced by the file's tokens, parsed by a
						// nested call on this same object, so its values, duplicates and errors
						// count as if typed on the command line.
						if (arg.StartsWith("@"))
						{
							string path = arg.Substring(1);
							string[] fileArgs = this.ReadResponseFile(path);
							// Any error recorded so far, not just a failed read, ends the outer
							// walk at this point.
							if (this.errorMessage.Length > 0)
							{
								break;
							}
							this.Parse(fileArgs);
							i++;
						}
						else
						{
							// The ++i makes process arguments start after the bare token: "/noui
							// app.exe a b" gives file argument app.exe and process arguments "a
							// b".
							this.fileArgument = arg;
							this.processArguments = ProfilerCommandLine.JoinArguments(args, ++i);
							break;
						}
					}
				}
				return;
			}
			this.arguments = new string[0];
		}
		/// <summary>
		/// Returns a fixed help text for the common options; useTabs picks the variant aligned with
		/// tab characters, otherwise columns are padded with spaces.
		/// </summary>
		public static string GetUsage(bool useTabs)
		{
			if (useTabs)
			{
				return "\r\nCommand line usage:\r\nnetmemprofiler[console].exe [options] [executable to profile] [profiled process arguments]\r\n\r\nCommon options: (for all options see documentation)\r\n/open <filename>\tOpens a previously stored session file\r\n/noui\t\tRuns the profiler in non-interactive mode\r\n/p <exe name>\tSpecifies the path of an executable to profile\r\n/a <name or id>\tAttach to the process with the specified name \r\n\t\tor id using the profiling API \r\n\t\t(requires .NET Framework 4.0)\r\n/da <name or id>\tAttach to the process with the specified name or \r\n\t\tid using the Debugging Tools\r\n\t\t(requires Dbg Tools to be installed)\r\n/i <file name>\tImport a memory dump (requires Dbg Tools \r\n\t\tto be installed)\r\n/svc <name>\tSpecifies the name of a service to profile\r\n/asp\t\tSpecifies that ASP.NET should be profiled\r\n/prj <name>\tSpecifies the project that contains settings for the \r\n\t\tprocess to profile\r\n/sprj\t\tSpecifies whether the project should be saved or \r\n\t\tnot (default is true)\r\n/cp\t\tEnables/disables control panel\r\n/ac\t\tSpecifies the autocollect interval for snapshots\r\n\t\t(0 means no autocollect)\r\n/cs\t\tCollect and stop. Defines a number of snapshots\r\n\t\tto collect and then stop automatically\r\n/sf\t\tDefines the filename of autosaved sessions\r\n/dt\t\tEnables dispose tracker\r\n/hu\t\tEnables heap utilization tracking\r\n/cr\t\tEnables realtime data collection\r\n/sp\t\tIndicates that the user should be prompted for an\r\n\t\taction when a session is ended\r\n/mlp\t\tIndicates that the user should be prompted for an\r\n\t\taction when a memory assertion fails\r\n/mlc\t\tIndicates whether a full heap snapshot should be\r\n\t\tcollected when a memory assertion has failed\r\n/mlui\t\tIndicates that the user interface should be started\r\n\t\twhen a memory assertion has failed\r\n/mlss\t\tIndicates that the session should be stopped when\r\n\t\ta memory assertion has failed\r\n/mlsu\t\tIndicates that the thread making a memory\r\n\t\tassertion should be suspended when\r\n\t\tassertion fails \r\n/ms\t\tDefines the maximum number of software\r\n\t\ttriggered snapshots\r\n/rt\t\tEnables the unmanaged resources tracker\r\n/adt\t\tEnables the AppDomain tracker\r\n";
			}
			return "\r\nCommand line usage:\r\nnetmemprofiler[console].exe [options] [executable to profile] [profiled process arguments]\r\n\r\nCommon options: (for all options see documentation)\r\n/open <filename> Opens a previously stored session file\r\n/noui            Runs the profiler in non-interactive mode\r\n/p <exe name>    Specifies the path of an executable to profile\r\n/a <name or id>  Attach to the process with the specified name or id\r\n                 using the profiling API (requires .NET Framework 4.0)\r\n/da <name or id> Attach to the process with the specified name or id using the \r\n                 Debugging Tools (requires Dbg Tools to be installed)\r\n/i <file name>   Import a memory dump (requires Dbg Tools to be installed)\r\n/svc <name>      Specifies the name of a service to profile\r\n/asp             Specifies that ASP.NET should be profiled\r\n/prj name        Specifies the project that contains settings for the process\r\n                 to profile\r\n/sprj            Specifies whether the project should be saved or \r\n                 not (default is true)\r\n/cp              Enable/disable control panel\r\n/ac              Specifies the autocollect interval for snapshots (0 means no\r\n                 autocollect)\r\n/cs              Collect and stop. Defines a number of snapshots to collect and \r\n                 then stop automatically.\r\n/sf              Defines the filename of autosaved sessions\r\n/dt              Enables dispose tracker\r\n/hu              Enables heap utilization tracking\r\n/cr              Enables realtime data collection\r\n/sp              Indicates that the user should be prompted for an action when a\r\n                 session is ended\r\n/mlp             Indicates that the user should be prompted for an action when a\r\n                 memory assertion fails\r\n/mlc             Indicates whether a full heap snapshot should be collected when\r\n                 a memory assertion fails\r\n/mlui            Indicates that the user interface should be started when a\r\n                 memory assertion fails\r\n/mlss            Indicates that the session should be stopped when a memory\r\n                 assertion has failed\r\n/mlsu            Indicates that the thread making a memory assertion should be\r\n                 suspended when assertion fails \r\n/ms              Defines the maximum number of software triggered snapshots\r\n/rt              Enables the unmanaged resources tracker\r\n/adt             Enables the AppDomain tracker\r\n";
		}
		/// <summary>
		/// Resolves the single target from the bare token and the matching options, stopping at the
		/// first problem with a message. It runs only after a clean parse, so argumentValues holds
		/// no duplicates or conflicts here.
		/// </summary>
		private void Validate()
		{
			if (this.FileArgument.Length > 0)
			{
				try
				{
					Path.GetExtension(this.FileArgument);
					// The extension test ignores case: "Run.PRFSESSION" becomes the session file,
					// "x.prfproj" the project, and any other name the program.
					if (this.FileArgument.ToLower().EndsWith(".prfsession"))
					{
						this.sessionFile = this.FileArgument;
					}
					else
					{
						if (this.FileArgument.ToLower().EndsWith(".prfproj"))
						{
							this.projectFile = this.FileArgument;
						}
						else
						{
							this.programPath = this.FileArgument;
						}
					}
				}
				catch (Exception ex)
				{
					// Any non-fatal exception raised in the block above becomes the generic
					// invalid-file-name error.
					if (GaltaVan.Diagnostics.ExceptionManager.IsFatalException(ex))
					{
						throw;
					}
					this.errorMessage = "Invalid file name specified.";
					return;
				}
			}
			// A bare token and the matching option may not both name the same kind of target.
			// GetValue gives null for an unset option, so when neither is given the field stays
			// null.
			if (this.sessionFile == null)
			{
				this.sessionFile = (this.GetValue(ProfilerArgument.Open) as string);
			}
			else
			{
				if (this.IsSet(ProfilerArgument.Open))
				{
					this.errorMessage = "You cannot specify more than one session file to open.";
					return;
				}
			}
			if (this.projectFile == null)
			{
				this.projectFile = (this.GetValue(ProfilerArgument.Project) as string);
			}
			else
			{
				if (this.IsSet(ProfilerArgument.Project))
				{
					this.errorMessage = "You cannot specify more than one project for profiling.";
					return;
				}
			}
			if (this.programPath == null)
			{
				this.programPath = (string)this.GetValue(ProfilerArgument.Program);
			}
			else
			{
				if (this.IsSet(ProfilerArgument.Program))
				{
					this.errorMessage = "You cannot specify more than one program to profile.";
					return;
				}
			}
			// TestAssemblies fills the same programPath when neither the bare token nor /p gave a
			// program, so its value is returned through ProgramPath.
			if (this.programPath == null)
			{
				this.programPath = (string)this.GetValue(ProfilerArgument.TestAssemblies);
			}
			else
			{
				if (this.IsSet(ProfilerArgument.TestAssemblies))
				{
					this.errorMessage = "You cannot specify more than one program to profile.";
					return;
				}
			}
			// Counts the kinds of target named. A project counts only without a program, because a
			// project may accompany one: "/prj a.prfproj app.exe" counts 1, while "/open
			// s.prfsession app.exe" counts 2 and fails. Attach, DbgAttach and Import are not
			// counted here.
			int targetCount = 0;
			if (this.sessionFile != null)
			{
				targetCount++;
			}
			if (this.programPath != null)
			{
				targetCount++;
			}
			if (this.projectFile != null && this.programPath == null)
			{
				targetCount++;
			}
			if (this.IsSet(ProfilerArgument.Service))
			{
				targetCount++;
			}
			if (this.IsSet(ProfilerArgument.ASP))
			{
				targetCount++;
			}
			if (this.IsSet(ProfilerArgument.SilverlightXap))
			{
				targetCount++;
			}
			if (this.IsSet(ProfilerArgument.SilverlightUrl))
			{
				targetCount++;
			}
			if (targetCount > 1)
			{
				this.errorMessage = "You can only specify one file to open, project to profile, or process to profile.";
				return;
			}
			// hasTarget records whether anything to profile was named, including attach, import or an
			// explicit profiling type. Only when nothing was named are the process-only options
			// rejected below.
			bool hasTarget = false;
			if (this.programPath != null || this.projectFile != null)
			{
				hasTarget = true;
			}
			else
			{
				// serviceName is only read in this branch, so it stays null whenever a program or
				// project was given.
				this.serviceName = (string)this.GetValue(ProfilerArgument.Service);
				if (this.serviceName != null)
				{
					hasTarget = true;
				}
				else
				{
					if (this.IsSet(ProfilerArgument.ASP))
					{
						hasTarget = true;
					}
					else
					{
						if (this.IsSet(ProfilerArgument.Attach) || this.IsSet(ProfilerArgument.DbgAttach) || this.IsSet(ProfilerArgument.Import))
						{
							hasTarget = true;
						}
						else
						{
							if (this.IsSet(ProfilerArgument.SilverlightUrl) || this.IsSet(ProfilerArgument.SilverlightXap))
							{
								hasTarget = true;
							}
							else
							{
								if (this.IsSet(ProfilerArgument.ProfilingType))
								{
									hasTarget = true;
								}
							}
						}
					}
				}
			}
			// IsSet is true even for an option set to false, so "/hu:-" alone is reported too.
			// "/noui /hu" alone gives: The arguments /noui, /heaputil should not be used unless a
			// process to profile has been specified. A session file alone does not set hasTarget,
			// so it does not allow these options either.
			if (!hasTarget)
			{
				StringBuilder stringBuilder = new StringBuilder();
				int i = 0;
				int listedCount = 0;
				while (i < ProfilerCommandLine.ProcessOptions.Length)
				{
					if (this.IsSet(ProfilerCommandLine.ProcessOptions[i]))
					{
						// The list shows each definition's first name, such as /heaputil, even
						// when /hu was typed.
						ArgumentInfo info = ProfilerCommandLine.GetDefinition(ProfilerCommandLine.ProcessOptions[i]);
						if (stringBuilder.Length > 0)
						{
							stringBuilder.Append(", ");
						}
						stringBuilder.Append("/" + info.Name);
						listedCount++;
					}
					i++;
				}
				if (listedCount > 0)
				{
					if (listedCount == 1)
					{
						this.errorMessage = string.Format(CultureInfo.CurrentCulture, "The argument {0} should not be used unless a process to profile has been specified.", new object[]
						{
							stringBuilder
						});
					}
					else
					{
						this.errorMessage = string.Format(CultureInfo.CurrentCulture, "The arguments {0} should not be used unless a process to profile has been specified.", new object[]
						{
							stringBuilder
						});
					}
				}
			}
		}
		/// <summary>
		/// Returns the first definition with the given ProfilerArgument. It throws ArgumentException if no
		/// definition uses that ProfilerArgument.
		/// </summary>
		private static ArgumentInfo GetDefinition(ProfilerArgument argument)
		{
			for (int i = 0; i < ProfilerCommandLine.Definitions.Length; i++)
			{
				if (ProfilerCommandLine.Definitions[i].Argument == argument)
				{
					return ProfilerCommandLine.Definitions[i];
				}
			}
			throw new ArgumentException("Invalid ProfilerArgument.");
		}
		/// <summary>
		/// Reads the option name from index 1 onward, letters and '?' only, then lets the
		/// definition's kind parse any value. index moves past the option token before anything
		/// else, and a helper may move it again when it takes the value from the next element.
		/// Returns null, with index already moved, when the name is empty or matches no definition.
		/// </summary>
		private static ArgumentInfo ParseArgument(string[] args, ref int index, out object value)
		{
			string arg = args[index++];
			value = null;
			int position = 1;
			while (position < arg.Length && ProfilerCommandLine.IsNameChar(arg[position]))
			{
				position++;
			}
			// Nothing after the prefix was a name character, as in "/", "/:x" or "-5".
			if (position <= 1)
			{
				return null;
			}
			// The name ends at the first non-name character, so in "/mg:100" or "/mg100" the name
			// is "mg" and position points at ':' or '1'.
			string name = arg.Substring(1, position - 1);
			ArgumentInfo info = null;
			for (int i = 0; i < ProfilerCommandLine.Definitions.Length && info == null; i++)
			{
				ArgumentInfo candidate = ProfilerCommandLine.Definitions[i];
				// Matching is ordinal and ignores case, and the first definition in table order
				// wins.
				if (candidate.Matches(name))
				{
					info = candidate;
				}
			}
			if (info != null)
			{
				switch (info.Kind)
				{
				case ArgumentKind.Switch:
					// A Switch takes no value, so "/noui:1" is an error; its stored value stays
					// null.
					if (position < arg.Length)
					{
						throw new FormatException(string.Format(CultureInfo.CurrentCulture, "Unexpected character after argument: {0}", new object[]
						{
							arg
						}));
					}
					break;
				case ArgumentKind.Boolean:
					value = ProfilerCommandLine.ParseBoolean(arg, ref position);
					break;
				// Tries an integer first without failing: "/a 1234" yields the int 1234. For "/a
				// notepad" the integer attempt leaves index alone, and ParseText then reads
				// "notepad" as text.
				case ArgumentKind.IntegerOrText:
					value = ProfilerCommandLine.ParseInteger(args, ref index, arg, ref position, true);
					if (value == null)
					{
						value = ProfilerCommandLine.ParseText(args, ref index, arg, false, ref position);
					}
					break;
				case ArgumentKind.Integer:
					value = ProfilerCommandLine.ParseInteger(args, ref index, arg, ref position, false);
					break;
				case ArgumentKind.Text:
					value = ProfilerCommandLine.ParseText(args, ref index, arg, false, ref position);
					break;
				// OptionalText never reads the next element: "/log" gives "", "/log:x.txt" gives
				// "x.txt", and in "/log x.txt" the x.txt becomes the bare file argument.
				case ArgumentKind.OptionalText:
					value = ProfilerCommandLine.ParseText(args, ref index, arg, true, ref position);
					break;
				case ArgumentKind.Choice:
					value = ProfilerCommandLine.ParseChoice(info.Options, args, ref index, arg, ref position);
					break;
				case ArgumentKind.GuidValue:
					value = ProfilerCommandLine.ParseGuid(args, ref index, arg, ref position);
					break;
				// Reached only by a kind that none of the cases above handles.
				default:
					throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, "Unexpected argument type '{0}'.", new object[]
					{
						info.Kind
					}));
				}
			}
			return info;
		}
		/// <summary>
		/// Digits, ':' and other marks end the name, which is how a value can follow the name
		/// directly in the same token.
		/// </summary>
		private static bool IsNameChar(char c)
		{
			return char.IsLetter(c) || c == '?';
		}
		/// <summary>
		/// With nothing after the name, a required value is the next element whatever it looks
		/// like, so "/open /noui" takes "/noui" as the text, while an optional value gives "" and
		/// reads nothing. Otherwise the value is the rest of this token after an optional ':', and
		/// an empty rest such as "/sf:" is an error.
		/// </summary>
		private static string ParseText(string[] args, ref int index, string arg, bool optional, ref int position)
		{
			string value = "";
			if (position == arg.Length)
			{
				if (!optional)
				{
					if (index < args.Length)
					{
						value = args[index++];
					}
					else
					{
						throw new FormatException(string.Format(CultureInfo.CurrentCulture, "Missing text for argument: {0}", new object[]
						{
							arg
						}));
					}
				}
			}
			else
			{
				if (arg[position] == ':')
				{
					position++;
				}
				if (position == arg.Length)
				{
					throw new FormatException(string.Format(CultureInfo.CurrentCulture, "Expected text after ':' in argument: {0}", new object[]
					{
						arg
					}));
				}
				value = arg.Substring(position);
			}
			return value;
		}
		/// <summary>
		/// The value comes from the rest of the token after an optional ':' or, when the token ends
		/// at the name, from the next element. With optional true, a missing or non-numeric value
		/// returns null instead of throwing, and index moves only if a number was taken from the
		/// next element, so callers can read the same element as text. "/ms 10" and "/ms:10" both
		/// give 10.
		/// </summary>
		private static int? ParseInteger(string[] args, ref int index, string arg, ref int position, bool optional)
		{
			bool fromNextArg = false;
			string valueText;
			if (position == arg.Length)
			{
				if (index < args.Length)
				{
					valueText = args[index];
					fromNextArg = true;
				}
				else
				{
					if (optional)
					{
						return null;
					}
					throw new FormatException(string.Format(CultureInfo.CurrentCulture, "Missing value for argument: {0}", new object[]
					{
						arg
					}));
				}
			}
			else
			{
				if (arg[position] == ':')
				{
					position++;
				}
				if (position == arg.Length)
				{
					if (optional)
					{
						return null;
					}
					throw new FormatException(string.Format(CultureInfo.CurrentCulture, "Expected value after ':' in argument: {0}", new object[]
					{
						arg
					}));
				}
				else
				{
					valueText = arg.Substring(position);
				}
			}
			if (optional)
			{
				int value;
				// Invariant culture with NumberStyles.Integer accepts surrounding white space and
				// a leading sign, so "-3" parses to -3.
				if (int.TryParse(valueText, NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
				{
					// fromNextArg marks a value that came from the next element. Only then is index moved
					// past it.
					if (fromNextArg)
					{
						index++;
					}
					return value;
				}
				return null;
			}
			else
			{
				// A required value moves index before parsing, so a bad value still uses up the
				// next element and the error comes from int.Parse.
				if (fromNextArg)
				{
					index++;
				}
				return new int?(int.Parse(valueText, CultureInfo.InvariantCulture));
			}
		}
		/// <summary>
		/// Same value rules as a required integer, but the text goes to the Guid constructor, which
		/// accepts the standard Guid string forms and throws FormatException otherwise.
		/// </summary>
		private static Guid? ParseGuid(string[] args, ref int index, string arg, ref int position)
		{
			bool fromNextArg = false;
			string valueText;
			if (position == arg.Length)
			{
				if (index < args.Length)
				{
					valueText = args[index];
					fromNextArg = true;
				}
				else
				{
					throw new FormatException(string.Format(CultureInfo.CurrentCulture, "Missing value for argument: {0}", new object[]
					{
						arg
					}));
				}
			}
			else
			{
				if (arg[position] == ':')
				{
					position++;
				}
				if (position == arg.Length)
				{
					throw new FormatException(string.Format(CultureInfo.CurrentCulture, "Expected value after ':' in argument: {0}", new object[]
					{
						arg
					}));
				}
				else
				{
					valueText = arg.Substring(position);
				}
			}
			if (fromNextArg)
			{
				index++;
			}
			return new Guid(valueText);
		}
		/// <summary>
		/// A choice may be given by number or by name. The integer attempt matches NumericValue, so
		/// "/pl 2" picks the option whose enum value converts to 2; a non-numeric value is read as
		/// text and compared with each option's Name ignoring case, so "/platform:x64" picks
		/// ProcessorArchitecture.Amd64. An unknown number or name throws FormatException, and the
		/// stored result is the option's boxed enum value.
		/// </summary>
		private static object ParseChoice(EnumOption[] options, string[] args, ref int index, string arg, ref int position)
		{
			EnumOption option;
			int? number = ProfilerCommandLine.ParseInteger(args, ref index, arg, ref position, true);
			if (number.HasValue)
			{
				option = Array.Find<EnumOption>(options, (EnumOption item) => item.NumericValue == number.GetValueOrDefault() && number.HasValue);
				if (option == null)
				{
					throw new FormatException(string.Format(CultureInfo.CurrentCulture, "Invalid argument value '{0}'", new object[]
					{
						number
					}));
				}
			}
			else
			{
				string name = ProfilerCommandLine.ParseText(args, ref index, arg, false, ref position);
				// Names come from the EnumOption constructors: either a given string such as
				// "savesnapshots" or the enum member's own name such as "Medium".
				option = Array.Find<EnumOption>(options, (EnumOption item) => string.Compare(item.Name, name, StringComparison.InvariantCultureIgnoreCase) == 0);
				if (option == null)
				{
					throw new FormatException(string.Format(CultureInfo.CurrentCulture, "Invalid argument value '{0}'", new object[]
					{
						name
					}));
				}
			}
			return option.Value;
		}
		/// <summary>
		/// A bare name means true. After an optional ':' only the first character counts: '+' or
		/// '1' gives true and '-' or '0' gives false, so "/hu-", "/hu:0" and "/hu:0x" all give
		/// false, and any other character is an error. It never reads the next element.
		/// </summary>
		private static bool ParseBoolean(string arg, ref int position)
		{
			if (position == arg.Length)
			{
				return true;
			}
			if (arg[position] == ':')
			{
				position++;
			}
			if (position == arg.Length)
			{
				throw new FormatException(string.Format(CultureInfo.CurrentCulture, "Expected value after ':' in argument: {0}", new object[]
				{
					arg
				}));
			}
			switch (arg[position])
			{
			case '+':
			case '1':
				return true;
			case '-':
			case '0':
				return false;
			default:
				throw new FormatException(string.Format(CultureInfo.CurrentCulture, "Unexpected character after argument: {0}", new object[]
				{
					arg
				}));
			}
		}
		/// <summary>
		/// Joins elements from start with single spaces, wrapping any element that contains a space
		/// in double quotes; tabs and quotes already present are left as they are. For the elements
		/// a b and c it returns "a b" c, and a start at or past the end returns an empty string.
		/// </summary>
		private static string JoinArguments(string[] args, int start)
		{
			StringBuilder stringBuilder = new StringBuilder();
			for (int i = start; i < args.Length; i++)
			{
				if (stringBuilder.Length > 0)
				{
					stringBuilder.Append(" ");
				}
				bool hasSpace = args[i].IndexOf(' ') >= 0;
				if (hasSpace)
				{
					stringBuilder.Append("\"");
				}
				stringBuilder.Append(args[i]);
				if (hasSpace)
				{
					stringBuilder.Append("\"");
				}
			}
			return stringBuilder.ToString();
		}
		/// <summary>
		/// True for every option that was parsed, including a Boolean set to false and a Switch
		/// whose value is null.
		/// </summary>
		public bool IsSet(ProfilerArgument argument)
		{
			return this.argumentValues.Contains(argument);
		}
		/// <summary>
		/// Returns null both for an unset option and for a Switch, since the Hashtable indexer
		/// gives null for a missing key.
		/// </summary>
		public object GetValue(ProfilerArgument argument)
		{
			return this.argumentValues[argument];
		}
		/// <summary>
		/// Filled from the bare token, /p or /testassemblies; empty when none was given or when an
		/// error stopped processing before Validate set it.
		/// </summary>
		public string ProgramPath
		{
			get
			{
				if (this.programPath == null)
				{
					return "";
				}
				return this.programPath;
			}
		}
		public string SessionFile
		{
			get
			{
				if (this.sessionFile == null)
				{
					return "";
				}
				return this.sessionFile;
			}
		}
		public string ProjectFile
		{
			get
			{
				if (this.projectFile == null)
				{
					return "";
				}
				return this.projectFile;
			}
		}
		/// <summary>
		/// Empty unless Validate found /svc with no program or project.
		/// </summary>
		public string ServiceName
		{
			get
			{
				if (this.serviceName == null)
				{
					return "";
				}
				return this.serviceName;
			}
		}
		public string ProcessArguments
		{
			get
			{
				return this.processArguments;
			}
		}
		/// <summary>
		/// True when any step recorded a message; the target properties may then be empty or only
		/// partly filled, since Validate returns at its first problem.
		/// </summary>
		public bool HasError
		{
			get
			{
				return this.errorMessage.Length > 0;
			}
		}
		public string ErrorMessage
		{
			get
			{
				return this.errorMessage;
			}
		}
		/// <summary>
		/// Number of distinct ProfilerArguments parsed, so two spellings of one option count once.
		/// </summary>
		private int ArgumentCount
		{
			get
			{
				return this.argumentValues.Count;
			}
		}
		private string FileArgument
		{
			get
			{
				return this.fileArgument;
			}
		}
		/// <summary>
		/// One accepted value of a Choice option: Name is what the user types, Value the boxed enum
		/// stored as the result, and NumericValue its integer form for numeric input.
		/// </summary>
		private class EnumOption
		{
			internal readonly string Name;
			internal readonly object Value;
			internal readonly int NumericValue;
			/// <summary>
			/// Without an explicit name the enum member's own name is used, so ProfilingLevel.High
			/// is typed as High.
			/// </summary>
			internal EnumOption(object value)
			{
				this.Name = Enum.GetName(value.GetType(), value);
				this.Value = value;
				this.NumericValue = Convert.ToInt32(value);
			}
			internal EnumOption(object value, string name)
			{
				this.Name = name;
				this.Value = value;
				this.NumericValue = Convert.ToInt32(value);
			}
		}
		/// <summary>
		/// Definition of one option. Names[0] is the long name shown in messages, and any others
		/// are accepted aliases. Several definitions may share a ProfilerArgument, which makes them spellings of
		/// one option for duplicate and conflict checks.
		/// </summary>
		private class ArgumentInfo
		{
			private ProfilerArgument argument;
			/// <summary>
			/// When true, Parse hands all later elements to the profiled process instead of parsing
			/// them.
			/// </summary>
			private bool consumesRemaining;
			private bool flag;
			private ArgumentKind kind;
			private EnumOption[] options;
			/// <summary>
			/// Null when the option lists no conflicts; HasConflict treats null as an empty list.
			/// </summary>
			private ProfilerArgument[] conflicts;
			private readonly string[] names;
			internal ProfilerArgument Argument
			{
				get
				{
					return this.argument;
				}
			}
			internal string[] Names
			{
				get
				{
					return this.names;
				}
			}
			/// <summary>
			/// Reads the first entry, which every constructor supplies; messages and the
			/// process-option list show this name.
			/// </summary>
			public string Name
			{
				get
				{
					return this.Names[0];
				}
			}
			internal ArgumentKind Kind
			{
				get
				{
					return this.kind;
				}
			}
			internal ProfilerArgument[] Conflicts
			{
				get
				{
					return this.conflicts;
				}
			}
			internal bool ConsumesRemaining
			{
				get
				{
					return this.consumesRemaining;
				}
			}
			internal EnumOption[] Options
			{
				get
				{
					return this.options;
				}
			}
			/// <summary>
			/// Ordinal comparison ignoring case against every name, so /NOUI, /noui and an alias
			/// all match alike.
			/// </summary>
			internal bool Matches(string name)
			{
				string[] allNames = this.Names;
				for (int i = 0; i < allNames.Length; i++)
				{
					string strA = allNames[i];
					if (string.Equals(strA, name, StringComparison.OrdinalIgnoreCase))
					{
						return true;
					}
				}
				return false;
			}
			internal ArgumentInfo(ProfilerArgument argument, string name, ArgumentKind kind)
			{
				this.argument = argument;
				this.names = new string[]
				{
					name
				};
				this.kind = kind;
			}
			internal ArgumentInfo(ProfilerArgument argument, string name)
			{
				this.argument = argument;
				this.names = new string[]
				{
					name
				};
				this.kind = ArgumentKind.Switch;
			}
			internal ArgumentInfo(ProfilerArgument argument, string name, string shortName, ArgumentKind kind, bool flag)
			{
				this.argument = argument;
				this.names = new string[]
				{
					name,
					shortName
				};
				this.kind = kind;
				this.flag = flag;
			}
			internal ArgumentInfo(ProfilerArgument argument, string name, string shortName, ArgumentKind kind)
			{
				this.argument = argument;
				this.names = new string[]
				{
					name,
					shortName
				};
				this.kind = kind;
			}
			/// <summary>
			/// For Choice options whose aliases come as an array, such as sessionend with se; the
			/// value must be one of the given EnumOptions.
			/// </summary>
			internal ArgumentInfo(ProfilerArgument argument, string[] names, EnumOption[] options)
			{
				this.argument = argument;
				this.names = names;
				this.kind = ArgumentKind.Choice;
				this.options = options;
			}
			internal ArgumentInfo(ProfilerArgument argument, string name, string shortName, EnumOption[] options)
			{
				this.argument = argument;
				this.names = new string[]
				{
					name,
					shortName
				};
				this.kind = ArgumentKind.Choice;
				this.options = options;
			}
			internal ArgumentInfo(ProfilerArgument argument, string name, EnumOption[] options)
			{
				this.argument = argument;
				this.names = new string[]
				{
					name
				};
				this.kind = ArgumentKind.Choice;
				this.options = options;
			}
			internal ArgumentInfo(ProfilerArgument argument, string name, string shortName, ArgumentKind kind, ProfilerArgument[] conflicts)
			{
				this.argument = argument;
				this.names = new string[]
				{
					name,
					shortName
				};
				this.kind = kind;
				this.conflicts = conflicts;
			}
			internal ArgumentInfo(ProfilerArgument argument, string name, string shortName, ArgumentKind kind, bool consumesRemaining, ProfilerArgument[] conflicts)
			{
				this.argument = argument;
				this.names = new string[]
				{
					name,
					shortName
				};
				this.kind = kind;
				this.consumesRemaining = consumesRemaining;
				this.conflicts = conflicts;
			}
			/// <summary>
			/// Takes any number of aliases, copied into a new array. A null or empty list is
			/// rejected, because Name would otherwise fail on the first entry.
			/// </summary>
			internal ArgumentInfo(ProfilerArgument argument, IList<string> names, ArgumentKind kind, bool consumesRemaining = false, ProfilerArgument[] conflicts = null)
			{
				if (names == null || names.Count == 0)
				{
					throw new ArgumentException("names");
				}
				this.argument = argument;
				this.names = Enumerable.ToArray<string>(names);
				this.kind = kind;
				this.consumesRemaining = consumesRemaining;
				this.conflicts = conflicts;
			}
		}
		/// <summary>
		/// Chooses how ParseArgument reads a value: Switch takes none; Boolean reads +, -, 1 or 0
		/// from the same token; Text and Integer require a value; OptionalText may have none;
		/// IntegerOrText tries a number, then text; Choice maps a number or name to an EnumOption;
		/// GuidValue parses a Guid.
		/// </summary>
		private enum ArgumentKind
		{
			Switch,
			Boolean,
			Text,
			OptionalText,
			Integer,
			IntegerOrText,
			Choice,
			GuidValue
		}
	}
}
