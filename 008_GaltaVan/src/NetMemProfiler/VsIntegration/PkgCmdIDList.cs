/*
 * Holds the numeric command ids for the Visual Studio integration as uint constants, each written
 * in hex with its decimal value in a trailing comment. The first block gives each IDC_ name its
 * own distinct value. In the second block, most cmdid names alias an IDC_ constant, so both names
 * resolve to the same number. The remaining cmdid names take fresh values that no IDC_ constant
 * uses. No code runs here; callers only read the constants.
 */
namespace GaltaVan.NetMemProfiler.VsIntegration
{
	/// <summary>
	/// The class has no fields, methods or state, only constants. A const value is copied into each
	/// use site at compile time, so a changed id reaches only code that is compiled again against
	/// it.
	/// </summary>
	internal sealed class PkgCmdIDList
	{
		/// <summary>
		/// Values climb from 0x2000 in small groups with gaps; for example, 0x2079, 0x207F and
		/// 0x2089 to 0x208C appear in neither block. Some 0x21xx ids are a 0x20xx id plus 0x100, as
		/// with IDC_SAVESNAPSHOT 0x2008 and IDC_RENAMESNAPSHOT 0x2108 (8456). A new id must not
		/// match any value in either block, including the fresh cmdid values 0x2086 to 0x2091,
		/// 0x2099, 0x2200 and 0x2201. Keep its decimal comment in step: 0x2085 is 8192 + 128 + 5 =
		/// 8325. The cmdid aliases follow their IDC_ value, so cmdidCollectSnapshot is IDC_COLLECT,
		/// 0x2006 (8198).
		/// </summary>
		public const uint
            IDC_START_PROJECT       = 0x2000,   /* 8192 */
            IDC_START_SELECTED_PROJECT = 0x2100,   /* 8448 */
            IDC_START_SELECTED_WEBPROJECT = 0x2101,  /* 8449 */
            IDC_START_PROJECT_NOUI  = 0x2001,   /* 8193 */
            IDC_START_EXE           = 0x2002,   /* 8194 */
            IDC_START_ASPNET        = 0x2003,   /* 8195 */
            IDC_START_SERVICE       = 0x2004,   /* 8196 */
            IDC_STOP                = 0x2005,   /* 8197 */
            IDC_COLLECT             = 0x2006,   /* 8198 */
            IDC_COLLECT_GEN0        = 0x2007,   /* 8199 */
            IDC_SAVESNAPSHOT        = 0x2008,   /* 8200 */
            IDC_RENAMESNAPSHOT        = 0x2108,   /* 8456 */
            IDC_INSTANCECOLLECTIONRULES = 0x2009,   /* 8201 */
            IDC_SHOW_MEMLEAKS       = 0x200a,   /* 8202 */
            IDC_CLASSFILTER         = 0x200b,   /* 8203 */
            IDC_CLASSVIEW           = 0x200c,   /* 8204 */
            IDC_CLASSVIEW_HANDLER   = 0x200d,   /* 8205 */
			IDC_SHOW_PERSEC			= 0x200e,		/* 8206 */
			IDC_SHOW_PERCENT		= 0x200f,		/* 8207 */

			IDC_COPY_ALL			= 0x2050,		/* 8272 */
			
			IDC_SHOW_DETAILS		= 0x2060,		/* 8288 */
			IDC_DETAILS_BACK		= 0x2061,       /* 8289 */
			IDC_DETAILS_FORWARD		= 0x2062,       /* 8290 */

			
			IDC_START               = 0x2063,       /* 8291 */
			IDC_SHOW_PROJECT		= 0x2064,       /* 8292 */
			IDC_NEW_PROJECT			= 0x2065,       /* 8293 */
			IDC_LOAD_PROJECT		= 0x2066,       /* 8294 */
			IDC_SAVE_PROJECT		= 0x2067,       /* 8295 */	
			IDC_SAVE_PROJECT_AS		= 0x2068,       /* 8296 */
			IDC_ATTACH				= 0x2069,       /* 8297 */

			IDC_ASSOCIATE_MEMORY	= 0x2070,     /* 8304 */
			IDC_START_PROJECT_ACTICE = 0x2071,    /* 8305 */
			IDC_START_SELECTED_PROJECT_ACTIVE =	0x2072,  /* 8306 */
			IDC_START_SELECTED_WEBPROJECT_ACTIVE = 0x2073,  /* 8307 */
			IDC_IMPORT_DUMP		=  0x2074,		 /* 8308 */

			IDC_RESET_LAYOUT	=  0x2075,		/*8309*/

			IDC_START_WPF_APP = 0x2076,		/*8310*/
			IDC_COLUMN_CHOSER	= 0x2077,		/*8311*/
			IDC_AUTO_ADJUST		= 0x2078,		/*8312*/
			
			IDC_SHOW_IGNORED_ISSUES = 0x207A,   /*8314*/
			IDC_IGNORE_RUNTIME_ISSUES = 0x207B, /*8315*/
			
			IDC_CALL_STACKS_SOURCE = 0x207C, /*8316*/
			IDC_CALL_STACKS_EXTERNAL = 0x207D, /*8317*/
			IDC_CALL_STACKS_ALL = 0x207E,		/*8318*/
			
			IDC_START_SILVERLIGHT		= 0x2080,	/*8320*/

			IDC_COLLECT_PEAK_SNAPSHOT = 0x2081,	/*8321*/
			IDC_RESET_PEAK_SNAPSHOT = 0x2082,	/*8322*/
			IDC_TRACK_PEAK_SNAPSHOTS = 0x2083,	/*8323*/

			IDC_NEW_SESSION = 0x2084,			/*8324*/
			IDC_MANAGE_FILTERS = 0x2085;		/*8325*/

		/// <summary>
		/// The names MemProfilerVSPackage uses. Where an IDC_* command does the same, the cmdid is that
		/// id; the others are the ids the out-of-process command host (A.ProfilerCommandHost) binds,
		/// and the duplicate-detection ids follow them.
		/// </summary>
		public const uint
            cmdidStartVsProject = IDC_START_PROJECT,
            cmdidStartSelectedVsProject = IDC_START_SELECTED_PROJECT,
            cmdidStartSelectedVsWebProject = IDC_START_SELECTED_WEBPROJECT,
            cmdidLauncher = IDC_START_EXE,
            cmdidAspLauncher = IDC_START_ASPNET,
            cmdidServiceLauncher = IDC_START_SERVICE,
            cmdidCollectSnapshot = IDC_COLLECT,
            cmdidCollectGen0Snapshot = IDC_COLLECT_GEN0,
            cmdidCopyAll = IDC_COPY_ALL,
            cmdidShowProjectsWindow = IDC_SHOW_PROJECT,
            cmdidNewProject = IDC_NEW_PROJECT,
            cmdidOpenProject = IDC_LOAD_PROJECT,
            cmdidSaveProject = IDC_SAVE_PROJECT,
            cmdidSaveProjectAs = IDC_SAVE_PROJECT_AS,
            cmdidAttachToProcess = IDC_ATTACH,
            cmdidImportMemoryDump = IDC_IMPORT_DUMP,
            cmdidResetLayout = IDC_RESET_LAYOUT,
            cmdidWpfBrowserLauncher = IDC_START_WPF_APP,
            cmdidColumnChooser = IDC_COLUMN_CHOSER,
            cmdidShowIgnoredIssues = IDC_SHOW_IGNORED_ISSUES,
            cmdidSilverlight = IDC_START_SILVERLIGHT,
            cmdidCollectPeakSnapshot = IDC_COLLECT_PEAK_SNAPSHOT,
            cmdidStartNewSession = IDC_NEW_SESSION,
            cmdidDebugVsProject = 0x2086,        /* 8326 */
            cmdidDebugSelectedVsProject = 0x2087,    /* 8327 */
            cmdidDebugSelectedVsWebProject = 0x2088, /* 8328 */
            cmdidWinStore = 0x2091,              /* 8337 */
            cmdidSettings = 0x2099,              /* 8345 */
            cmdidTestRunner = 0x2200,            /* 8704 */
            cmdidClearSession = 0x2201,          /* 8705 */
            cmdidOnlyDetectTrivialDupes = 0x208D,    /* 8333 */
            cmdidAutoDetectAllDuplicates = 0x208E,   /* 8334 */
            cmdidNoAutoDetectTrivialDuplicates = 0x208F, /* 8335 */
            cmdidDetectAllDuplicates = 0x2090;   /* 8336 */
	}
}
