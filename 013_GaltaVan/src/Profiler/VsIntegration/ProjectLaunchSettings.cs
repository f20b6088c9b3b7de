/*
 * Copies Visual Studio debug-launch structures (VsDebugTargetInfo2 or VsDebugTargetInfo4) into a
 * managed ProjectLaunchSettings and builds a VsDebugTargetInfo4 back from it. The constructors
 * read strings, GUIDs and flags field by field, turning the null-separated environment block into
 * a dictionary and the native GUID array into a list without the launch engine. ToTargetInfo
 * reverses both and allocates CoTaskMem blocks for the engine array and optional startup info,
 * which FreeTargetInfo releases. UpdateEnvironmentVars merges extra variables in before
 * conversion. StartProcessContext pairs an integer id with a dictionary of profiler environment
 * variables.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

using Microsoft.VisualStudio.Shell.Interop;

namespace GaltaVan.Profiler.VsIntegration
{
    /// <summary>
    /// Both properties have private setters and are set only in the constructor, which keeps the
    /// given dictionary reference rather than a copy.
    /// </summary>
    public sealed class StartProcessContext
    {
        public StartProcessContext(int id, IDictionary<string, string> profilerEnvironment)
        {
            this.Id = id;
            this.ProfilerEnvironment = profilerEnvironment;
        }

        public int Id { get; private set; }

        public IDictionary<string, string> ProfilerEnvironment { get; private set; }
    }

    public class ProjectLaunchSettings
    {
        /// <summary>
        /// Win32 STARTF_USESTDHANDLES, written into the startup info flags so that its three
        /// standard handles take effect.
        /// </summary>
        private const uint StartfUseStdHandles = 0x100;

        public ProjectLaunchSettings()
        {
        }

        public ProjectLaunchSettings(VsDebugTargetInfo4 targetInfo)
        {
        }

        /// <summary>
        /// Creates project launch object based on a VsDebugTargetInfo2 struct.
        /// </summary>
        /// <param name="targetInfo">VsDebugTargetInfo2 that contains the launch information.</param>
        /// <param name="freeTargetInfo">If true, the targetInfo struct is freed at the end of the method.</param>
        public ProjectLaunchSettings(VsDebugTargetInfo2 targetInfo, bool freeTargetInfo)
        {
            var native = targetInfo;
            this.Arguments = native.bstrArg;
            this.CurrentDirectory = native.bstrCurDir;
            this.Environment = SplitEnvironmentString(native.bstrEnv);
            this.Executable = native.bstrExe;
            this.Options = native.bstrOptions;
            this.PortName = native.bstrPortName;
            this.RemoteMachine = native.bstrRemoteMachine;
            this.LaunchOperation = (ProjectLaunchOperation)native.dlo;
            // The launch engine GUID is filtered out here, so AdditionalDebugEngines holds only
            // the other engines; ToTargetInfo puts it back in front.
            this.AdditionalDebugEngines = GetAdditionalDebugEngines(native.pDebugEngines, native.dwDebugEngineCount, native.guidLaunchDebugEngine);
            this.ProcessId = (int)native.dwProcessId;
            this.SendToOutputWindow = native.fSendToOutputWindow;
            this.LaunchDebugEngineGuid = native.guidLaunchDebugEngine;
            this.PortSupplierGuid = native.guidPortSupplier;
            this.ProcessLanguageGuid = native.guidProcessLanguage;
            this.LaunchOptions = (ProjectLaunchOptions)native.LaunchFlags;
            this.Unknown = native.pUnknown;
        }

        /// <summary>
        /// Creates project launch object based on a VsDebugTargetInfo4 struct.
        /// </summary>
        /// <param name="targetInfo">VsDebugTargetInfo4 that contains the launch information.</param>
        /// <param name="freeTargetInfo">If true, the targetInfo struct is freed at the end of the method.</param>
        public ProjectLaunchSettings(VsDebugTargetInfo4 targetInfo, bool freeTargetInfo)
        {
            var native = targetInfo;
            this.AppPackageLaunchInfo = native.AppPackageLaunchInfo;

            // When pStartupInfo is zero the three handle properties keep IntPtr.Zero, which
            // ToTargetInfo later reads as no startup info to allocate.
            if (native.pStartupInfo != IntPtr.Zero)
            {
                var vsInfo = Marshal.PtrToStructure<VsDebugStartupInfo>(native.pStartupInfo);
                this.StandardErrorHandle = vsInfo.hStdError;
                this.StandardInputHandle = vsInfo.hStdInput;
                this.StandardOutputHandle = vsInfo.hStdOutput;
            }

            this.Arguments = native.bstrArg;
            this.CurrentDirectory = native.bstrCurDir;
            this.Environment = SplitEnvironmentString(native.bstrEnv);
            this.Executable = native.bstrExe;
            this.Options = native.bstrOptions;
            this.PortName = native.bstrPortName;
            this.RemoteMachine = native.bstrRemoteMachine;
            this.LaunchOperation = (ProjectLaunchOperation)native.dlo;
            this.AdditionalDebugEngines = GetAdditionalDebugEngines(native.pDebugEngines, native.dwDebugEngineCount, native.guidLaunchDebugEngine);
            this.ProcessId = (int)native.dwProcessId;
            this.SendToOutputWindow = native.fSendToOutputWindow;
            this.LaunchDebugEngineGuid = native.guidLaunchDebugEngine;
            this.PortSupplierGuid = native.guidPortSupplier;
            this.ProcessLanguageGuid = native.guidProcessLanguage;
            this.LaunchOptions = (ProjectLaunchOptions)native.LaunchFlags;
            this.Unknown = native.pUnknown;

            // Freeing comes last because pDebugEngines and pStartupInfo were read above; releasing
            // them earlier would make those reads touch freed memory.
            if (freeTargetInfo)
            {
                FreeTargetInfo(targetInfo);
            }
        }

        /// <summary>
        /// Reads nDebugEngines consecutive 16-byte GUIDs from pDebugEngines, so the pointer must
        /// cover nDebugEngines * 16 bytes; with a count of zero it is never read and the list is
        /// empty.
        /// </summary>
        private static List<Guid> GetAdditionalDebugEngines(IntPtr pDebugEngines, uint nDebugEngines, Guid launchDbgEngine)
        {
            var debugEngines = new List<Guid>((int)(nDebugEngines));
            IntPtr pGuid = pDebugEngines;
            // Reused on every pass; each new Guid is a struct holding its own copy of the bytes,
            // so the next overwrite leaves earlier entries intact.
            var guidBytes = new byte[16]; // guid is always 16 bytes

            for (int i = 0; i < (int)nDebugEngines; i++)
            {
                Marshal.Copy(pGuid, guidBytes, 0, guidBytes.Length);
                var guid = new Guid(guidBytes);
                // Every entry equal to launchDbgEngine is dropped, other duplicates are kept.
                // Example: engines [L, A, L, B] with launch engine L give [A, B].
                if (guid != launchDbgEngine)
                    debugEngines.Add(guid);
                pGuid += guidBytes.Length; // move to next guid
            }
            return debugEngines;
        }

        /// <summary>
        /// Converts this instance to a VsDebugTargetInfo4.
        /// </summary>
        /// <returns>VsDebugTargetInfo4 that matches ProjectLaunchSettings.</returns>
        public VsDebugTargetInfo4 ToTargetInfo()
        {
            // The result owns CoTaskMem memory: pDebugEngines always, and pStartupInfo when any
            // handle is non-zero; FreeTargetInfo(VsDebugTargetInfo4) releases both.
            var native = new VsDebugTargetInfo4();

            native.dlo = (uint)this.LaunchOperation;
            native.LaunchFlags = (uint)this.LaunchOptions;
            native.bstrRemoteMachine = this.RemoteMachine;
            native.bstrArg = this.Arguments;
            native.bstrCurDir = this.CurrentDirectory;
            native.bstrExe = this.Executable;
            native.bstrEnv = GetSerializedEnvironmentString(this.Environment);
            native.guidLaunchDebugEngine = this.LaunchDebugEngineGuid;
            // The launch engine always goes first and is counted. Example: launch L with
            // AdditionalDebugEngines [A, B] gives count 3 and a 48-byte array L, A, B; the
            // constructor reads this back as [A, B].
            List<Guid> additionalDbgEngines = new List<Guid>(1);
            additionalDbgEngines.Add(this.LaunchDebugEngineGuid);
            if (this.AdditionalDebugEngines != null)
                additionalDbgEngines.AddRange(this.AdditionalDebugEngines);
            native.dwDebugEngineCount = (uint)additionalDbgEngines.Count;
            var engineBytes = GetGuidBytes(additionalDbgEngines);
            native.pDebugEngines = Marshal.AllocCoTaskMem(engineBytes.Length);
            Marshal.Copy(engineBytes, 0, native.pDebugEngines, engineBytes.Length);
            native.guidPortSupplier = this.PortSupplierGuid;
            native.bstrPortName = this.PortName;
            native.bstrOptions = this.Options;
            native.fSendToOutputWindow = this.SendToOutputWindow;
            native.dwProcessId = (uint)this.ProcessId;
            native.pUnknown = this.Unknown;
            native.guidProcessLanguage = this.ProcessLanguageGuid;

            if (this.StandardErrorHandle != IntPtr.Zero || this.StandardInputHandle != IntPtr.Zero || this.StandardOutputHandle != IntPtr.Zero)
            {
                var startupInfo = new VsDebugStartupInfo()
                {
                    hStdInput = this.StandardInputHandle,
                    hStdOutput = this.StandardOutputHandle,
                    hStdError = this.StandardErrorHandle,
                    flags = StartfUseStdHandles
                };

                native.pStartupInfo = Marshal.AllocCoTaskMem(Marshal.SizeOf(startupInfo));
                // fDeleteOld is false because the block was just allocated and holds no earlier
                // structure whose fields could be released.
                Marshal.StructureToPtr(startupInfo, native.pStartupInfo, false);
            }

            native.AppPackageLaunchInfo = this.AppPackageLaunchInfo;
            native.project = this.Project;

            return native;
        }

        internal static void FreeTargetInfo(VsDebugTargetInfo2 nativeStruct)
        {
            if (nativeStruct.pDebugEngines != IntPtr.Zero)
            {
                Marshal.FreeCoTaskMem(nativeStruct.pDebugEngines);
            }
        }

        public static void FreeTargetInfo(VsDebugTargetInfo4 nativeStruct)
        {
            if (nativeStruct.pDebugEngines != IntPtr.Zero)
            {
                Marshal.FreeCoTaskMem(nativeStruct.pDebugEngines);
            }

            if (nativeStruct.pStartupInfo != IntPtr.Zero)
            {
                // DestroyStructure releases memory the marshaler allocated for the structure's
                // fields; it has to run before FreeCoTaskMem frees the block that points to them.
                Marshal.DestroyStructure(nativeStruct.pStartupInfo, typeof(VsDebugStartupInfo));
                Marshal.FreeCoTaskMem(nativeStruct.pStartupInfo);
            }
        }

        /// <summary>
        /// Converts a list of Guids to an array of bytes.
        /// </summary>
        /// <param name="guids">List of guids to convert.</param>
        /// <returns>Byte array containing guids.</returns>
        private static byte[] GetGuidBytes(IList<Guid> guids)
        {
            // Taken from Guid.Empty so the stride matches ToByteArray (16 bytes); GUID i lands at
            // offset i * 16, the layout GetAdditionalDebugEngines reads.
            int guidSize = Guid.Empty.ToByteArray().Length;
            byte[] bytes = new byte[guids.Count * guidSize];

            for (int i = 0; i < guids.Count; i++)
            {
                guids[i].ToByteArray().CopyTo(bytes, i * guidSize);
            }

            return bytes;
        }

        /// <summary>
        /// Adds/overwrites the environment variables passed in as an argument.
        /// </summary>
        /// <param name="environment">Dictionary that contains environment variabled to add.</param>
        internal void UpdateEnvironmentVars(IDictionary<string, string> environment)
        {
            // Builds a new dictionary, so the previous Environment object is left unchanged;
            // passed-in values overwrite same-named ones, e.g. {A=1, B=2} with {B=9, C=3} gives
            // {A=1, B=9, C=3}. environment must not be null.
            var mergedEnv = new Dictionary<string, string>();
            // With no existing variables the MergeEnvironment option is ORed in; nothing here
            // clears it later.
            if (this.Environment == null || this.Environment.Count == 0)
                this.LaunchOptions |= ProjectLaunchOptions.MergeEnvironment;
            else
            {
                foreach (var key in this.Environment.Keys)
                    mergedEnv[key] = this.Environment[key];
            }

            foreach (var key in environment.Keys)
                mergedEnv[key] = environment[key];

            this.Environment = mergedEnv;
        }

        /// <summary>
        /// Splits on '\0'; RemoveEmptyEntries drops the empty pieces from the terminating double
        /// '\0'. Example: "A=1\0B=x=y\0\0" gives {A: "1", B: "x=y"}. A repeated name keeps its last
        /// value; null input gives an empty dictionary.
        /// </summary>
        internal static Dictionary<string, string> SplitEnvironmentString(string fullEnvString)
        {
            var env = new Dictionary<string, string>();
            if (fullEnvString != null)
            {
                var envVars = fullEnvString.Split(new char[1], StringSplitOptions.RemoveEmptyEntries);
                foreach (var envVar in envVars)
                {
                    var parts = envVar.Split(new char[] { '=' }, 2);
                    // Only the first '=' separates name from value; an entry with no '=' or an
                    // empty name is dropped.
                    if (parts.Length == 2 && !String.IsNullOrEmpty(parts[0]))
                    {
                        env[parts[0]] = parts[1];
                    }
                }
            }

            return env;
        }

        /// <summary>
        /// Inverse of SplitEnvironmentString: each entry as NAME=VALUE plus '\0', then one more
        /// '\0' ends the block, e.g. {A: "1", B: "2"} gives "A=1\0B=2\0\0". A null or empty
        /// dictionary returns null, not "\0".
        /// </summary>
        public static string GetSerializedEnvironmentString(IDictionary<string, string> environment)
        {
            if (environment == null || environment.Count == 0)
                return null;

            var sb = new StringBuilder();
            foreach (KeyValuePair<string, string> envVar in environment)
            {
                sb.Append(envVar.Key);
                sb.Append('=');
                sb.Append(envVar.Value);
                sb.Append('\0');
            }

            sb.Append('\0');
            return sb.ToString();
        }

        public int StartContextId { get; set; }

        public ProjectLaunchOperation LaunchOperation { get; set; }

        public ProjectLaunchOptions LaunchOptions { get; set; }

        public VsAppPackageLaunchInfo AppPackageLaunchInfo { get; set; }

        public Guid LaunchDebugEngineGuid { get; set; }

        public IList<Guid> AdditionalDebugEngines { get; set; }

        public Guid PortSupplierGuid { get; set; }

        public string PortName { get; set; }

        public string RemoteMachine { get; set; }

        public string CurrentDirectory { get; set; }

        public string Executable { get; set; }

        public string Arguments { get; set; }

        public IDictionary<string, string> Environment { get; set; }

        public string Options { get; set; }

        public IntPtr StandardInputHandle { get; set; }

        public IntPtr StandardOutputHandle { get; set; }

        public IntPtr StandardErrorHandle { get; set; }

        public bool SendToOutputWindow { get; set; }

        public int ProcessId { get; set; }

        public IVsHierarchy Project{ get; set; }

        public object Unknown { get; set; }

        public Guid ProcessLanguageGuid { get; set; }
    }
}
