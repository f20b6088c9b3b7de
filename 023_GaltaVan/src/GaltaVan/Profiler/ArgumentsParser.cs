/*
 * Parses a profiler command line into a table of typed option values, validates it, and exposes
 * the results along with a single error message. The constructor drives every step. ParseArguments
 * walks the tokens and expands @response files recursively. It hands each /name or -name token to
 * ParseArgument, which matches it against availableArguments and calls a typed value parser that
 * may also consume the following token. Values are stored in parsedArguments keyed by
 * ProfilerArgument, so aliases share one slot. The constructor then runs the mutual-exclusion
 * checks and ValidateProcessArgs, and each stage stops at the first problem by setting
 * illegalArgumentsMessage.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Text;
using GaltaVan.Diagnostics;

namespace GaltaVan.Profiler
{
	/// <summary>
	/// All parsing and validation happen in the constructor, so the public members are read-only
	/// views of its outcome. A caller should check HasIllegalArguments before trusting ProgramName,
	/// OpenName, ProjectName, ServiceName or ArgumentsTail, because parsing stops at the first
	/// error and later fields may be left unset.
	/// </summary>
	[EditorBrowsable( EditorBrowsableState.Never )]
	internal sealed class ArgumentsParser
	{
		#region ArgumentType
		/// <summary>
		/// Selects which value parser ParseArgument runs for an entry, and so whether the option
		/// may consume the next token. Void, Bool and OptionalString never read the next token.
		/// Int, String, IntOrString and Enum take the following token when nothing is attached to
		/// the name.
		/// </summary>
		private enum ArgumentType
		{
			/// <summary>
			/// Takes no value at all; ParseArgument rejects any character after the name and stores
			/// null, so presence is visible only through HasArgument.
			/// </summary>
			Void = 0,
			/// <summary>
			/// A bare switch means true; '+', '1', '-' or '0' may follow the name, optionally after
			/// ':'.
			/// </summary>
			Bool = 1,
			String = 2,			// Required string
			OptionalString = 3,	// Optional string
			/// <summary>
			/// Parsed with the invariant culture, either attached as /ms:5 or /ms5 or taken from
			/// the next token as /ms 5.
			/// </summary>
			Int = 4,
			/// <summary>
			/// Tried as an integer first; if that fails the same text is read as a string, so /a
			/// 1234 stores the int 1234 and /a notepad stores the string "notepad".
			/// </summary>
			IntOrString = 5,
			/// <summary>
			/// Accepts either the underlying integer or a case-insensitive value name from the
			/// entry's ArgEnumValue array; the stored value is the boxed enum member.
			/// </summary>
			Enum = 6,
		}

		/// <summary>
		/// Pairs one enum member with the name and integer that ParseEnumArgument compares against
		/// the user's input.
		/// </summary>
		private sealed class ArgEnumValue
		{
			/// <summary>
			/// Compared case-insensitively with the typed text; it comes from Enum.GetName or from
			/// the explicit name passed in.
			/// </summary>
			internal readonly string ValueName;

			/// <summary>
			/// Boxed enum member returned as the option's stored value.
			/// </summary>
			internal readonly object EnumValue;

			/// <summary>
			/// Underlying value from Convert.ToInt32, compared against numeric input.
			/// </summary>
			internal readonly int Value;

			/// <summary>
			/// Uses the member's declared name, so /pl:Sampling matches ProfilingLevel.Sampling.
			/// </summary>
			internal ArgEnumValue(object enumValue)
			{
				ValueName = Enum.GetName( enumValue.GetType(), enumValue );
				EnumValue = enumValue;
				Value = Convert.ToInt32( enumValue );
			}

			/// <summary>
			/// Uses a chosen spelling instead of the declared name. The profileprocess entry relies
			/// on this so that "first" selects AllowedProcess.AllowFirst, and the declared name
			/// then no longer matches.
			/// </summary>
			internal ArgEnumValue(object enumValue, string name)
			{
				ValueName = name;
				EnumValue = enumValue;
				Value = Convert.ToInt32( enumValue );
			}
		}
		#endregion ArgumentType

		#region ArgumentInfo
		/// <summary>
		/// Describes one accepted spelling of an option: its ProfilerArgument key, long and short
		/// names, value type and the arguments it conflicts with. Several entries can share one
		/// key, which is how aliases such as help and ?, or asp and iis, land in the same parsed
		/// slot.
		/// </summary>
		private sealed class ArgumentInfo
		{
			private ProfilerArgument arg;
			private string longName;
			private string shortName;
			/// <summary>
			/// When set, ParseArguments stops after this option and turns every remaining token
			/// into ArgumentsTail.
			/// </summary>
			private bool isLastArgument;
			private bool m_isObsolete;
			private ArgumentType type;
			private ArgEnumValue[] m_enumValues;
			/// <summary>
			/// Arguments that conflict with this one when both are present with a non-false value;
			/// null means no per-entry restriction.
			/// </summary>
			private ProfilerArgument[] invalidCombinations;

			/// <summary>
			/// The short name defaults to the long name, so the option has a single spelling.
			/// </summary>
			internal ArgumentInfo(ProfilerArgument arg, string longName, ArgumentType type)
			{
				this.arg = arg;
				this.longName = longName;
				this.shortName = longName;
				this.type = type;
			}

			/// <summary>
			/// Declares a Void option with a single spelling.
			/// </summary>
			internal ArgumentInfo(ProfilerArgument arg, string longName)
			{
				this.arg = arg;
				this.longName = longName;
				this.shortName = longName;
				this.type = ArgumentType.Void;
			}

			internal ArgumentInfo(ProfilerArgument arg, string longName, string shortName, ArgumentType type, bool isObsolete)
			{
				this.arg = arg;
				this.longName = longName;
				this.shortName = shortName;
				this.type = type;
				m_isObsolete = isObsolete;
			}
			internal ArgumentInfo(ProfilerArgument arg, string longName, string shortName, ArgumentType type)
			{
				this.arg = arg;
				this.longName = longName;
				this.shortName = shortName;
				this.type = type;
			}

			/// <summary>
			/// Fixes the type to Enum; the array supplies every value the option accepts.
			/// </summary>
			internal ArgumentInfo(ProfilerArgument arg, string longName, string shortName, ArgEnumValue[] enumValues)
			{
				this.arg = arg;
				this.longName = longName;
				this.shortName = shortName;
				this.type = ArgumentType.Enum;
				m_enumValues = enumValues;
			}

			internal ArgumentInfo(ProfilerArgument arg, string longName, string shortName, ArgumentType type, ProfilerArgument[] invalidCombinations)
			{
				this.arg = arg;
				this.longName = longName;
				this.shortName = shortName;
				this.type = type;
				this.invalidCombinations = invalidCombinations;
			}

			/// <summary>
			/// The only constructor that sets IsLastArgument; in the table it is passed true only
			/// by the program entry.
			/// </summary>
			internal ArgumentInfo(ProfilerArgument arg, string longName, string shortName, ArgumentType type, bool isLastArgument, ProfilerArgument[] invalidCombinations )
			{
				this.arg = arg;
				this.longName = longName;
				this.shortName = shortName;
				this.type = type;
				this.isLastArgument = isLastArgument;
				this.invalidCombinations = invalidCombinations;
			}

			#region Properties
			internal ProfilerArgument Argument
			{
				get { return arg; }
			}

			internal string LongName
			{
				get { return longName; }
			}

			internal string ShortName
			{
				get { return shortName; }
			}

			internal ArgumentType ArgType
			{
				get { return type; }
			}

			/// <summary>
			/// May be null, which CheckInvalidCombinations treats as no restriction.
			/// </summary>
			internal ProfilerArgument[] InvalidCombinations
			{
				get { return invalidCombinations; }
			}

			internal bool IsLastArgument
			{
				get { return isLastArgument; }
			}

			internal ArgEnumValue[] EnumValues
			{
				get { return m_enumValues; }
			}
			#endregion Properties
		}
		#endregion ArgumentInfo

		/// <summary>
		/// Groups of mutually exclusive arguments, applied on top of each entry's own list. When
		/// any member of a group is present and enabled, every other enabled member of that group
		/// is a conflict. The single group covers the ways of choosing a target, including
		/// remoteagent, whose entry has no list of its own.
		/// </summary>
		private static ProfilerArgument[][] InvalidCombinations = new ProfilerArgument[][]
		                                                          	{
		                                                          		new ProfilerArgument[] { ProfilerArgument.Service, ProfilerArgument.ASP, ProfilerArgument.Attach, ProfilerArgument.DbgAttach, ProfilerArgument.Import, ProfilerArgument.SilverlightUrl, ProfilerArgument.SilverlightXap, ProfilerArgument.RemoteService },
		                                                          	};

		/// <summary>
		/// Searched in order both by ParseArgument, by name, and by GetArgumentInfo, by key. For
		/// keys that appear more than once, the first entry supplies the short name used in
		/// messages: /? for help, /asp for iis and /np for lowimpactprofiling. Name matching is
		/// exact apart from case, so short names such as "a" and "asp" do not collide.
		/// </summary>
		private static readonly ArgumentInfo[] availableArguments = new ArgumentInfo[]
		                                                            	{
		                                                            		new ArgumentInfo( ProfilerArgument.Open, "open", ArgumentType.String ),
		                                                            		new ArgumentInfo( ProfilerArgument.Help, "?", ArgumentType.Void ),
		                                                            		new ArgumentInfo( ProfilerArgument.Help, "help", ArgumentType.Void ),
		                                                            		new ArgumentInfo( ProfilerArgument.NoUI, "noui" ),

		                                                            		new ArgumentInfo( ProfilerArgument.RootIdentification, "rootidentification", "ri", ArgumentType.Bool, new ProfilerArgument[0]),

																			new ArgumentInfo( ProfilerArgument.DisableInlining, "disableinlining", "di", ArgumentType.Bool, new[] { ProfilerArgument.Attach }),
		                                                            		new ArgumentInfo( ProfilerArgument.DisposeTracker, "disposetracker", "dt", ArgumentType.Bool, new[] { ProfilerArgument.Attach } ),
		                                                            		new ArgumentInfo( ProfilerArgument.NativeProfiling, "nativeprofiling", "np", ArgumentType.Bool, new []{ ProfilerArgument.DisableInlining, ProfilerArgument.DelayCleanup } ),
		                                                            		new ArgumentInfo( ProfilerArgument.HeapUtil, "heaputil", "hu", ArgumentType.Bool),
		                                                            		new ArgumentInfo( ProfilerArgument.CollectRealtime, "collectrealtime", "cr", ArgumentType.Bool, new[] { ProfilerArgument.Attach }),
		                                                            		new ArgumentInfo( ProfilerArgument.MaxCollectedMemory, "maxgraphmemory", "mg", ArgumentType.Int ),
		                                                            		new ArgumentInfo( ProfilerArgument.MaxUncollectedMemory, "maxnographmemory", "mng", ArgumentType.Int ),
		                                                            		new ArgumentInfo( ProfilerArgument.SessionPrompt, "sessionprompt", "sp", ArgumentType.Bool ),
		                                                            		new ArgumentInfo( ProfilerArgument.SessionFolder, "sessionfolder", "sfl", ArgumentType.String ),
		                                                            		new ArgumentInfo( ProfilerArgument.SessionFile, "sessionfile", "sf", ArgumentType.String ),
		                                                            		new ArgumentInfo( ProfilerArgument.MemLeakPrompt, "memleakprompt", "mlp", ArgumentType.Bool ),
		                                                            		new ArgumentInfo( ProfilerArgument.MemLeakCollect, "memleakcollect", "mlc", ArgumentType.Bool ),
		                                                            		new ArgumentInfo( ProfilerArgument.MemLeakStartUI, "memleakstartui", "mlui", ArgumentType.Bool ),
		                                                            		new ArgumentInfo( ProfilerArgument.MemLeakStopSession, "memleakstopsession", "mlss", ArgumentType.Bool ),
		                                                            		new ArgumentInfo( ProfilerArgument.MemLeakSuspend, "memleaksuspend", "mlsu", ArgumentType.Bool ),
		                                                            		new ArgumentInfo( ProfilerArgument.ResourceTracker, "resourcetracker", "rt", ArgumentType.Bool),
		                                                            		new ArgumentInfo( ProfilerArgument.ReturnPassthrough, "passthrough", "pt", ArgumentType.Bool),
		                                                            		new ArgumentInfo( ProfilerArgument.AutoSaveSnapshots, "autosavesnapshot", "as", ArgumentType.Bool),
		                                                            		new ArgumentInfo( ProfilerArgument.IncludeInstanceData, "includeinstancedata", "iid", ArgumentType.Bool),
		                                                            		new ArgumentInfo( ProfilerArgument.AllowSessionSelect, "snapshotselect", "ss", ArgumentType.Bool),
                                                                            new ArgumentInfo( ProfilerArgument.MaxSoftwareSnapshots, "maxsnapshots", "ms", ArgumentType.Int ),

		                                                            		new ArgumentInfo( ProfilerArgument.LoadDebugSymbols, "debugsymbols", "dbg", ArgumentType.Bool ),
		                                                            		new ArgumentInfo( ProfilerArgument.WorkingDir, "workingdir", "wd", ArgumentType.String, false ),

		                                                            		// Application info (can't specify both project, file and program at the same time)
		                                                            		new ArgumentInfo( ProfilerArgument.Program, "program", "p", ArgumentType.String, true,
		                                                            		                  new[]
		                                                            		                  	{
		                                                            		                  		ProfilerArgument.Service, ProfilerArgument.ASP, ProfilerArgument.Attach,
		                                                            		                  		ProfilerArgument.DbgAttach,
		                                                            		                  		ProfilerArgument.Import,
		                                                            		                  		ProfilerArgument.SilverlightUrl,
		                                                            		                  		ProfilerArgument.SilverlightXap
		                                                            		                  	}),
		                                                            		new ArgumentInfo( ProfilerArgument.Service, "service", "svc", ArgumentType.String, false,
		                                                            		                  new[]
		                                                            		                  	{
		                                                            		                  		ProfilerArgument.Program, ProfilerArgument.ASP, ProfilerArgument.Attach,
		                                                            		                  		ProfilerArgument.DbgAttach,
		                                                            		                  		ProfilerArgument.Import,
		                                                            		                  		ProfilerArgument.SilverlightUrl,
		                                                            		                  		ProfilerArgument.SilverlightXap
		                                                            		                  	}),
		                                                            		new ArgumentInfo( ProfilerArgument.ASP, "asp", "asp", ArgumentType.Void,
		                                                            		                  new[]
		                                                            		                  	{
		                                                            		                  		ProfilerArgument.Program, ProfilerArgument.Service, ProfilerArgument.Attach,
		                                                            		                  		ProfilerArgument.DbgAttach,
		                                                            		                  		ProfilerArgument.Import,
		                                                            		                  		ProfilerArgument.SilverlightUrl,
		                                                            		                  		ProfilerArgument.SilverlightXap
		                                                            		                  	}),
		                                                            		// Support alias argument for IIS rather than ASP.NET
		                                                            		new ArgumentInfo( ProfilerArgument.ASP, "iis", "iis", ArgumentType.Void,
		                                                            		                  new[]
		                                                            		                  	{
		                                                            		                  		ProfilerArgument.Program, ProfilerArgument.Service, ProfilerArgument.Attach,
		                                                            		                  		ProfilerArgument.DbgAttach,
		                                                            		                  		ProfilerArgument.Import,
		                                                            		                  		ProfilerArgument.SilverlightUrl,
		                                                            		                  		ProfilerArgument.SilverlightXap
		                                                            		                  	}),
		                                                            		new ArgumentInfo( ProfilerArgument.Attach, "attach", "a", ArgumentType.IntOrString, false,
		                                                            		                  new[]
		                                                            		                  	{
		                                                            		                  		ProfilerArgument.Program, ProfilerArgument.Service, ProfilerArgument.ASP,
		                                                            		                  		ProfilerArgument.Import, ProfilerArgument.DbgAttach,
		                                                            		                  		ProfilerArgument.SilverlightUrl,
		                                                            		                  		ProfilerArgument.SilverlightXap
		                                                            		                  	}),
		                                                            		new ArgumentInfo( ProfilerArgument.DbgAttach, "dbgattach", "da", ArgumentType.IntOrString, false,
		                                                            		                  new[]
		                                                            		                  	{
		                                                            		                  		ProfilerArgument.Program, ProfilerArgument.Service, ProfilerArgument.ASP,
		                                                            		                  		ProfilerArgument.Import, ProfilerArgument.Attach,
		                                                            		                  		ProfilerArgument.SilverlightUrl,
		                                                            		                  		ProfilerArgument.SilverlightXap
		                                                            		                  	}),
		                                                            		new ArgumentInfo( ProfilerArgument.SilverlightXap, "silverlightxap", "slx", ArgumentType.String, false,
		                                                            		                  new[]
		                                                            		                  	{
		                                                            		                  		ProfilerArgument.Program, ProfilerArgument.Service, ProfilerArgument.ASP,
		                                                            		                  		ProfilerArgument.Import, ProfilerArgument.Attach,
		                                                            		                  		ProfilerArgument.SilverlightUrl
		                                                            		                  	}),
		                                                            		new ArgumentInfo( ProfilerArgument.SilverlightUrl, "silverlighturl", "slu", ArgumentType.String, false,
		                                                            		                  new[]
		                                                            		                  	{
		                                                            		                  		ProfilerArgument.Program, ProfilerArgument.Service, ProfilerArgument.ASP,
		                                                            		                  		ProfilerArgument.Import, ProfilerArgument.Attach,
		                                                            		                  		ProfilerArgument.SilverlightXap
		                                                            		                  	}),
		                                                            		new ArgumentInfo( ProfilerArgument.SilverlighOob, "outofbrowser", "oob", ArgumentType.Bool),

																			new ArgumentInfo( ProfilerArgument.EnableLogging, "log", ArgumentType.OptionalString),
																			new ArgumentInfo( ProfilerArgument.DebugMode, "debugmode", ArgumentType.Bool),

		                                                            		// Project support
		                                                            		new ArgumentInfo( ProfilerArgument.Project, "project", "prj", ArgumentType.String ),
		                                                            		new ArgumentInfo( ProfilerArgument.SaveProject, "saveproject", "sprj", ArgumentType.Bool ),
		                                                            		new ArgumentInfo( ProfilerArgument.CollectAndExit, "collectandstop", "cs", ArgumentType.Int ),
		                                                            		new ArgumentInfo( ProfilerArgument.AutoCollect, "autocollect", "ac", ArgumentType.Int ),

		                                                            		new ArgumentInfo( ProfilerArgument.HeapWalk, "heapwalk", "hw", ArgumentType.Bool),
		                                                            		new ArgumentInfo( ProfilerArgument.AppDomainTracker, "appdomaintracker", "adt", ArgumentType.Bool ),
		                                                            		new ArgumentInfo( ProfilerArgument.ThreadTracker, "threadtracker", "tt", ArgumentType.Bool ),
		                                                            		new ArgumentInfo( ProfilerArgument.PGO, "pgo", ArgumentType.Void),

		                                                            		new ArgumentInfo( ProfilerArgument.BasePath, "basepath", ArgumentType.String),
		                                                            		new ArgumentInfo( ProfilerArgument.CallbackBasePath, "callbackbasepath", ArgumentType.String ),
		                                                            		new ArgumentInfo( ProfilerArgument.AppDataPath, "appdatapath", ArgumentType.String ),
		                                                            		new ArgumentInfo( ProfilerArgument.ShadowSymbols, "shadowsymbols", ArgumentType.Bool),
		                                                            		new ArgumentInfo(ProfilerArgument.Install, "persistentregister", "pr", ArgumentType.Void),
		                                                            		new ArgumentInfo(ProfilerArgument.LocalInstall, "register", "r", ArgumentType.Void ),
		                                                            		new ArgumentInfo(ProfilerArgument.ProfilingLevel, "profilinglevel", "pl",
		                                                            		                 new ArgEnumValue[]
		                                                            		                 	{
		                                                            		                 		new ArgEnumValue(ProfilingLevel.ApiTimeCollectionTimeStack),
		                                                            		                 		new ArgEnumValue(ProfilingLevel.ApiTimeStackTrace),
		                                                            		                 		new ArgEnumValue(ProfilingLevel.ApiTimeCollectionTime),
		                                                            		                 		new ArgEnumValue(ProfilingLevel.Sampling),
		                                                            		                 	}),
		                                                            		new ArgumentInfo(ProfilerArgument.InstanceTracking, "instancetracking", "it",
		                                                            		                 new ArgEnumValue[]
		                                                            		                 	{
		                                                            		                 		new ArgEnumValue(InstanceTracking.NoTracking),
		                                                            		                 		new ArgEnumValue(InstanceTracking.Sizes),
		                                                            		                 		new ArgEnumValue(InstanceTracking.SizeLifetimes)
		                                                            		                 	}),
		                                                            		new ArgumentInfo( ProfilerArgument.PeakSnapshot, "peaksnapshot", "ps", ArgumentType.Bool, new[] { ProfilerArgument.Attach, ProfilerArgument.DbgAttach, ProfilerArgument.Import } ),
		                                                            		new ArgumentInfo(ProfilerArgument.PeakSnapshotTreshold, "peaksnapshottreshold", "pst", ArgumentType.Int),

		                                                            		new ArgumentInfo(ProfilerArgument.InstallAndRegister, "installandregister", ArgumentType.String),
		                                                            		// Display/enable the control panel
		                                                            		new ArgumentInfo(ProfilerArgument.ControlPanel, "controlpanel", "cp", ArgumentType.Bool),
		                                                            		new ArgumentInfo(ProfilerArgument.Release, "release", ArgumentType.Bool),
		                                                            		new ArgumentInfo(ProfilerArgument.Import, "import", "i", ArgumentType.String, new[] {ProfilerArgument.Program, ProfilerArgument.Service, ProfilerArgument.Attach, ProfilerArgument.DbgAttach, ProfilerArgument.ASP} ),

		                                                            		new ArgumentInfo(ProfilerArgument.RemoteService, "remoteagent", "ra", ArgumentType.Bool),
																			new ArgumentInfo(ProfilerArgument.RemoteAgentPort, "remoteagentport", "rap", ArgumentType.Int),
																			new ArgumentInfo(ProfilerArgument.AppPools, "apppools", "ap", ArgumentType.String),
		                                                            	
																			new ArgumentInfo(ProfilerArgument.ProcessSelection, "profileprocess", "pp", new[]
																				{
																					new ArgEnumValue(AllowedProcess.AllowStopped, "all"),
																					new ArgEnumValue(AllowedProcess.AllowFirst, "first"),
																					new ArgEnumValue(AllowedProcess.NoAllow, "started"),
																				}),
																			new ArgumentInfo(ProfilerArgument.EnableLowTrust, "lowtrust", ArgumentType.Void),
                                                                            new ArgumentInfo(ProfilerArgument.NativeProfiling, "lowimpactprofiling", "lip", ArgumentType.Bool, new[] { ProfilerArgument.DisableInlining, ProfilerArgument.DelayCleanup }),

                                                                            new ArgumentInfo( ProfilerArgument.DelayCleanup, "delaycleanup", "dc", ArgumentType.Bool, new []{ ProfilerArgument.CollectRealtime })
		                                                            	};

		/// <summary>
		/// Options that only apply once something is being profiled. When no program, project,
		/// service, ASP, attach, import or Silverlight target was given, ValidateProcessArgs lists
		/// whichever of these were supplied, in this array's order.
		/// </summary>
		private static ProfilerArgument[] SessionArguments
			= new ProfilerArgument[]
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
					ProfilerArgument.PeakSnapshotTreshold,
				};


		/// <summary>
		/// Maps each ProfilerArgument to its value: null for Void options, or a bool, int, string
		/// or boxed enum member. HasArgument reports the presence of a key, not its value, so a
		/// switch turned off with /dt- still counts as supplied.
		/// </summary>
		private Hashtable parsedArguments = new Hashtable();
		private string projName;
		private string openName;
		private string serviceName;
		private string programName;
		/// <summary>
		/// Token array handed to ParseArguments and exposed through Arguments; it is an empty array
		/// when args is null.
		/// </summary>
		private string[] arguments;
		/// <summary>
		/// Tokens after the profiled program's name, re-joined by BuildArgumentsTail so they can be
		/// passed on to that program.
		/// </summary>
		private string argumentsTail = "";
		/// <summary>
		/// First token that is neither an option nor a response file; ValidateProcessArgs
		/// classifies it as a session, project or program.
		/// </summary>
		private string unnamedArgument = "";
		/// <summary>
		/// Empty means no error; each stage sets it and returns, and HasIllegalArguments only tests
		/// it for being non-empty.
		/// </summary>
		private string illegalArgumentsMessage = "";

		/// <summary>
		/// Parsing runs first. Then each present argument whose value is not false is checked
		/// against every InvalidCombinations group that contains it, and then against its own list.
		/// Hashtable enumeration order is unspecified, so the order of the two names in a conflict
		/// message can vary: /a 123 /p app.exe may report /a and /p or /p and /a.
		/// ValidateProcessArgs runs only when nothing earlier failed.
		/// </summary>
		public ArgumentsParser(string[] args)
		{
			ParseArguments(args);

            foreach (ProfilerArgument argument in parsedArguments.Keys)
			{
				ArgumentInfo argInfo = GetArgumentInfo(argument);
				object value = parsedArguments[argument];

				// Null from a Void option is not a bool, so Void switches always take part; only a
				// Bool set to false is exempt.
				if (!(value is bool) || ((bool)value))
				{
					foreach (ProfilerArgument[] combo in InvalidCombinations)
					{
						ProfilerArgument[] combo2 = combo;
						// Only groups that contain this argument constrain it.
						if (Array.FindIndex(combo2, ai => ai == argInfo.Argument) >= 0)
						{
							if (CheckInvalidCombinations(argInfo, value, combo))
							{
								return;
							}
						}
					}
					// GetArgumentInfo returned the first entry for this key, so an alias is
					// checked with that entry's list.
					if (CheckInvalidCombinations(argInfo, value, argInfo.InvalidCombinations))
					{
						return;
					}
				}
			}
			if (!HasIllegalArguments)
				ValidateProcessArgs();
		}

		/// <summary>
		/// Returns true and records the message at the first entry of ic that is present with a
		/// non-false value, skipping the argument itself; both names in the message are short
		/// names. Example: /di with /a gives "You cannot use both the /di and /a arguments
		/// simultaneously.", while /di- with /a passes because a false Bool on either side never
		/// conflicts.
		/// </summary>
		private bool CheckInvalidCombinations(ArgumentInfo argInfo, object value, ProfilerArgument[] ic)
		{
			if (ic != null)
			{
				for (int pai = 0; pai < ic.Length; ++pai)
				{
					if (ic[pai] != argInfo.Argument)
					{
						if (parsedArguments.Contains(ic[pai]))
						{
							object val2 = parsedArguments[ic[pai]];
							// A Bool switch explicitly turned off is treated as absent for
							// conflict purposes.
							if (!(val2 is bool) || ((bool)val2))
							{
								ArgumentInfo info3 = GetArgumentInfo(ic[pai]);
								illegalArgumentsMessage =
									String.Format(
										CultureInfo.CurrentCulture,
										"You cannot use both the /{0} and /{1} arguments simultaneously.",
										argInfo.ShortName, info3.ShortName);
								return true;
							}
						}
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Raw tokens last passed to ParseArguments.
		/// </summary>
		internal string[] Arguments
		{
			get { return arguments; }
		}

		/// <summary>
		/// Splits a response file into the same kind of tokens ParseArguments expects from a
		/// command line. Each line is cut at its first '#' and trailing whitespace is dropped. An
		/// option name such as /sf becomes its own token and its value becomes the next one. An
		/// unquoted value runs to the end of the line, a quoted one to the closing quote. Example:
		/// /sf:"C:\My Sessions\a.prfsession" # note yields /sf and C:\My Sessions\a.prfsession.
		/// </summary>
		private string[] GetArgsFromResponseFile(string responseFileName)
		{
			try
			{
				ArrayList argList = new ArrayList();
				using (TextReader reader = new StreamReader(responseFileName))
				{
					string line = reader.ReadLine();
					while (line != null)
					{
						int currPos = 0;
						//Remove comment
						int lineEnd = line.IndexOf('#');
						// With no '#', the whole line is content.
						if (lineEnd < 0) lineEnd = line.Length;

						// Remove potential trailing spaces
						while (lineEnd > currPos && Char.IsWhiteSpace(line[lineEnd - 1]))
							--lineEnd;

						// Each pass extracts an optional option-name token followed by an optional
						// value token.
						while (currPos < lineEnd)
						{
							// Remove potential leading spaces
							while (currPos < lineEnd && Char.IsWhiteSpace(line[currPos]))
								++currPos;

							int argEnd;

							// currPos is below lineEnd here because trailing whitespace was
							// trimmed earlier, so skipping leading whitespace stops on a non-space
							// character.
							if (line[currPos] == '-' || line[currPos] == '/')
							{
								// Named argument detected
								argEnd = currPos + 1;
								for (argEnd = currPos + 1; argEnd < lineEnd; ++argEnd)
								{
									char ch = line[argEnd];
									// The name stops at whitespace or ':', so /sf:x and /sf x both
									// produce the token /sf.
									if (Char.IsWhiteSpace(ch) || ch == ':') break;
								}
								argList.Add(line.Substring(currPos, argEnd - currPos));
							}
							else
							{
								// With no prefix, the text from here is a bare value, such as a
								// program path.
								argEnd = currPos;
							}
							// Named argument name detected, or no named argument

							currPos = argEnd;
							// Records whether a quote preceded the value, which moves the value's
							// end from the end of the line to the next quote.
							bool hadQuotes = false;
							// Locate the start of the argument
							while (currPos < lineEnd)
							{
								char ch = line[currPos];
								if (ch == '"')
									hadQuotes = true;
								// Colons, quotes and whitespace are skipped, so /p: "x" and /p x
								// both reach x.
								if (ch != ':' && ch != '"' && !Char.IsWhiteSpace(ch))
									break;
								++currPos;
							}

							//Locate the end of the argument
							if (hadQuotes)
							{
								argEnd = currPos;
								while (argEnd < lineEnd)
								{
									if (line[argEnd] == '"')
										break;
									++argEnd;
								}
							}
							else
							{
								// An unquoted value keeps inner spaces and runs to the end of the
								// trimmed line, so /p a.exe -v yields /p and "a.exe -v". After a
								// switch such as /dt, a following /cr still arrives as its own
								// token and is parsed as an option.
								argEnd = lineEnd;
							}
							//Add the un-named argument
							if (currPos < argEnd)
							{
								argList.Add(line.Substring(currPos, argEnd - currPos));
							}
							currPos = argEnd;
							// Steps over the closing quote so the next pass starts after it; an
							// unclosed quote takes the rest of the line.
							if (currPos < lineEnd && line[currPos] == '"') ++currPos;
						}
						line = reader.ReadLine();
					}
				}
				return (string[])argList.ToArray(typeof (string));
			}
			catch (Exception ex)
			{
				// Exceptions ExceptionManager judges fatal propagate; any other failure, such as a
				// missing file, falls through to the error message and an empty token list.
				if (ExceptionManager.IsFatalException(ex))
					throw;
			}
			illegalArgumentsMessage = String.Format(CultureInfo.CurrentCulture, "Failed to read response file \"{0}\"", responseFileName);
			return new string[0];
		}

		/// <summary>
		/// Consumes tokens left to right, with ParseArgument advancing argIndex past the option and
		/// any value it reads. It stops at the first error, at the first bare token, or after an
		/// option marked IsLastArgument. Example: the tokens /dt, app.exe, -x and "a b" store
		/// DisposeTracker=true, set unnamedArgument to app.exe and make the tail -x "a b".
		/// </summary>
		private void ParseArguments(string[] args)
		{
			if (args != null)
			{
				arguments = args;

				// There is no increment in the loop header: each branch either advances argIndex
				// itself or returns.
				for (int argIndex = 0; argIndex < args.Length; )
				{
					string arg = args[argIndex];
					if (arg.StartsWith("/") || arg.StartsWith("-"))
					{
						ArgumentInfo argInfo;
						object value;
						try
						{
							// Returns null for an unknown name and throws FormatException for a
							// malformed value; both become the error message.
							argInfo = ParseArgument(args, ref argIndex, out value);
							if (argInfo == null)
							{
								illegalArgumentsMessage = String.Format(CultureInfo.CurrentCulture, "Unknown argument: {0}", arg);
								return;
							}
						}
						catch (FormatException ex)
						{
							illegalArgumentsMessage = ex.Message;
							return;
						}

						// Keys are ProfilerArgument values, so repeating an option under an alias,
						// as /help and /?, is also a duplicate; the message quotes the token as
						// typed.
						if (parsedArguments.Contains(argInfo.Argument))
						{
							illegalArgumentsMessage =
								String.Format(CultureInfo.CurrentCulture, "The argument \"{0}\" has been supplied more than once.", arg);
							return;
						}
						else
						{
							parsedArguments[argInfo.Argument] = value;
							// Only the program entry has this flag, so /p app.exe -v passes -v to
							// the program instead of parsing it.
							if (argInfo.IsLastArgument)
							{
								argumentsTail = BuildArgumentsTail(args, argIndex);
								return;
							}
						}
					}
					else if (arg.StartsWith("@"))
					{
						// The text after '@' is the file path, as in @opts.txt.
						string respFileName = arg.Substring(1);
						string[] rargs = GetArgsFromResponseFile(respFileName);
						// Set only when reading the file failed.
						if (illegalArgumentsMessage.Length > 0) return;
						// The recursion shares parsedArguments, so an option given both in the
						// file and on the command line counts as supplied twice.
						ParseArguments(rargs);
						++argIndex;
					}
					else
					{
						// The first bare token is the target; it and the tokens after it are not
						// parsed as options.
						unnamedArgument = arg;
						argumentsTail = BuildArgumentsTail(args, ++argIndex);
						return;
					}
				}
			}
			else
			{
				arguments = new string[0];
			}
		}

		/// <summary>
		/// Returns help text for the common options; tabbed selects a tab-aligned layout, otherwise
		/// the columns are padded with spaces.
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
		/// Cross-checks the choice of target after per-option parsing. It classifies the bare
		/// token, rejects a second session, project or program, allows at most one target and
		/// reports session options used without a target. Example: /prj a.prfproj app.exe is
		/// accepted because a project counts only when no program is named, while /svc x app.exe
		/// fails with "You can only specify one file to open, project to profile, or process to
		/// profile."
		/// </summary>
		private void ValidateProcessArgs()
		{
			if (UnnamedArgument.Length > 0)
			{
				try
				{
					// Check that it is a file - throws argument exception if not
					string ext = Path.GetExtension(UnnamedArgument);

					// The suffix test ignores case: Demo.PRFSESSION opens a session, x.prfproj
					// names a project, and anything else is treated as the program.
					if (UnnamedArgument.ToLower().EndsWith(".prfsession"))
						openName = UnnamedArgument;
					else if (UnnamedArgument.ToLower().EndsWith(".prfproj"))
						projName = UnnamedArgument;
					else
						programName = UnnamedArgument;
				}
				catch (Exception ex)
				{
					if (ExceptionManager.IsFatalException(ex))
						throw;
					illegalArgumentsMessage = "Invalid file name specified.";
					return;
				}
			}

			// A bare session file together with /open is rejected; otherwise /open supplies the
			// name, or null when it is absent.
			if (openName == null)
			{
				openName = GetArgument(ProfilerArgument.Open) as string;
			}
			else if (HasArgument(ProfilerArgument.Open))
			{
				illegalArgumentsMessage = "You cannot specify more than one session file to open.";
				return;
			}

			// The same rule applies to projects: a bare .prfproj together with /prj is an error.
			if (projName == null)
			{
				projName = GetArgument(ProfilerArgument.Project) as string;
			}
			else if (HasArgument(ProfilerArgument.Project))
			{
				illegalArgumentsMessage = "You cannot specify more than one project for profiling.";
				return;
			}

			if (programName == null)
			{
				programName = (string) GetArgument(ProfilerArgument.Program);
			}
			else if (HasArgument(ProfilerArgument.Program))
			{
				illegalArgumentsMessage = "You cannot specify more than one program to profile.";
				return;
			}

			// Counts distinct targets; attach, dbgattach and import do not add to this count.
			int openCount = 0;
			if (openName != null) ++openCount;
			if (programName != null) ++openCount;
			// A project together with an explicit program counts once, so a program may accompany
			// a project.
			if (projName != null && programName == null) ++openCount;
			if (HasArgument(ProfilerArgument.Service)) ++openCount;
			if (HasArgument(ProfilerArgument.ASP)) ++openCount;
			if (HasArgument(ProfilerArgument.SilverlightXap)) ++openCount;
			if (HasArgument(ProfilerArgument.SilverlightUrl)) ++openCount;

			if (openCount > 1)
			{
				illegalArgumentsMessage = "You can only specify one file to open, project to profile, or process to profile.";
				return;
			}

			// Check for unused arguments - in case they are supplied instead of the process
			bool processSpecified = false;
			// serviceName is read only in the else branch, so ServiceName stays empty whenever a
			// program or project is set.
			if (programName != null || projName != null)
			{
				processSpecified = true;
			}
			else
			{
				serviceName = (string) GetArgument(ProfilerArgument.Service);
				if (serviceName != null)
				{
					processSpecified = true;
				}
				else if (HasArgument(ProfilerArgument.ASP))
				{
					processSpecified = true;
				}
				else if (HasArgument(ProfilerArgument.Attach) || HasArgument(ProfilerArgument.DbgAttach) || HasArgument(ProfilerArgument.Import))
				{
					processSpecified = true;
				}
				else if (HasArgument(ProfilerArgument.SilverlightUrl) || HasArgument(ProfilerArgument.SilverlightXap))
				{
					processSpecified = true;
				}
			}
			// Example: /dt /cr with no target yields "The arguments /dt, /cr should not be used
			// unless a process to profile has been specified.", with names in SessionArguments
			// order; /noui alone is reported the same way.
			if (!processSpecified)
			{
				StringBuilder unusedArgs = new StringBuilder();
				int unusedArgsCount = 0;
				for (int i = 0; i < SessionArguments.Length; ++i)
				{
					if (HasArgument(SessionArguments[i]))
					{
						ArgumentInfo info = GetArgumentInfo(SessionArguments[i]);
						if (unusedArgs.Length > 0) unusedArgs.Append(", ");
						// Short names come from the first entry for each key, so
						// lowimpactprofiling is listed as /np.
						unusedArgs.Append("/" + info.ShortName);
						++unusedArgsCount;
					}
				}
				if (unusedArgsCount > 0)
				{
					// Singular and plural wording differ only in "argument is" versus "arguments
					// are" phrasing of the same sentence.
					if (unusedArgsCount == 1)
					{
						illegalArgumentsMessage =
							String.Format(CultureInfo.CurrentCulture,
							              "The argument {0} should not be used unless a process to profile has been specified.",
							              unusedArgs);
					}
					else
						illegalArgumentsMessage =
							String.Format(CultureInfo.CurrentCulture,
							              "The arguments {0} should not be used unless a process to profile has been specified.",
							              unusedArgs);
				}
			}
		}

		/// <summary>
		/// Linear scan that returns the first table entry for the key, which for aliased keys is
		/// the earlier spelling; a key with no entry throws ArgumentException.
		/// </summary>
		private static ArgumentInfo GetArgumentInfo(ProfilerArgument arg)
		{
			for (int i = 0; i < availableArguments.Length; i++)
			{
				if (availableArguments[i].Argument == arg)
				{
					return availableArguments[i];
				}
			}
			throw new ArgumentException("Invalid ProfilerArgument.");
		}

		/// <summary>
		/// Reads one option token and, depending on its type, possibly the next token as its value.
		/// The name is the run of letters or '?' after the one-character prefix, so /mg:100, /mg100
		/// and /mg 100 all name mg, while a lone / or /1 returns null and is reported as unknown.
		/// The first table entry whose long or short name matches, ignoring case, wins. On return
		/// argIndex points past every token consumed.
		/// </summary>
		private static ArgumentInfo ParseArgument(string[] args, ref int argIndex, out object value)
		{
			// Consumes the option token itself; value parsers may advance argIndex further.
			string argStr = args[argIndex++];
			value = null;

			// Find the end of the argument (the first character that's not a letter)
			int endIndex = 1;
			while (endIndex < argStr.Length && IsArgumentChar(argStr[endIndex])) ++endIndex;
			if (endIndex <= 1)
				return null;

			string arg = argStr.Substring(1, endIndex - 1);
			ArgumentInfo argInfo = null;

			foreach (ArgumentInfo programArgInfo in availableArguments)
			{
				if (String.Equals(programArgInfo.LongName, arg, StringComparison.OrdinalIgnoreCase) ||
					String.Equals(programArgInfo.ShortName, arg, StringComparison.OrdinalIgnoreCase))
				{
					argInfo = programArgInfo;
					break;
				}
			}

			if (argInfo == null)
			{
				// Unknown argument, do nothing
			}
			else
				switch (argInfo.ArgType)
				{
					case ArgumentType.Void:
						// Void options reject anything attached, so /noui:1 is a format error.
						if (endIndex < argStr.Length)
						{
							throw new FormatException(
								String.Format(CultureInfo.CurrentCulture, "Unexpected character after argument: {0}", argStr));
						}
						break;
					case ArgumentType.Bool:
						value = ParseBoolArgument(argStr, ref endIndex);
						break;
					case ArgumentType.IntOrString:
						// The optional integer parse leaves argIndex alone when it fails, so the
						// same token is then read as a string.
						value = ParseIntArgument(args, ref argIndex, argStr, ref endIndex, true);
						if (value == null)
							value = ParseStringArgument(args, ref argIndex, argStr, false, ref endIndex);
						break;
					case ArgumentType.Int:
						value = ParseIntArgument(args, ref argIndex, argStr, ref endIndex, false);
						break;
					case ArgumentType.String:
						value = ParseStringArgument(args, ref argIndex, argStr, false, ref endIndex);
						break;
					case ArgumentType.OptionalString:
						value = ParseStringArgument(args, ref argIndex, argStr, true, ref endIndex);
						break;
					case ArgumentType.Enum:
						value = ParseEnumArgument(argInfo.EnumValues, args, ref argIndex, argStr, ref endIndex);
						break;
					default:
						throw new InvalidOperationException(String.Format(CultureInfo.CurrentCulture,
						                                                  "Unexpected argument type '{0}'.",
						                                                  argInfo.ArgType));
				}
			return argInfo;
		}

		/// <summary>
		/// Digits, ':', '+' and '-' end the name, which lets a value follow it directly.
		/// </summary>
		private static bool IsArgumentChar(char ch)
		{
			return Char.IsLetter(ch) || ch == '?';
		}

		/// <summary>
		/// With nothing attached to the name, a required string takes the next token verbatim, even
		/// one starting with '/', as in /open /noui. An optional string returns "" without
		/// consuming anything, so /log alone stores "" and only /log:x.txt supplies text. Attached
		/// text may follow a ':', as /sf:a.prfsession stores a.prfsession; a missing required value
		/// throws FormatException.
		/// </summary>
		private static string ParseStringArgument(string[] args, ref int argIndex, string argStr, bool optional,
		                                          ref int endIndex)
		{
			string value = "";

			if (endIndex == argStr.Length)
			{
				if (!optional)
				{
					if (argIndex < args.Length)
					{
						value = args[argIndex++];
					}
					else
					{
						throw new FormatException(String.Format(CultureInfo.CurrentCulture, "Missing text for argument: {0}",
						                                        argStr));
					}
				}
			}
			else
			{
				// Only one ':' is stripped, so /sf::x stores ":x".
				if (argStr[endIndex] == ':') endIndex++;
				// A trailing ':' with no text is an error, even for an optional string.
				if (endIndex == argStr.Length)
				{
					throw new FormatException(
						String.Format(CultureInfo.CurrentCulture, "Expected text after ':' in argument: {0}", argStr));
				}
				value = argStr.Substring(endIndex);
			}
			return value;
		}

		/// <summary>
		/// Takes the value text attached to the name or from the next token and parses it with the
		/// invariant culture. In optional mode a missing or non-numeric value returns null, and the
		/// next token is consumed only when it parsed; this lets IntOrString and Enum fall back to
		/// a string. In required mode the next token is consumed before Int32.Parse, which throws
		/// FormatException for non-numeric text and OverflowException outside the Int32 range.
		/// </summary>
		private static int? ParseIntArgument(string[] args, ref int argIndex, string argStr, ref int endIndex, bool optional)
		{
			bool commandLineArg = false;
			string valueString;

			if (endIndex == argStr.Length)
			{
				if (argIndex < args.Length)
				{
					valueString = args[argIndex];
					commandLineArg = true;
				}
				else
				{
					if (optional)
						return null;
					throw new FormatException(
						String.Format(CultureInfo.CurrentCulture, "Missing value for argument: {0}", argStr));
				}
			}
			else
			{
				if (argStr[endIndex] == ':') endIndex++;
				if (endIndex == argStr.Length)
				{
					if (optional)
						return null;
					throw new FormatException(
						String.Format(CultureInfo.CurrentCulture, "Expected value after ':' in argument: {0}", argStr));
				}
				valueString = argStr.Substring(endIndex);
			}

			// NumberStyles.Integer accepts a leading sign and surrounding whitespace, so /a -1
			// parses as -1.
			if (optional)
			{
				int value;
				if (Int32.TryParse(valueString, NumberStyles.Integer, NumberFormatInfo.InvariantInfo, out value))
				{
					if (commandLineArg) argIndex++;
                    return value;
				}
				else
				{
					return null;
				}
			}
			else
			{
				if (commandLineArg) argIndex++;
				return Int32.Parse(valueString, CultureInfo.InvariantCulture);
			}
		}

		/// <summary>
		/// Tries the member's integer value first, then a name compared case-insensitively with
		/// ValueName. Example: /pp:first returns AllowedProcess.AllowFirst, while /pp:allowfirst
		/// fails because that entry only knows its explicit names. Either kind of miss throws
		/// ArgumentException naming the rejected value.
		/// </summary>
		private static object ParseEnumArgument(ArgEnumValue[] enumValues, string[] args, ref int argIndex, string argStr,
		                                        ref int endIndex)
		{
			ArgEnumValue enumValue;

			int? iValue = ParseIntArgument(args, ref argIndex, argStr, ref endIndex, true);
			if (iValue != null)
			{
                // Compares against the Convert.ToInt32 value captured in each ArgEnumValue.
                enumValue = Array.Find(enumValues, v => v.Value == iValue);
				if (enumValue == null)
					throw new ArgumentException(String.Format(CultureInfo.CurrentCulture,"Invalid argument value '{0}'", iValue));
			}
			else
			{
				// The int attempt has already stepped past any ':', and a missing value makes
				// ParseStringArgument throw FormatException.
				string name = ParseStringArgument(args, ref argIndex, argStr, false, ref endIndex);
				enumValue = Array.Find(enumValues, v => String.Compare(v.ValueName, name, StringComparison.InvariantCultureIgnoreCase) == 0);
				if (enumValue == null)
					throw new ArgumentException(String.Format(CultureInfo.CurrentCulture, "Invalid argument value '{0}'", name));
			}
			return enumValue.EnumValue;
		}

		/// <summary>
		/// Never reads the next token. A bare name is true. Otherwise the first character after an
		/// optional ':' decides, '+' or '1' giving true and '-' or '0' false, and later characters
		/// are not examined, so /dt:10 is true. Anything else, or a ':' with nothing after it, is a
		/// format error.
		/// </summary>
		private static bool ParseBoolArgument(string argStr, ref int endIndex)
		{
			if (endIndex == argStr.Length)
				return true;
			if (argStr[endIndex] == ':') endIndex++;
			if (endIndex == argStr.Length)
			{
				throw new FormatException(
					String.Format(CultureInfo.CurrentCulture, "Expected value after ':' in argument: {0}", argStr));
			}

			switch (argStr[endIndex])
			{
				case '+':
				case '1':
					return true;
				case '-':
				case '0':
					return false;
				default:
					throw new FormatException(
						String.Format(CultureInfo.CurrentCulture, "Unexpected character after argument: {0}", argStr));
			}
		}

		/// <summary>
		/// Re-joins args from index onward with single spaces. A token containing a space is
		/// wrapped in double quotes so the program sees it as one argument again; tabs do not
		/// trigger quoting. Example: -x and "a b" become -x "a b"; an index at or past the end
		/// gives "".
		/// </summary>
		private static string BuildArgumentsTail(string[] args, int index)
		{
			StringBuilder tail = new StringBuilder();
			for (int i = index; i < args.Length; ++i)
			{
				if (tail.Length > 0)
					tail.Append(" ");
				bool needsQuotes = (args[i].IndexOf(' ') >= 0);
				if (needsQuotes)
					tail.Append("\"");
				tail.Append(args[i]);
				if (needsQuotes)
					tail.Append("\"");
			}
			return tail.ToString();
		}

		/// <summary>
		/// True for any parsed key, including Void options whose value is null and Bool options set
		/// to false; GetArgument reads the value.
		/// </summary>
		public bool HasArgument(ProfilerArgument arg)
		{
			return parsedArguments.Contains(arg);
		}

		/// <summary>
		/// The Hashtable indexer returns null for a missing key, and Void options are null even
		/// when present, so HasArgument is the presence test for them; Bool and int values come
		/// back boxed.
		/// </summary>
		public object GetArgument(ProfilerArgument arg)
		{
			return parsedArguments[arg];
		}

		/// <summary>
		/// Empty rather than null when no program came from a bare token or /p.
		/// </summary>
		public string ProgramName
		{
			get
			{
				if (programName == null) return "";
				return programName;
			}
		}

		/// <summary>
		/// Empty rather than null when no session came from a bare .prfsession token or /open.
		/// </summary>
		public string OpenName
		{
			get
			{
				if (openName == null) return "";
				return openName;
			}
		}

		/// <summary>
		/// Empty rather than null when no project came from a bare .prfproj token or /prj.
		/// </summary>
		public string ProjectName
		{
			get
			{
				if (projName == null) return "";
				return projName;
			}
		}

		/// <summary>
		/// Set only by ValidateProcessArgs when no program or project was given.
		/// </summary>
		public string ServiceName
		{
			get
			{
				if (serviceName == null) return "";
				return serviceName;
			}
		}

		/// <summary>
		/// Empty unless a bare token or /p ended parsing with further tokens after it.
		/// </summary>
		public string ArgumentsTail
		{
			get { return argumentsTail; }
		}

		/// <summary>
		/// Any stage that records a message makes this true, so every result property should be
		/// read only when it is false.
		/// </summary>
		public bool HasIllegalArguments
		{
			get { return illegalArgumentsMessage.Length > 0; }
		}

		public string IllegalArgumentsMessage
		{
			get { return illegalArgumentsMessage; }
		}

		/// <summary>
		/// Counts distinct ProfilerArgument keys, so aliases count once.
		/// </summary>
		private int NamedArgsCount
		{
			get { return parsedArguments.Count; }
		}

		/// <summary>
		/// Empty string when no bare token was given; ValidateProcessArgs tests it by length.
		/// </summary>
		private string UnnamedArgument
		{
			get { return unnamedArgument; }
		}
	}
}
