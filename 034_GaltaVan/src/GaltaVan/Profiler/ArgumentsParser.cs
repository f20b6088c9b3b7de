/*
 * Describes the profiler's command-line switches in a static table and provides helpers that read
 * a switch's value from an argument array. Each option has long and short names, a value kind and
 * a list of options it excludes. A response-file reader splits each text line into switch and
 * value tokens. The value helpers share two ref cursors: index is the next unread element of args,
 * and valueStart is the offset inside the current switch where an inline value would begin. They
 * advance these cursors only when they use up text. Parsed results are read through a Hashtable
 * keyed by ProfilerArgument and through separate string fields.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

using GaltaVan.Diagnostics;

namespace GaltaVan.Profiler
{
	public class ArgumentsParser
	{
		/// <summary>
		/// Parsed options keyed by ProfilerArgument. HasArgument, GetArgument and Count read it, so
		/// it must be assigned before any of them is used.
		/// </summary>
		private Hashtable mArguments;
		/// <summary>
		/// Returned unchanged by ArgumentsTail. Unlike the name fields below, it is not turned into
		/// an empty string when null.
		/// </summary>
		private string mArgumentTail;
		private string mInputFile;
		/// <summary>
		/// mProject, mOpen, mService and mProgram back the public name properties, which return an
		/// empty string when the field is null.
		/// </summary>
		private string mProject;
		private string mOpen;
		private string mService;
		private string mProgram;
		/// <summary>
		/// Holds the error text. ReadResponseFile sets it when the file cannot be read.
		/// HasIllegalArguments reads its Length, so it must be non-null by the time that property
		/// is used.
		/// </summary>
		private string mIllegalParameter;

		/// <summary>
		/// Each entry maps a switch name to a ProfilerArgument, together with the kind of value it
		/// takes and the arguments it excludes. An argument can have several entries, such as Help
		/// under "?" and "help". A trailing bool on its own sets the default flag (workingdir). A
		/// bool followed by excluded arguments sets ExeName instead (program, service). Entries
		/// built with only one name use it as both the long and the short name.
		/// </summary>
		private static readonly ArgOption[] mOptions = {
			new ArgOption( ProfilerArgument.Open, "open", ValueRequired.yes ),
			new ArgOption( ProfilerArgument.Help, "?",  ValueRequired.no  ),
			new ArgOption( ProfilerArgument.Help, "help",  ValueRequired.no  ),
			new ArgOption( ProfilerArgument.NoUI, "noui"),           
			new ArgOption( ProfilerArgument.RootIdentification, "rootidentification", "ri",  ValueRequired.optional, new ProfilerArgument[0] ),
			new ArgOption( ProfilerArgument.DisableInlining, "disableinlining", "di", ValueRequired.optional , ProfilerArgument.Attach),
			new ArgOption( ProfilerArgument.DisposeTracker, "disposetracker", "dt", ValueRequired.optional , ProfilerArgument.Attach),
			new ArgOption( ProfilerArgument.NativeProfiling, "nativeprofiling", "np", ValueRequired.optional , ProfilerArgument.DisableInlining, ProfilerArgument.DelayCleanup),
			new ArgOption( ProfilerArgument.HeapUtil, "heaputil", "hu", ValueRequired.optional),
			new ArgOption( ProfilerArgument.CollectRealtime, "collectrealtime", "cr", ValueRequired.optional , ProfilerArgument.Attach),
			new ArgOption( ProfilerArgument.MaxCollectedMemory, "maxgraphmemory", "mg", ValueRequired.number ),
			new ArgOption( ProfilerArgument.MaxUncollectedMemory, "maxnographmemory", "mng", ValueRequired.number ),
			new ArgOption( ProfilerArgument.SessionPrompt, "sessionprompt", "sp", ValueRequired.optional),
			new ArgOption( ProfilerArgument.SessionFolder, "sessionfolder", "sfl", ValueRequired.yes ),
			new ArgOption( ProfilerArgument.SessionFile, "sessionfile", "sf", ValueRequired.yes ),

			new ArgOption( ProfilerArgument.MemLeakPrompt, "memleakprompt", "mlp",ValueRequired.optional),
			new ArgOption( ProfilerArgument.MemLeakCollect, "memleakcollect", "mlc",ValueRequired.optional ),
			new ArgOption( ProfilerArgument.MemLeakStartUI, "memleakstartui", "mlui",ValueRequired.optional ),
			new ArgOption( ProfilerArgument.MemLeakStopSession, "memleakstopsession", "mlss",ValueRequired.optional ),
			new ArgOption( ProfilerArgument.MemLeakSuspend, "memleaksuspend", "mlsu",ValueRequired.optional ),

			new ArgOption( ProfilerArgument.ResourceTracker, "resourcetracker", "rt",ValueRequired.optional ),
			new ArgOption( ProfilerArgument.ReturnPassthrough, "passthrough", "pt",ValueRequired.optional ),

			new ArgOption( ProfilerArgument.AutoSaveSnapshots, "autosavesnapshot", "as",ValueRequired.optional  ),
			new ArgOption( ProfilerArgument.IncludeInstanceData, "includeinstancedata", "iid",ValueRequired.optional  ),
			new ArgOption( ProfilerArgument.AllowSessionSelect, "snapshotselect", "ss",ValueRequired.optional  ),
			new ArgOption( ProfilerArgument.MaxSoftwareSnapshots, "maxsnapshots", "ms", ValueRequired.number  ),
			new ArgOption( ProfilerArgument.LoadDebugSymbols, "debugsymbols", "dbg",ValueRequired.optional ),

			new ArgOption( ProfilerArgument.WorkingDir, "workingdir", "wd", ValueRequired.yes, false),
			new ArgOption( ProfilerArgument.Program, "program", "p", ValueRequired.yes, true, new ProfilerArgument[]{ProfilerArgument.Service, ProfilerArgument.ASP, ProfilerArgument.Attach, ProfilerArgument.DbgAttach, ProfilerArgument.Import}),
			new ArgOption( ProfilerArgument.Service, "service", "svc", ValueRequired.yes, true, new ProfilerArgument[]{ProfilerArgument.Program, ProfilerArgument.ASP, ProfilerArgument.Attach, ProfilerArgument.DbgAttach, ProfilerArgument.Import}),
			new ArgOption( ProfilerArgument.ASP, "asp",  "asp",ValueRequired.no , new ProfilerArgument[]{ProfilerArgument.Program, ProfilerArgument.Service, ProfilerArgument.Attach, ProfilerArgument.DbgAttach, ProfilerArgument.Import}),
			new ArgOption( ProfilerArgument.Attach, "attach", "a", ValueRequired.idterm, false, new ProfilerArgument[]{ProfilerArgument.Program, ProfilerArgument.Service, ProfilerArgument.ASP, ProfilerArgument.Import, ProfilerArgument.DbgAttach}),
			new ArgOption( ProfilerArgument.DbgAttach, "dbgattach", "da", ValueRequired.idterm, false, new ProfilerArgument[]{ProfilerArgument.Program, ProfilerArgument.Service, ProfilerArgument.ASP, ProfilerArgument.Import, ProfilerArgument.Attach}),

			new ArgOption( ProfilerArgument.EnableLogging, "log", ValueRequired.file ),
			new ArgOption( ProfilerArgument.DebugMode, "debugmode", ValueRequired.optional ),

			new ArgOption( ProfilerArgument.Project, "project", "prj", ValueRequired.yes  ),
			new ArgOption( ProfilerArgument.SaveProject, "saveproject", "sprj",ValueRequired.optional  ),
			new ArgOption( ProfilerArgument.CollectAndExit, "collectandstop", "cs",  ValueRequired.number  ),
			new ArgOption( ProfilerArgument.AutoCollect, "autocollect", "ac",  ValueRequired.number  ),
			new ArgOption( ProfilerArgument.HeapWalk, "heapwalk", "hw", ValueRequired.optional ),
			new ArgOption( ProfilerArgument.AppDomainTracker, "appdomaintracker", "adt", ValueRequired.optional  ),
			new ArgOption( ProfilerArgument.ThreadTracker, "threadtracker", "tt", ValueRequired.optional  ),

			new ArgOption( ProfilerArgument.PGO, "pgo",  ValueRequired.no  ),

			new ArgOption( ProfilerArgument.BasePath, "basepath",  ValueRequired.yes ),
			new ArgOption( ProfilerArgument.AppDataPath, "appdatapath",  ValueRequired.yes ),
			new ArgOption( ProfilerArgument.ShadowSymbols, "shadowsymbols", ValueRequired.optional ),

			new ArgOption( ProfilerArgument.Install, "persistentregister", "pr", ValueRequired.no  ),
			new ArgOption( ProfilerArgument.LocalInstall, "register", "r", ValueRequired.no  ),

			new ArgOption( ProfilerArgument.ProfilingLevel, "profilinglevel", "pl", new ArgValue[]{ new ArgValue(ProfilingLevel.VeryLow), new ArgValue(ProfilingLevel.Low), new ArgValue(ProfilingLevel.Medium), new ArgValue(ProfilingLevel.High)}),
			new ArgOption( ProfilerArgument.InstanceTracking, "instancetracking", "it", new ArgValue[]{ new ArgValue(InstanceTracking.None), new ArgValue(InstanceTracking.Limited), new ArgValue(InstanceTracking.Full)}),
			new ArgOption( ProfilerArgument.PeakSnapshot, "peaksnapshot", "ps", ValueRequired.optional , ProfilerArgument.Attach, ProfilerArgument.DbgAttach, ProfilerArgument.Import),
			new ArgOption( ProfilerArgument.PeakSnapshot, "peaksnapshottreshold", "pst", ValueRequired.number ),
			new ArgOption( ProfilerArgument.InstallAndRegister, "installandregister",  ValueRequired.yes  ),
			new ArgOption( ProfilerArgument.ControlPanel, "controlpanel", "cp", ValueRequired.optional ),
			new ArgOption( ProfilerArgument.Release, "release", ValueRequired.optional ),
			new ArgOption( ProfilerArgument.Import, "import", "i", ValueRequired.yes, ProfilerArgument.Program, ProfilerArgument.Service, ProfilerArgument.Attach, ProfilerArgument.DbgAttach, ProfilerArgument.ASP ),
			new ArgOption( ProfilerArgument.EnableLowTrust, "lowtrust",  ValueRequired.no  ),
			new ArgOption( ProfilerArgument.NativeProfiling, "lowimpactprofiling", "lip", ValueRequired.optional , ProfilerArgument.DisableInlining, ProfilerArgument.DelayCleanup),
			new ArgOption( ProfilerArgument.DelayCleanup, "delaycleanup", "dc", ValueRequired.optional , ProfilerArgument.CollectRealtime)
		};

		/// <summary>
		/// A plain list of ProfilerArgument values kept apart from mOptions. It holds only enum
		/// values, with no names or value kinds.
		/// </summary>
		private static ProfilerArgument[] mNoValueArguments = new ProfilerArgument[]{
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
		/// The kind of value an option takes. Only the ArgOption constructor that receives an
		/// ArgValue list assigns numeric; with it, the value must be picked from that list.
		/// </summary>
		private enum ValueRequired{
			no, optional, yes, file, number, idterm, numeric
		};
		
		/// <summary>
		/// One allowed value of an enumeration-valued option. It can be matched by its enum member
		/// name or by its integer value, because ReadRequiredValue with an ArgValue list accepts
		/// either.
		/// </summary>
		private class ArgValue
		{
			internal readonly string name;
			internal readonly object value;
			internal readonly int numericValue;

			internal ArgValue( object value )
			{
				// value must be a boxed enum member. GetName gives the text that users type, and
				// Convert.ToInt32 gives its underlying number.
				name = Enum.GetName( value.GetType(), value );
				this.value = value;
				numericValue = Convert.ToInt32( value );
			}
		}

		/// <summary>
		/// Read-only description of one switch. All fields are set only in the constructors, and
		/// the properties have getters only.
		/// </summary>
		private class ArgOption
		{
			private ProfilerArgument mArgument;
			private string mLongName = null;
			private string mShortName = null;
			private bool mExeName = false;
			private bool mDefault = false;
			/// <summary>
			/// Every constructor overwrites this default, so optional applies only when a
			/// constructor passes it explicitly.
			/// </summary>
			private ValueRequired mValueRequired = ValueRequired.optional;
			/// <summary>
			/// mValues stays null unless the ArgValue constructor is used. mExcludes stays null
			/// unless an excludes constructor is used.
			/// </summary>
			private ArgValue[] mValues = null;
			private ProfilerArgument[] mExcludes = null;

			/// <summary>
			/// The short name copies the long name, so the one string matches either lookup.
			/// </summary>
			internal ArgOption(ProfilerArgument argument, string longName, ValueRequired valueRequired)
			{
				mArgument = argument;
				mLongName = longName;
				mShortName = longName;
				mValueRequired = valueRequired;
			}

			/// <summary>
			/// Used for switches that take no value at all, such as noui.
			/// </summary>
			internal ArgOption(ProfilerArgument argument, string longName)
			{
				mArgument = argument;
				mLongName = longName;
				mShortName = longName;
				mValueRequired = ValueRequired.no;
			}

			internal ArgOption(ProfilerArgument argument, string longName, string shortName, ValueRequired valueRequired)
			{
				mArgument = argument;
				mLongName = longName;
				mShortName = shortName;
				mValueRequired = valueRequired;
			}

			/// <summary>
			/// The bool goes to mDefault, not mExeName. Only the overload that has excludes after
			/// the bool sets ExeName.
			/// </summary>
			internal ArgOption(ProfilerArgument argument, string longName, string shortName, ValueRequired valueRequired, bool isDefault)
			{
				mArgument = argument;
				mLongName = longName;
				mShortName = shortName;
				mValueRequired = valueRequired;
				mDefault = isDefault;
			}

			/// <summary>
			/// Fixes the kind to numeric. The value is then one of the supplied ArgValue entries,
			/// given by name or by number.
			/// </summary>
			internal ArgOption(ProfilerArgument argument, string longName, string shortName, ArgValue[] values)
			{
				mArgument = argument;
				mLongName = longName;
				mShortName = shortName;
				mValueRequired = ValueRequired.numeric;
				mValues = values;
			}

			/// <summary>
			/// Because excludes is params, this overload is also chosen when a single
			/// ProfilerArgument, several of them, or an explicit array follows the value kind.
			/// </summary>
			internal ArgOption(ProfilerArgument argument, string longName, string shortName, ValueRequired valueRequired, params ProfilerArgument[] excludes)
			{
				mArgument = argument;
				mLongName = longName;
				mShortName = shortName;
				mValueRequired = valueRequired;
				mExcludes = excludes;
			}

			internal ArgOption(ProfilerArgument argument, string longName, string shortName, ValueRequired valueRequired, bool exeName, params ProfilerArgument[] excludes)
			{
				mArgument = argument;
				mLongName = longName;
				mShortName = shortName;
				mValueRequired = valueRequired;
				mExeName = exeName;
				mExcludes = excludes;
			}

			internal ProfilerArgument Argument
			{
				get
				{
					return mArgument;
				}
			}

			internal string LongName
			{
				get
				{
					return mLongName;
				}
			}

			internal string ShortName
			{
				get
				{
					return mShortName;
				}
			}

			internal ValueRequired ValueRequired
			{
				get
				{
					return mValueRequired;
				}
			}

			/// <summary>
			/// Can be null (no excludes were given) or empty (rootidentification passes a
			/// zero-length array), so readers must handle both.
			/// </summary>
			internal ProfilerArgument[] Excludes
			{
				get
				{
					return mExcludes;
				}
			}

			internal bool ExeName
			{
				get
				{
					return mExeName;
				}
			}

			/// <summary>
			/// Non-null only for entries built with an ArgValue list.
			/// </summary>
			internal ArgValue[] Values
			{
				get
				{
					return mValues;
				}
			}
		}

		/// <summary>
		/// Reads the file line by line into a flat token list. A switch that starts with '/' or '-'
		/// becomes one token, and the value after it becomes another. Example: the line /p:"C:\My
		/// App\a.exe" # note gives "/p" and "C:\My App\a.exe". Non-fatal read errors return an
		/// empty array and record a message in mIllegalParameter.
		/// </summary>
		private string[] ReadResponseFile(string responseFile)
		{
			try
			{
				List<string> results = new List<string>();

				using (TextReader reader = new StreamReader(responseFile))
				{
					while (true)
					{
						string line = reader.ReadLine();
						if (line == null)
						{
							break;
						}

						int index = 0;
						// A '#' anywhere in the line, even inside quotes, ends the usable part of
						// that line.
						int endIndex = line.IndexOf('#');
						if (endIndex < 0)
						{
							endIndex = line.Length;
						}

						// Trims trailing whitespace. After leading whitespace is skipped below, a
						// non-space character is then still present before endIndex.
						while (endIndex > index)
						{
							if (!Char.IsWhiteSpace(line[endIndex - 1]))
							{
								break;
							}

							endIndex--;
						}

						while (index < endIndex)
						{
							while (index < endIndex && Char.IsWhiteSpace(line[index]))
							{
								index++;
							}

							int argEnd;
							// A line part that does not start with '/' or '-' has no switch token.
							// For example, myapp.exe arg1 becomes the single value "myapp.exe
							// arg1".
							if (line[index] == '/' || line[index] == '-')
							{
								argEnd = index + 1;
								while (argEnd < endIndex)
								{
									char c = line[argEnd];
									// The switch name stops at ':' as well as at whitespace, so
									// /p:x and /p x both split into "/p" and "x".
									if (Char.IsWhiteSpace(c) || c == ':')
									{
										break;
									}
									argEnd++;
								}

								results.Add(line.Substring(index, argEnd - index));
							}
							else
							{
								argEnd = index;
							}

							// Skips separators (':', quotes and whitespace) before the value. A
							// quote anywhere in that run marks the value as quoted.
							bool quoted = false;
							index = argEnd;
							while (index < endIndex)
							{
								char c = line[index];
								if (c == '"')
								{
									quoted = true;
								}

								if (c != ':' && c != '"' && !Char.IsWhiteSpace(c))
								{
									break;
								}
								index++;
							}

							if (quoted)
							{
								// A quoted value runs up to the next quote, so spaces and colons
								// inside it are kept.
								argEnd = index;
								while (argEnd < endIndex)
								{
									char c = line[argEnd];
									if (c == '"')
									{
										break;
									}
									argEnd++;
								}
							}
							else
							{
								// An unquoted value runs to the end of the line. For example, /a
								// foo /b yields "/a" and "foo /b".
								argEnd = endIndex;
							}

							// An empty quoted value such as /x:"" adds nothing, because the
							// separator scan already consumed both quotes.
							if (index < argEnd)
							{
								results.Add(line.Substring(index, argEnd - index));
							}

							index = argEnd;
							// Steps past the closing quote so the next pass starts after the
							// quoted value.
							if (index < endIndex && line[index] == '\"')
							{
								// Quote termination for smart parsing
								index++;
							}
						}
					}
				}

				return results.ToArray();
			}
			catch (Exception e)
			{
				// Fatal exceptions, as judged by ExceptionManager, are rethrown. Other exceptions
				// only set the message.
				if (ExceptionManager.IsFatalException(e))
					throw;

				mIllegalParameter = string.Format(CultureInfo.CurrentCulture, "Failed to read response file \"{0}\"", responseFile);
			}

			// Reached only after a non-fatal exception has been caught.
			return new string[0];
		}
		
		/// <summary>
		/// Returns fixed help text that covers only the common switches. tabbed selects tab-aligned
		/// columns; otherwise the columns are padded with spaces.
		/// </summary>
		public static string GetArgumentsUsageText(bool tabbed)
		{
			if (tabbed)
			{
				return @"
Command line usage:
netmemprofiler[console].exe [options] [executable to profile] [profiled process arguments]

Common options: (for all options see documentation)
/open <filename>	Opens a previously stored session file
/noui		Runs the profiler in non-interactive mode
/p <exe name>	Specifies the path of an executable to profile
/a <name or id>	Attach to the process with the specified name 
		or id using the profiling API 
		(requires .NET Framework 4.0)
/da <name or id>	Attach to the process with the specified name or 
		id using the Debugging Tools
		(requires Dbg Tools to be installed)
/i <file name>	Import a memory dump (requires Dbg Tools 
		to be installed)
/svc <name>	Specifies the name of a service to profile
/asp		Specifies that ASP.NET should be profiled
/prj <name>	Specifies the project that contains settings for the 
		process to profile
/sprj		Specifies whether the project should be saved or 
		not (default is true)
/cp		Enables/disables control panel
/ac		Specifies the autocollect interval for snapshots
		(0 means no autocollect)
/cs		Collect and stop. Defines a number of snapshots
		to collect and then stop automatically
/sf		Defines the filename of autosaved sessions
/dt		Enables dispose tracker
/hu		Enables heap utilization tracking
/cr		Enables realtime data collection
/sp		Indicates that the user should be prompted for an
		action when a session is ended
/mlp		Indicates that the user should be prompted for an
		action when a memory assertion fails
/mlc		Indicates whether a full heap snapshot should be
		collected when a memory assertion has failed
/mlui		Indicates that the user interface should be started
		when a memory assertion has failed
/mlss		Indicates that the session should be stopped when
		a memory assertion has failed
/mlsu		Indicates that the thread making a memory
		assertion should be suspended when
		assertion fails 
/ms		Defines the maximum number of software
		triggered snapshots
/rt		Enables the unmanaged resources tracker
/adt		Enables the AppDomain tracker
";
			}

			return @"
Command line usage:
netmemprofiler[console].exe [options] [executable to profile] [profiled process arguments]

Common options: (for all options see documentation)
/open <filename> Opens a previously stored session file
/noui            Runs the profiler in non-interactive mode
/p <exe name>    Specifies the path of an executable to profile
/a <name or id>  Attach to the process with the specified name or id
                 using the profiling API (requires .NET Framework 4.0)
/da <name or id> Attach to the process with the specified name or id using the 
                 Debugging Tools (requires Dbg Tools to be installed)
/i <file name>   Import a memory dump (requires Dbg Tools to be installed)
/svc <name>      Specifies the name of a service to profile
/asp             Specifies that ASP.NET should be profiled
/prj name        Specifies the project that contains settings for the process
                 to profile
/sprj            Specifies whether the project should be saved or 
                 not (default is true)
/cp              Enable/disable control panel
/ac              Specifies the autocollect interval for snapshots (0 means no
                 autocollect)
/cs              Collect and stop. Defines a number of snapshots to collect and 
                 then stop automatically.
/sf              Defines the filename of autosaved sessions
/dt              Enables dispose tracker
/hu              Enables heap utilization tracking
/cr              Enables realtime data collection
/sp              Indicates that the user should be prompted for an action when a
                 session is ended
/mlp             Indicates that the user should be prompted for an action when a
                 memory assertion fails
/mlc             Indicates whether a full heap snapshot should be collected when
                 a memory assertion fails
/mlui            Indicates that the user interface should be started when a
                 memory assertion fails
/mlss            Indicates that the session should be stopped when a memory
                 assertion has failed
/mlsu            Indicates that the thread making a memory assertion should be
                 suspended when assertion fails 
/ms              Defines the maximum number of software triggered snapshots
/rt              Enables the unmanaged resources tracker
/adt             Enables the AppDomain tracker
";
		}

		/// <summary>
		/// Besides letters, '?' counts as an option character, which matches the "?" help entry in
		/// mOptions.
		/// </summary>
		private static bool IsOptionChar( char c )
		{
			return( Char.IsLetter (c) || c == '?' );
		}
		
		/// <summary>
		/// Reads a text value. If the switch ends at valueStart, the value is the next element of
		/// args and index moves past it. Otherwise the rest of the switch is the value, after one
		/// optional ':'; for example, "/p:app.exe" and "/papp.exe" both give "app.exe".
		/// </summary>
		private static string ReadRequiredValue( string[] args, ref int index, string arg, bool notNull, ref int valueStart)
		{
			string val="";
			if (valueStart == arg.Length)
			{
				// With notNull true and nothing after the name, the method returns an empty string
				// and leaves index unchanged.
				if (!notNull)
				{
					if (index < args.Length)
					{
						val = args[index++];
					}
					else
					{
						throw new FormatException( string.Format( CultureInfo.CurrentCulture, "Missing text for argument: {0}", arg ) );
					}
				}

			}
			else
			{
				if ( arg[valueStart] == ':')
				{
					valueStart++;
				}

				if (valueStart == arg.Length)
				{
					// A trailing colon with nothing after it, as in "/p:", is a FormatException
					// and not an empty value.
					throw new FormatException( string.Format( CultureInfo.CurrentCulture, "Expected text after ':' in argument: {0}", arg ) );
				}

				val = arg.Substring( valueStart );
			}
			return val;
		}

		/// <summary>
		/// Reads an integer, either inline after an optional ':' or from the next element of args.
		/// Parsing uses the invariant culture. With optional true, a value that is missing or not
		/// numeric returns null and leaves index unchanged. For example, "/ri foo" leaves "foo" for
		/// the next read. A successful parse of the next element moves index past it.
		/// </summary>
		private static int? ReadRequiredIntValue( string[] args, ref int index, string arg, ref int valueStart, bool optional)
		{
			bool useNextArg = false;
			string val;
			if (valueStart == arg.Length)
			{
				if (index < args.Length)
				{
					val = args[index];
					useNextArg = true;
				}
				else
				{
					if (optional)
						return null;
					else
						throw new FormatException( string.Format( CultureInfo.CurrentCulture, "Missing value for argument: {0}", arg ) );
				}
			}
			else
			{
				if ( arg[valueStart] == ':')
				{
					valueStart++;
				}

				if (valueStart == arg.Length)
				{
					if (optional)
						return null;
					else
						throw new FormatException( string.Format( CultureInfo.CurrentCulture, "Expected value after ':' in argument: {0}", arg ) );
				}

				val = arg.Substring( valueStart );
			}

			if (optional)
			{
				int optionalVal;
				// NumberStyles.Integer accepts a leading sign and surrounding whitespace. Values
				// outside the int range fail here and give null.
				if (int.TryParse(val, NumberStyles.Integer, CultureInfo.InvariantCulture, out optionalVal))
				{
					// The next element is consumed only when it parsed, so a non-number after an
					// optional switch stays available.
					if (useNextArg)
						index++;

					return optionalVal;
				}

				return null;
			}
			else
			{
				if (useNextArg)
					index++;

				// In required mode, a non-numeric or out-of-range value lets int.Parse throw. By
				// then index has already moved past a next-element value.
				int requiredVal = int.Parse(val, CultureInfo.InvariantCulture);

				return requiredVal;
			}
		}

		/// <summary>
		/// Maps a value to one entry of values. An integer is matched against numericValue;
		/// otherwise the text is compared case-insensitively with the enum names. For example,
		/// "/pl:high" fails the integer read, then reads "high" and returns the entry named High.
		/// For "/pl Medium", the integer try leaves index unchanged, so the text read then consumes
		/// "Medium".
		/// </summary>
		private static object ReadRequiredValue( ArgValue[] values, string[] args, ref int index, string arg, ref int valueStart )
		{
			ArgValue argValue;
			int? intValue = ReadRequiredIntValue(args, ref index,  arg, ref valueStart, true);
			if (intValue.HasValue)
			{
				argValue = Array.Find(values, delegate(ArgValue value) { return value.numericValue == intValue.Value; });
				if (argValue == null)
				{
					// An unmatched value raises ArgumentException, while a missing value raises
					// FormatException, so callers must handle both exception types.
					throw new ArgumentException( string.Format( CultureInfo.CurrentCulture, "Invalid argument value '{0}'", intValue ) );
				}
			}
			else
			{
				// If the integer try already moved valueStart past ':', no colon remains for this
				// read, and it takes the rest of the switch as it stands.
				string name = ReadRequiredValue(args, ref index,  arg, false, ref valueStart);

				argValue = Array.Find(values, 
					delegate(ArgValue value) { return string.Compare(value.name, name, StringComparison.InvariantCultureIgnoreCase) == 0; });
				if (argValue == null)
				{
					throw new ArgumentException( string.Format( CultureInfo.CurrentCulture, "Invalid argument value '{0}'", name ) );
				}
			}

			return argValue.value;
		}

		/// <summary>
		/// Reads an on/off flag and never consumes elements of args. A bare switch means true.
		/// Otherwise only the first character after an optional ':' is examined: "/dt-" and "/dt:0"
		/// give false, "/dt+" and "/dt:1abc" give true, and anything else throws.
		/// </summary>
		private static bool ReadOptionalValue( string arg, ref int valueStart )
		{
			if ( valueStart == arg.Length )
			{
				return true;
			}

			if ( arg[valueStart] == ':')
			{
				valueStart++;
			}

			if (valueStart == arg.Length)
			{
				throw new FormatException( string.Format( CultureInfo.CurrentCulture, "Expected value after ':' in argument: {0}", arg ) );
			}

			char c = arg[valueStart];
			switch(c )
			{
				case '+':
				case '1':
					return true;
				case '-':
				case '0':
					return false;
				default:
					throw new FormatException( string.Format( CultureInfo.CurrentCulture, "Unexpected character after argument: {0}", arg ) );
			}
		}

		/// <summary>
		/// Joins args from index to the end with single spaces, wrapping any element that contains
		/// a space in quotes. For example, ["a b", "c"] becomes "\"a b\" c". Only the space
		/// character triggers quoting, and quote characters inside an element are copied as they
		/// are. If index is at or past the end, the result is an empty string.
		/// </summary>
		private static string ConvertPostSmartToQuotedParams( string[] args, int index )
		{
			StringBuilder builder = new StringBuilder();

			for (int i = index; i < args.Length; i++)
			{
				if ( builder.Length > 0 )
				{
					builder.Append(" ");
				}

				bool quote = (args[i].IndexOf(' ') >= 0);

				if (quote)
				{
					builder.Append("\"");
				}
				builder.Append(args[i]);
				if (quote)
				{
					builder.Append("\"");
				}
			}

			return builder.ToString();
		}

		public bool HasArgument( ProfilerArgument arg )
		{
			return mArguments.Contains( arg );
		}

		/// <summary>
		/// The Hashtable indexer returns null for a missing key. A null result can therefore mean
		/// absent or stored as null, and HasArgument tells the two apart.
		/// </summary>
		public object GetArgument( ProfilerArgument arg )
		{
			return mArguments[arg];
		}
		
		/// <summary>
		/// ProgramName, OpenName, ProjectName and ServiceName turn a null field into an empty
		/// string, so callers can test the name without a null check.
		/// </summary>
		public string ProgramName
		{
			get
			{
				if (mProgram == null)
				{
					return "";
				}
				else
				{
					return mProgram;
				}				
			}
		}

		public string OpenName
		{
			get
			{
				if (mOpen == null)
				{
					return "";
				}
				else
				{
					return mOpen;
				}				
			}
		}

		public string ProjectName
		{
			get
			{
				if (mProject == null)
				{
					return "";
				}
				else
				{
					return mProject;
				}				
			}
		}

		public string ServiceName
		{
			get
			{
				if (mService == null)
				{
					return "";
				}
				else
				{
					return mService;
				}				
			}
		}

		public string ArgumentsTail
		{
			get
			{
				return mArgumentTail;
			}
		}

		/// <summary>
		/// True once any message has been recorded, such as the response-file read failure.
		/// </summary>
		public bool HasIllegalArguments
		{
			get
			{
				return mIllegalParameter.Length > 0;
			}
		}

		public string IllegalArgumentsMessage
		{
			get
			{
				return mIllegalParameter;
			}
		}
		
		private int Count
		{
			get
			{
				return mArguments.Count;
			}
		}
		
		
		/// <summary>
		/// Unlike the public name properties, this returns mInputFile as it is, including null.
		/// </summary>
		private string InputFile
		{
			get
			{
				return mInputFile;
			}
		}
	}
}
